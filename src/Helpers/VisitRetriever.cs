using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmHelpers;
using BrivoNex.CustomClasses;
using BrivoNex.Models.Manage;
using BrivoNex.Services;

namespace BrivoNex.Helpers
{
    /// <summary>
    /// Pages through the filtered visit history using the server's continuation key. The key is
    /// held between calls, so each GetPrevious returns the next batch.
    /// </summary>
    public class VisitRetriever
    {
        // The current filters set to obtaining visits
        public HistoryFilters Filters { get; set; }

        // Also must be visible in the PM model
        ObservableRangeCollection<HistoryVisit> _displayedVisits;
        /// <summary>
        /// Null before the first fetch and after a reset. Non-null means the server reported more
        /// pages.
        /// </summary>
        string _startKey;
        int _visitsPerPage;
        bool _shouldAbort;
        bool _isFirstLoad;
        bool _cancelFetchingVisits;
        IDataFactory _dataFactory;
        IUserDialogs _userDialogs;

        public VisitRetriever(int visitsPerPage, IDataFactory dataFactory)
        {
            _ResetVisits();
            _visitsPerPage = visitsPerPage;
            _dataFactory = dataFactory;
            this._userDialogs = UserDialogs.Instance;
            this.Filters = new HistoryFilters();
            this._isFirstLoad = true;
            this._cancelFetchingVisits = false;
        }

        /// <summary>
        /// True only after a fetch has returned a continuation key, so it is false on first load
        /// even when more visits exist.
        /// </summary>
        public bool HasPrevious()
        {
            if (!string.IsNullOrEmpty(_startKey))
                return true;
            
            return false;
        }

        /// <summary>
        /// The main exposed method to setup whether there are previous visits to get, and if so obtain or update the list with
        /// the ones obtained
        /// Is idempotent, even if it's on the first page. Doing so will just get it's value...
        /// </summary>
        public async Task<ObservableRangeCollection<HistoryVisit>> GetPrevious()
        {
            try
            {               
                // No progress dialog is passed. _displayedVisits then holds only this batch, which
                // is what the next batch's date markers continue from.
                _displayedVisits = await _GetVisits(null);
            }
            catch (Exception e)
            {
                throw e;
            }

            return _displayedVisits;

        }

        /// <summary>
        /// Cancel fetching previous visits
        /// </summary>
        internal void Cancel()
        {
            // The fetch loop stops before its next request. The flag is cleared when a fetch
            // starts and when its loop exits, so the following fetch runs normally.
            this._cancelFetchingVisits = true;
        }

        /// <summary>
        /// Apply the history filters set, reboot the visit list and show from page 1
        /// </summary>
        public async Task<ObservableRangeCollection<HistoryVisit>> ApplyFilters(HistoryFilters filters)
        {
            // Reset before the filters change, so the next fetch starts from the first page with
            // no continuation key.
            _ResetVisits();
            this.Filters = filters;
            try
            {
                _displayedVisits = await _GetVisits(null);
            }
            catch (Exception e)
            {
                throw e;
            }
            return _displayedVisits;
        }

        private void _ResetVisits()
        {
            _displayedVisits = new ObservableRangeCollection<HistoryVisit>();
            _isFirstLoad = true;
            _startKey = null;
        }
        

        /// <summary>
        /// A sub function of getting the visits, fetch only the visits needed and
        /// update the "last evaluated key" state if applicable
        /// </summary>
        async Task<ObservableRangeCollection<HistoryVisit>> _GetVisits(IProgressDialog loading)
        {
            // Local variables for management
            int timeout = 100;
            // A cancel made while no fetch ran, or left by a fetch that failed, does not stop
            // this one.
            this._cancelFetchingVisits = false;

            // The new visits which will be displayed
            ObservableRangeCollection<HistoryVisit> _bufferedVisits = new ObservableRangeCollection<HistoryVisit>();

            // Make sure the number of previously displayed visits is not enough to display another full page       
            if (_visitsPerPage - _bufferedVisits.Count > 0)
            {

                // If first load, or last evaluated key from AWS DynamoDB is not null, proceed to get the appropriate page of visits
                if (_isFirstLoad || !string.IsNullOrEmpty(_startKey))
                {

                    // Try to get visits
                    try
                    {

                        // Fetch visits until we have enough visits for a full page
                        while (_bufferedVisits.Count < _visitsPerPage && !_cancelFetchingVisits)
                        {

                            // update the loading spinner %
                            int percentComplete = decimal.ToInt32(Math.Round((decimal)_bufferedVisits.Count / _visitsPerPage * 100, 0, MidpointRounding.AwayFromZero));

                            // Example: 5 of 20 visits buffered gives 25. The dialog is null for
                            // both public callers.
                            if (loading != null)
                                loading.PercentComplete = percentComplete;

                            // Custom apply the filters if enabled by the user
                            string deviceId = null;
                            string groupId = null;
                            string category = Filters.Category;
                            string type = Filters.Type;
                            // Inverted: turning Noise on asks the server for untracked visits
                            // (tracked false).
                            bool? tracked = !Filters.Noise;
                            string domain = Filters.Domain;
                            decimal? before = null;
                            decimal? after = null;

                            // Get if device filter is enabled
                            if (Filters.Device != null && Filters.Device.Id != null)
                                deviceId = Filters.Device.Id;

                            // Get if group filter is enabled
                            if (Filters.Group != null && Filters.Group.Id != null)
                                groupId = Filters.Group.Id;

                            // Get before filter
                            try
                            {
                                // A before or after filter that cannot be converted stays null,
                                // meaning no bound, instead of failing the fetch.
                                before = EpochTools.ToUnixTime(Filters.Before.GetDateTime(), false);
                            }
                            catch (Exception) { }

                            // Get after filter
                            try
                            {
                                after = EpochTools.ToUnixTime(Filters.After.GetDateTime(), false);
                            }
                            catch (Exception) { }

                            IO.Swagger.Model.VisitsListResponse results;
                            try
                            {
                                results = await _dataFactory.GetVisitsAsync(category, deviceId, domain, groupId, type, tracked, before, after, null, timeout, _startKey, CredType.USER);
                            }
                            catch (IO.Swagger.Client.ApiException e)
                            {
                                // HTTP 429 (too many requests) is reported as a timeout; every
                                // other API error is reported as not found.
                                if (e.ErrorCode == 429)
                                    throw new Exception("Visits timeout.");
                                else
                                    throw new Exception("Visits not found.");
                            }


                            // The next request continues from the point we left off at on this page. A null
                            // key (the end of the list) clears it, so HasPrevious turns false.
                            _startKey = results.LastEvaluatedKey;

                            // Unset the first load since this will get changed from now on...
                            _isFirstLoad = false;

                            // initialize the start date to a number earlier than we could ever have it... a sentinel
                            var startDate = new DateTime(1989, 7, 25);
                            // Markers continue from the last displayed visit, so the date is not
                            // repeated across a page boundary.
                            if (_displayedVisits.Count > 0)
                                startDate = _displayedVisits[_displayedVisits.Count - 1].Date;

                            // parse the visits only while we need more...
                            for (int i = results.Visits.Count - 1; i >= 0 ; i--)
                            {

                                // The server batch is read from its end backwards.
                                bool pushDate = false;
                                // determine that the smallest time window 
                                if (Tools.DateTimeIsBefore(startDate, results.Visits[i].CreatedAt, 5))
                                    pushDate = true;

                                var parsedVisit = new HistoryVisit(results.Visits[i]);
                                // A whole server batch is added each pass, so a page can hold more
                                // than _visitsPerPage visits.
                                _bufferedVisits.Add(parsedVisit);

                                // Determine if we need to show the date or not...
                                // Set the visit to display the date if there is more than a 5 minute lapse or the marker hasn't been initialized
                                if (pushDate || startDate.Year == 1989 ) 
                                {
                                    // The year test detects the sentinel, so the first visit with
                                    // nothing displayed before it always shows its date. The
                                    // marker then moves to this visit.
                                    startDate = parsedVisit.Date;
                                    parsedVisit.ShowDate = true;
                                }
                                
                            }

                            // Once we get no last evaluated key that means we're at the "end" of the list,
                            // after this response's visits are added.
                            if (results.LastEvaluatedKey == null)
                                break;
                        }
                        // Cleared here, so a cancel affects only the fetch in progress.
                        this._cancelFetchingVisits = false;

                        // Return the loaded visits so the UI can then parse from the _displayedVisits as a normal list
                        return _bufferedVisits;

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        throw e;
                    }
                }
                
            }

            // Reached when an earlier fetch ended without a continuation key, so there are no
            // pages left.
            return new ObservableRangeCollection<HistoryVisit>();
        }

    }
}
