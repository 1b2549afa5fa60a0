/*
 * Drives a paged list of past visits. A VisitRetriever holds the page size, the filters and the
 * paging position, and each load asks it for the previous page. Init builds the retriever, the
 * first appearance loads the first page, the list's load-more command appends older pages, and
 * applying filters replaces the list. The _navigatingVisits, _navigatedAway and _serverIsWorking
 * flags decide on each appearance whether the list is kept or rebuilt. Leaving for a visit or the
 * filters modal, or while a load is running, keeps the list; leaving any other way rebuilds it on
 * return.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FreshMvvm;
using IO.Swagger.Client;
using IO.Swagger.Model;
using MvvmHelpers;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.PageModels.Manage.Modals;
using BrivoNex.Services;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using CustomClasses = BrivoNex.CustomClasses;

namespace BrivoNex.PageModels.Manage
{
    public class HistoryPageModel : FreshBasePageModel
    {
        private IAuthHelper _authHelperInstance;
        private IDataFactory _dataFactoryInstance;
        private IUserDialogs _userDialogsInstance;

        /// <summary>
        /// This and the next two properties raise change notifications from private setters. The
        /// constructor is their only writer.
        /// </summary>
        private IAuthHelper _authHelper
        {
            get => _authHelperInstance;
            set {
                if (Equals(_authHelperInstance, value))
                {
                    return;
                }
                _authHelperInstance = value;
                RaisePropertyChanged(nameof(_authHelper));
            }
        }
        private IDataFactory _dataFactory
        {
            get => _dataFactoryInstance;
            set {
                if (Equals(_dataFactoryInstance, value))
                {
                    return;
                }
                _dataFactoryInstance = value;
                RaisePropertyChanged(nameof(_dataFactory));
            }
        }
        private IUserDialogs _userDialogs
        {
            get => _userDialogsInstance;
            set {
                if (Equals(_userDialogsInstance, value))
                {
                    return;
                }
                _userDialogsInstance = value;
                RaisePropertyChanged(nameof(_userDialogs));
            }
        }

        private VisitRetriever _visitRetriever;
        /// <summary>
        /// True while _LoadStuff or _ApplyFilters awaits the retriever. A disappearance during that
        /// time does not mark the page as left.
        /// </summary>
        private bool _serverIsWorking;
        /// <summary>
        /// Set on disappearance when no load is running and no visit or filter navigation has
        /// started. The next appearance then rebuilds the retriever and reloads from the start.
        /// </summary>
        private bool _navigatedAway;
        /// <summary>
        /// Points at the retriever's Filters object and is reassigned whenever _InitVisits builds a
        /// new retriever.
        /// </summary>
        private HistoryFilters _filters;
        /// <summary>
        /// Makes the first appearance, not Init, do the first server load, and only once.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Set before pushing the visit page or the filters modal so the disappearance that follows
        /// keeps the list. Cleared on the next appearance.
        /// </summary>
        private bool _navigatingVisits;
        private ICommand _visitSelectedCommand;
        public ICommand VisitSelectedCommand
        {
            get => _visitSelectedCommand;
            private set
            {
                if (Equals(_visitSelectedCommand, value))
			    {
				    return;
			    }
			    _visitSelectedCommand = value;
			    RaisePropertyChanged(nameof(VisitSelectedCommand));
            }
        }


        private ObservableRangeCollection<CustomClasses.HistoryVisit> _displayedVisits;
        public ObservableRangeCollection<CustomClasses.HistoryVisit> DisplayedVisits 
        {
            get => _displayedVisits;
            set {
                if (Equals(_displayedVisits, value))
                {
                    return;
                }
                _displayedVisits = value;

                // NoHistory and ShowVisitList read the collection's count, so they are raised
                // whenever the collection is replaced. Items added in place do not raise them.
                RaisePropertyChanged(nameof(NoHistory));
                RaisePropertyChanged(nameof(ShowVisitList));

                RaisePropertyChanged(nameof(DisplayedVisits));

            }
        }

        private bool _hasPrevious;
        public bool HasPrevious
        {
            get => _hasPrevious;
            set {
                if (_hasPrevious == value)
                {
                    return;
                }
                _hasPrevious = value;
                RaisePropertyChanged(nameof(HasPrevious));
            }
        }

        private bool _showLoadingSpinner;
        public bool ShowLoadingSpinner
        {
            get => _showLoadingSpinner;
            set
            {
                if (_showLoadingSpinner == value)
                {
                    return;
                }
                _showLoadingSpinner = value;

                // Both derived flags depend on the spinner as well as the collection.
                RaisePropertyChanged(nameof(NoHistory));
                RaisePropertyChanged(nameof(ShowVisitList));

                RaisePropertyChanged(nameof(ShowLoadingSpinner));
            }
        }

        /// <summary>
        /// Example: with an empty list and the spinner off, NoHistory is true and ShowVisitList is
        /// false. While loading, both are false.
        /// </summary>
        public bool NoHistory
        {
            get {
                try{
                    return DisplayedVisits.Count == 0 && !ShowLoadingSpinner;
                }
                catch(Exception)
                {
                    // prevent accessing DisplayedVisits before initialization
                    return false;
                }
            }
        }

        public bool ShowVisitList
        {
            get{
                try{
                    return !ShowLoadingSpinner && !NoHistory;
                }
                catch(Exception)
                {
                    // prevent accessing DisplayedVisits before initialization
                    return false;
                }
            }
        }


        public HistoryPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;

            // Starts with the spinner on and an empty collection, so the view shows loading rather
            // than the empty-history state before any load.
            ShowLoadingSpinner = true;
            DisplayedVisits = new ObservableRangeCollection<CustomClasses.HistoryVisit>();
            VisitSelectedCommand = new Command<CustomClasses.HistoryVisit>(OnVisitSelected);
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Only builds the retriever; the server is first asked when the view appears.
            _InitVisits();
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // Coming back from a visit or the filters modal. Clearing the flag lets a later plain
            // disappearance mark the page as left.
            if (_navigatingVisits)
            {
                _navigatingVisits = false;
            }

            if (_navigatedAway)
            {
                _navigatedAway = false;
                // A fresh collection, command and retriever, so the reload starts again from the
                // newest page with the new retriever's initial filters.
                DisplayedVisits = new ObservableRangeCollection<CustomClasses.HistoryVisit>();
                VisitSelectedCommand = new Command<CustomClasses.HistoryVisit>(OnVisitSelected);
                _InitVisits();
                await _LoadStuff();
            }
            else if (!_initialized)
            {
                _initialized = true;

                await _LoadStuff();
            }

            RaisePropertyChanged(nameof(DisplayedVisits));
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // A disappearance caused by a running load or by in-app navigation is not counted as
            // leaving.
            if (!_serverIsWorking && !_navigatingVisits)
            {
                _navigatedAway = true;
            }
        }
        private void _OnCancelFilters()
        {
            _visitRetriever.Cancel();
        }


        private void OnVisitSelected(CustomClasses.HistoryVisit visit)
        {
            _navigatingVisits = true;
            // Clearing _navigatedAway keeps the list from being rebuilt when the user comes back
            // from the visit.
            _navigatedAway = false;

            CoreMethods.PushPageModel<VisitPageModel>(visit.Item);
        }


        private void _InitVisits()
        {
            ShowLoadingSpinner = true;
            // Each call creates a new retriever, which drops the previous paging position and
            // filters.
            _visitRetriever = new VisitRetriever(LocalSettings.VisitsPerPage, _dataFactory);
            _filters = _visitRetriever.Filters;
            // Cleared, then recomputed from the new retriever by _UpdatePosition.
            HasPrevious = false;

            _UpdatePosition();

            ShowLoadingSpinner = false;
        }


		private async Task _LoadStuff()
		{
            ShowLoadingSpinner = true;
            _serverIsWorking = true;
            try{
                // The retriever pages backwards; the first call gets the newest page. A failure
                // shows an empty list and a toast.
                DisplayedVisits = await _visitRetriever.GetPrevious();
            }
            catch(Exception e)  {
                // The catch takes any Exception, so the lines after it always run and
                // _serverIsWorking is always reset.
                DisplayedVisits = new ObservableRangeCollection<CustomClasses.HistoryVisit>();
                _userDialogs.Toast("History could not be loaded, try again in a few seconds.");
            }
            _serverIsWorking = false;
            _UpdatePosition();
            ShowLoadingSpinner = false;
            RaisePropertyChanged(nameof(DisplayedVisits));
        }

        public Command LoadMoreItemsCommand
        {
            get
            {
                return new Command(
                    async (object obj) =>
                    {
                        // Does nothing when the retriever reports no older page; the same check
                        // serves as the command's CanExecute.
                        if (!_visitRetriever.HasPrevious())
                        {
                            return;
                        }

                        // The list view is passed as the command parameter, and its IsBusy flag is
                        // held while the page is fetched.
                        SfListView listview = obj as SfListView;
                        listview.IsBusy = true;

                        try{
                            // Items are appended to the existing collection, so NoHistory and
                            // ShowVisitList are not re-raised here.
                            foreach (var item in await _visitRetriever.GetPrevious())
                            {
                                DisplayedVisits.Add(item);
                            }
                        }
                        catch(Exception e) {
                            _userDialogs.Toast("More history could not be loaded, try again in a few seconds.");
                        }

                        listview.IsBusy = false;
                    }, (o) => _visitRetriever.HasPrevious());
            }
        }


        public Command OnFiltersTapped
        {
            get
            {
                return new Command(() => {
                    // Marks this as in-app navigation so the list survives the modal. The filter
                    // object carries _ApplyFilters as the callback the modal calls back.
                    _navigatedAway = false;
                    _navigatingVisits = true;
                    _visitRetriever.Filters.Callback = new HistoryFiltersCallback {
                        Callback = _ApplyFilters
                    };
                    CoreMethods.PushPageModel<FiltersModalPageModel>(_visitRetriever.Filters);

                });
            }
        }

		private async void _ApplyFilters(HistoryFilters filters)
        {
            // A null filters argument leaves the current list as it is.
            if (filters == null)
            {
                return;
            }

            ShowLoadingSpinner = true;
            _serverIsWorking = true;
            try
            {
                // Applying filters replaces the whole list with the first filtered page; a failure
                // shows it as empty history, with a toast.
                DisplayedVisits = await _visitRetriever.ApplyFilters(filters);
            }
            catch (Exception e) {
                DisplayedVisits = new ObservableRangeCollection<CustomClasses.HistoryVisit>();
                _userDialogs.Toast("History could not be loaded, try again in a few seconds.");
            }
            _serverIsWorking = false;
            _UpdatePosition();
            ShowLoadingSpinner = false;
        }


        private void _UpdatePosition()
		{
			// Copies the retriever's paging state into the bound property after every reset or
			// load.
			HasPrevious = _visitRetriever.HasPrevious();
		}
    }
}
