/*
 * Lists the account's support tickets, with open tickets first and newest first. Each appearance
 * runs _InitPage, which loads the user, then the account, then the first ticket page into a new
 * collection. LoadMoreItemsCommand appends later pages through the same _LoadNextTicketPage, which
 * pages with the cursor _lastEvaluatedTicketPage and the flag HasMoreTickets and re-sorts the
 * whole list each time. Selecting a ticket opens its details. Creating a ticket sets
 * HasMoreTickets first, so the list reloads when this view appears again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Forms;
using IO.Swagger.Model;
using Acr.UserDialogs;
using Newtonsoft.Json;
using BrivoNex.Helpers;
using BrivoNex.Services;
using System.Collections.ObjectModel;

namespace BrivoNex.PageModels.Manage
{
    public class TicketingPageModel : FreshBasePageModel
    {
        #region Properties

        /// <summary>
        /// Replaced as a whole and never changed in place by the shown code, so each load raises a
        /// single change for the list binding.
        /// </summary>
        private Collection<TicketOverview> _allTickets;

        public Collection<TicketOverview> AllTickets
        {
            get { return _allTickets; }
            set
            {
                if (Equals(_allTickets, value)) return;
                _allTickets = value;
                RaisePropertyChanged();
            }
        }

        private bool _loaded;

        public bool Loaded
        {
            get { return _loaded; }

            set
            {
                if (_loaded == value) return;
                _loaded = value;
                RaisePropertyChanged();
            }
        }

        private bool _loadingError;

        public bool LoadingError
        {
            get { return _loadingError; }

            set
            {
                if (_loadingError == value) return;
                _loadingError = value;
                RaisePropertyChanged();
            }
        }

        private bool _showLoadingSpinner;

        public bool ShowLoadingSpinner
        {
            get { return _showLoadingSpinner; }

            set
            {
                if (_showLoadingSpinner == value) return;
               
                _showLoadingSpinner = value;
                RaisePropertyChanged();
            }
        }

        private bool _loadingMoreTickets;

        public bool LoadingMoreTickets
        {
            get { return _loadingMoreTickets; }

            set
            {
                if (_loadingMoreTickets == value) return;
                
                _loadingMoreTickets = value;
                RaisePropertyChanged();
            }
        }

        private bool _hasMoreTickets;

        public bool HasMoreTickets
        {
            get { return _hasMoreTickets; }

            set
            {
                if (_hasMoreTickets == value) return;
                _hasMoreTickets = value;
                // Each read of LoadMoreItemsCommand builds a new Command whose can-execute reads
                // HasMoreTickets, so raising this name refreshes its enabled state.
                RaisePropertyChanged("LoadMoreItemsCommand");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Reads and writes go to the _user field; the setter skips values that Equals reports as
        /// the same.
        /// </summary>
        CommonUserReturn _userInfo
        {
            get { return _user; }
            set
            {
                if (Equals(_user, value)) return;
                _user = value;
                RaisePropertyChanged();
            }
        }
        AccountsListResponse _accountInfo
        {
            get { return _account; }
            set
            {
                if (Equals(_account, value)) return;
                _account = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Paging cursor stored in _lastEvaluatedKey. Null requests the first page; otherwise it
        /// holds the LastEvaluatedKey of the last page read.
        /// </summary>
        string _lastEvaluatedTicketPage
        {
            get { return _lastEvaluatedKey; }
            set
            {
                if (String.Equals(_lastEvaluatedKey, value, StringComparison.Ordinal)) return;
                _lastEvaluatedKey = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Fields

        IDataFactory _dataFactory;
        ISessionService _session;
        CommonUserReturn _user;
        AccountsListResponse _account;
        string _lastEvaluatedKey;
        IUserDialogs _userDialogs;
        #endregion

        #region Constructor
        public TicketingPageModel(IDataFactory dataFactory, ISessionService session, IUserDialogs userDialogs)
        {
            _dataFactory = dataFactory;
            _session = session;
            _userDialogs = userDialogs;
            
            _lastEvaluatedTicketPage = null;
            // Starts as true so the first appearance loads a page.
            HasMoreTickets = true;
            
            AllTickets = new Collection<TicketOverview>();
            LoadingMoreTickets = false;
            Loaded = false;
            LoadingError = false;
            ShowLoadingSpinner = true;
        }
        public override void Init(object initData)
        {
            base.Init(initData);
        }
        private async void _InitPage()
        {
            ShowLoadingSpinner = true;
            Loaded = false;
            LoadingError = false;
            try
            {
                this._userInfo =
                    await _session.GetCachedAsync<CommonUserReturn>("User",
                        _dataFactory.GetAuthenticatedUser());
            }
            catch (Exception e)
            {
                await this.CoreMethods.DisplayAlert("Error: User Load Failed. If you continue to see this message, you may need to logout and try again in a few seconds.", "Error 3986", "OK");
                ShowLoadingSpinner = false;
                Loaded = true;
                return;

            }
            try
            {
                this._accountInfo = await _session.GetAccountAsync(_userInfo.AccountId);
            }
            catch (Exception e)
            {
                await this.CoreMethods.DisplayAlert("Failed to get information about your account.", "Error 4985", "OK");
                ShowLoadingSpinner = false;
                Loaded = true;
                return;
            }

            try
            {
                // Skipped when HasMoreTickets is false, as after a load that reached the last
                // page; AllTickets then keeps what it had. CreateNewTicketCommand sets it to true
                // so the list reloads on return.
                if (HasMoreTickets)
                {
                    // The load starts from an empty collection and the first page, so the reload
                    // replaces the list and never appends to tickets from an earlier visit.
                    _lastEvaluatedTicketPage = null;
                    AllTickets = await _LoadNextTicketPage(new Collection<TicketOverview>());
                }

            }
            catch(Exception e)
            {
                // Only exceptions from the ticket load reach here; the user and account failures
                // above show an alert and return instead.
                LoadingError = true;
            }

            ShowLoadingSpinner = false;
            Loaded = true;
       }
        #endregion

        #region Commands

        public Command LoadMoreItemsCommand
        {
            get
            {
                return new Command(async o =>
                {
                    // The next page is appended to the current list and the result is re-sorted as
                    // a whole. A failed load shows the loading error, as on appearance.
                    try
                    {
                        AllTickets = await _LoadNextTicketPage(AllTickets);
                    }
                    catch (Exception e)
                    {
                        LoadingError = true;
                    }
                }, (a) =>
                {
                    // Becomes false once the last page is read, so bound controls disable the
                    // command.
                    return HasMoreTickets;
                });
            }
        }
        
        public Command OnTicketSelected
        {
            get
            {
                return new Command((ticket) =>
                {
                    // The tapped item is passed as init data, and TicketDetailsPageModel.Init
                    // casts it to TicketOverview.
                    this.CoreMethods.PushPageModel<TicketDetailsPageModel>(ticket);
                });
            }
        }

        public Command CreateNewTicketCommand
        {
            get
            {
                return new Command(async o =>
                {
                    // The loading state is set and HasMoreTickets armed before the push. When this
                    // view appears again, _InitPage reloads from the first page.
                    ShowLoadingSpinner = true;
                    Loaded = false;
                    HasMoreTickets = true;
                    await this.CoreMethods.PushPageModel<TicketCreationPageModel>(null, false, false);
                });
            }
        }

        #endregion
       
        #region Other methods

        /// <summary>
        /// Returns a new collection: the tickets in startingCollection plus the next page, sorted.
        /// The input is never changed. When there are no more pages, the input is returned as it
        /// stands. A failed request other than a 500 is tried once more (retried is then true).
        /// </summary>
        async Task<Collection<TicketOverview>> _LoadNextTicketPage(Collection<TicketOverview> startingCollection, bool retried = false)
        {
            // Returns the caller's collection itself, not a sorted copy.
            if (!HasMoreTickets) return startingCollection;

            LoadingMoreTickets = true;
            //Copy the full list
            var json = JsonConvert.SerializeObject(startingCollection);
            // The JSON round trip builds new TicketOverview objects, so startingCollection and the
            // bound AllTickets stay as they are.
            var copyAllTickets = JsonConvert.DeserializeObject<Collection<TicketOverview>>(json);
            // Only ApiException is caught below; any other exception type leaves this method and
            // reaches the caller's catch.
            try
            {
                var ticketsResult =
                    await _dataFactory.ListAllTicketsAsync(_accountInfo.Id, _lastEvaluatedTicketPage, null);
                for (int i = 0; i < ticketsResult.Data.Count; i++)
                {
                    copyAllTickets.Add(ticketsResult.Data[i]);
                }

                // A null HasMore counts as the end: the cursor is cleared and HasMoreTickets is
                // set to false, which also disables LoadMoreItemsCommand.
                if (ticketsResult.HasMore.HasValue && ticketsResult.HasMore.Value)
                {
                    _lastEvaluatedTicketPage = ticketsResult.LastEvaluatedKey;
                    HasMoreTickets = true;
                }
                else
                {
                    _lastEvaluatedTicketPage = null;
                    HasMoreTickets = false;
                }
            }
            catch (IO.Swagger.Client.ApiException exception)
            {
                // A 500 error goes to the caller. _InitPage and LoadMoreItemsCommand catch it and set
                // LoadingError.
                if (exception != null && exception.ErrorCode == 500)
                {
                    throw exception;
                }

                // A second failure, or an error carrying this message text, is not retried; the
                // copy is then returned with the tickets added before the throw.
                if (!retried && exception.Message != "Object reference not set to an instance of an object")
                {
                    // Other API errors retry the same cursor once. The retry's result holds
                    // copyAllTickets and the retried page, so it is the one returned.
                    copyAllTickets = await _LoadNextTicketPage(copyAllTickets, true);
                }
            }
            LoadingMoreTickets = false;
            // Sorting here gives each caller the full list in CompareTickets order, rather than
            // the new page tacked on at the end.
            return _SortTickets(copyAllTickets);
        }

        private Collection<TicketOverview> _SortTickets(Collection<TicketOverview> copyAllTickets)
        {
            // Collection<T> has no Sort, so the items pass through a List and back into a new
            // collection; List.Sort does not keep the order of tickets that compare equal.
            List<TicketOverview> list = new List<TicketOverview>(copyAllTickets);
            list.Sort(CompareTickets);
            return new Collection<TicketOverview>(list);
        }

        /// <summary>
        /// Open tickets come first and newest comes first. For example, an OPEN ticket from
        /// yesterday sorts before a CLOSED ticket from today. Tickets of two non-open statuses sort
        /// by date alone.
        /// </summary>
        int CompareTickets(TicketOverview x, TicketOverview y)
        {
            // This branch runs only when exactly one of the two tickets is OPEN.
            if (x.Status != y.Status && (x.Status == TicketStatus.OPEN || y.Status == TicketStatus.OPEN))
            {
                if (x.Status == TicketStatus.OPEN && y.Status != TicketStatus.OPEN)
                {
                    return -1;
                }

                return 1;
            }

            // The comparison is reversed to give newest first: x created at 10:00 and y at 11:00
            // on the same day returns 1, placing x after y.
            if (x.CreatedAt < y.CreatedAt)
            {
                return 1;
            }

            if (x.CreatedAt > y.CreatedAt)
            {
                return -1;
            }

            return 0;
        }

        #endregion

        #region SETTINGS
		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
		    base.ViewIsAppearing(sender, e);
            // Runs on every appearance, including the return from the creation and details pages.
            _InitPage();
        }

		protected override void ViewIsDisappearing(object sender, EventArgs e)
		{
			base.ViewIsDisappearing(sender, e);
		}

		#endregion
    }
}
