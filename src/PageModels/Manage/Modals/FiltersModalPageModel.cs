/*
 * Edits the history filter set passed to Init and returns it through the callback that set
 * carries. Init copies the incoming values into the bindable properties and loads the category
 * list. From then on, the property setters and the device and group pickers' callbacks write each
 * change straight into _filters. Apply adds Before and After only when a timespan message marked
 * them changed; _CloseModal then hands _filters to the callback and pops, while Reset hands over a
 * new empty HistoryFilters instead. _filterWindowClosed, set on close or disappearance, stops the
 * type and category setters from writing after that.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FormsToolkit;
using FreshMvvm;
using IO.Swagger.Model;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class FiltersModalPageModel : FreshBasePageModel
    {
        DateAndTime _Before;
        public DateAndTime Before
        {
            get => _Before;
            set
            {
                if (Equals(_Before, value))
                    return;

                _Before = value;
                RaisePropertyChanged();
            }
        }

        DateAndTime _After;
        public DateAndTime After
        {
            get => _After;
            set
            {
                if (Equals(_After, value))
                    return;

                _After = value;
                RaisePropertyChanged();
            }
        }

        bool _AllowHistoryFilters;
        public bool AllowHistoryFilters
        {
            get => _AllowHistoryFilters;
            set
            {
                if (_AllowHistoryFilters == value)
                    return;

                _AllowHistoryFilters = value;
                // DontAllowHistoryFilters is derived from this value, so it is announced along
                // with it.
                RaisePropertyChanged("DontAllowHistoryFilters");
                RaisePropertyChanged();
            }
        }

        public bool DontAllowHistoryFilters => !AllowHistoryFilters;

        CommonGroupResponse _SelectedGroup;
        public CommonGroupResponse SelectedGroup
        {
            get => _SelectedGroup;
            private set
            {
                if (Equals(_SelectedGroup, value))
                    return;

                _SelectedGroup = value;
                RaisePropertyChanged();
            }
        }

        CommonGroupResponseDevices _SelectedDevice;
        public CommonGroupResponseDevices SelectedDevice
        {
            get => _SelectedDevice;
            private set
            {
                if (Equals(_SelectedDevice, value))
                    return;

                _SelectedDevice = value;
                RaisePropertyChanged();
            }
        }

        bool _ShowFilters;
        public bool ShowFilters
        {
            get => _ShowFilters;
            set
            {
                if (_ShowFilters == value)
                    return;

                _ShowFilters = value;
                RaisePropertyChanged();
            }
        }

        // Type fields
        List<string> _Types;
        public List<string> Types
        {
            get => _Types;
            set
            {
                if (Equals(_Types, value))
                    return;

                _Types = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Display name of the chosen type. It is ignored once the window is closed; otherwise the
        /// name is mapped to its filter value through TypeConverter, e.g. "Blocked" to "blocked"
        /// and "None" to null. A name missing from TypeConverter throws KeyNotFoundException.
        /// </summary>
        public string SelectedType
        {
            get => _selectedType;
            set
            {
                if (string.Equals(_selectedType, value, StringComparison.Ordinal))
                    return;
                else if (_filterWindowClosed)
                    return;

                _selectedType = value;
                RaisePropertyChanged();

                // A null or empty name clears the type filter.
                if (string.IsNullOrEmpty(value))
                {
                    _filters.Type = null;
                }
                else
                {
                    _filters.Type = TypeConverter[value];
                }
            }
        }

        /// <summary>
        /// Maps each type display name to its filter value. The keys match the Types list built in
        /// the constructor.
        /// </summary>
        Dictionary<string, string> TypeConverter = new Dictionary<string, string>
            {
                { "None", null },
                { "Blocked", "blocked" },
                { "Suspicious", "suspicious" },
            };

        // Category Fields
        ObservableCollection<string> _CategoryStrings;
        public ObservableCollection<string> CategoryStrings
        {
            get => _CategoryStrings;
            set
            {
                if (Equals(_CategoryStrings, value))
                    return;

                _CategoryStrings = value;
                RaisePropertyChanged();
            }
        }

        Collection<CategoriesListResponse> _Categories;
        public Collection<CategoriesListResponse> Categories
        {
            get => _Categories;
            set
            {
                if (Equals(_Categories, value))
                    return;

                _Categories = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Works like SelectedType but maps through CategoryConverter: "None" gives null and a
        /// category name gives its Id. Names only reach CategoryConverter once Init has loaded
        /// them.
        /// </summary>
        public string SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (string.Equals(_selectedCategory, value, StringComparison.Ordinal))
                    return;
                else if (_filterWindowClosed)
                    return;

                _selectedCategory = value;
                RaisePropertyChanged();

                if (string.IsNullOrEmpty(value))
                {
                    _filters.Category = null;
                }
                else
                {
                    _filters.Category = CategoryConverter[value];
                }
            }
        }

        /// <summary>
        /// Starts with just "None"; Init adds each category Name to Id. Of categories sharing a
        /// name, the first one's Id is kept.
        /// </summary>
        Dictionary<string, string> CategoryConverter = new Dictionary<string, string>
            {
                { "None", null },
            };

        // Noise Tapped
        bool _noise;
        public bool Noise
        {
            get => _noise;
            set
            {
                if (_noise == value)
                    return;

                _noise = value;
                // The command is re-announced so bindings fetch a fresh OnNoiseTapped.
                RaisePropertyChanged("OnNoiseTapped");
                RaisePropertyChanged();
                _filters.Noise = value;
            }
        }

        /// <summary>
        /// Starts empty so the setter's ordinal compare has a value; Init then copies in the
        /// filter's domain.
        /// </summary>
        string _domain = "";
        public string Domain
        {
            get => _domain;
            set
            {
                if (string.Equals(_domain, value, StringComparison.Ordinal))
                    return;

                _domain = value;
                RaisePropertyChanged();
                _filters.Domain = value;
            }
        }

        // Commands
        public Command OnSelectDeviceTapped
        {
            get => new Command(async () => {
                // With AddConfirmation false, the device modal returns a device as soon as it is
                // tapped, and _SelectDevice stores it.
                var nextCallback = new DeviceSelectionCallback() {
                    Callback = _SelectDevice,
                    AddConfirmation = false
                };
                await CoreMethods.PushPageModel<DeviceSelectionModalPageModel>(nextCallback, true, false);
            });
        }

        public Command OnSelectGroupTapped
        {
            // The group modal returns its choice through _SelectGroup.
            get => new Command(async () => {
                var nextCallback = new GroupSelectCallback() {
                    Callback = _SelectGroup
                };
                await CoreMethods.PushPageModel<GroupSelectModalPageModel>(nextCallback, true, false);
            });
        }

        public Command OnNoiseTapped
        {
            get => new Command(() =>
            {
                Noise = !Noise;
                // The Noise setter has already written this value, so this write gives the same
                // result.
                _filters.Noise = Noise;
            });
        }

        /// <summary>
        /// Called back by the device modal; updates both the shown device and the filter.
        /// </summary>
        void _SelectDevice(CommonGroupResponseDevices obj)
        {
            SelectedDevice = obj;
            _filters.Device = obj;
        }

        void _SelectGroup(CommonGroupResponse obj)
        {
            SelectedGroup = obj;
            _filters.Group = obj;
        }

        public Command OnApplyClicked
        {
            get => new Command(async () =>
            {
                // HasChanged is set by the timespan messages received while the view is shown. A
                // bound the user did not touch is not copied, and the filter keeps its incoming
                // value.
                if (After.HasChanged)
                    _filters.After = After;
                if (Before.HasChanged)
                    _filters.Before = Before;

                await _CloseModal(_filters);
            });
        }

        /// <summary>
        /// Hands back a new HistoryFilters, so the caller receives a filter set with none of the
        /// current choices.
        /// </summary>
        public Command OnResetClicked {
            get => new Command(async () => await _CloseModal(new HistoryFilters()));
        }

        /// <summary>
        /// The flag is set before the callback and the pop, so a type or category change arriving
        /// during closing cannot alter the filters handed back. The modal is popped without
        /// animation.
        /// </summary>
        async Task _CloseModal(HistoryFilters filters) {
            _filterWindowClosed = true;
            _Callback.Callback(filters);
            await CoreMethods.PopPageModel(false, true);
        }

        /// <summary>
        /// Reverse of TypeConverter: returns the display name whose value equals typeValue, e.g.
        /// "suspicious" gives "Suspicious". Null, empty or unknown values give "None"; the "None"
        /// entry's null value never matches.
        /// </summary>
        string _ConvertToType(string typeValue)
        {
            if (string.IsNullOrEmpty(typeValue))
                return "None";

            foreach (KeyValuePair<string, string> pair in TypeConverter)
            {
                if (typeValue.Equals(pair.Value))
                    return pair.Key;
            }

            return "None";
        }

        /// <summary>
        /// Reverse of CategoryConverter, turning a category id back into its name, with "None" for
        /// null, empty or unlisted ids. It only finds ids that Init has already added.
        /// </summary>
        string _ConvertToCategory(string categoryId)
        {
            if (string.IsNullOrEmpty(categoryId))
                return "None";

            foreach (KeyValuePair<string, string> pair in CategoryConverter)
            {
                if (categoryId.Equals(pair.Value))
                    return pair.Key;
            }

            return "None";
        }

        bool _filterWindowClosed = false;
        /// <summary>
        /// Each appearance reopens editing and subscribes to the two timespan messages that mark
        /// After and Before as changed.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            _filterWindowClosed = false;
            MessagingService.Current.Subscribe("FiltersAfterTimespanChanged", (x) => {
                After.HasChanged = true;
            });
            MessagingService.Current.Subscribe("FiltersBeforeTimespanChanged", (x) => {
                Before.HasChanged = true;
            });
        }

        /// <summary>
        /// Closes editing and drops both subscriptions, so messages sent while the view is away do
        /// not set HasChanged.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            _filterWindowClosed = true;
            MessagingService.Current.Unsubscribe("FiltersAfterTimespanChanged");
            MessagingService.Current.Unsubscribe("FiltersBeforeTimespanChanged");
        }

        /// <summary>
        /// async void: exceptions from the awaits below are not seen by any caller, so a failed
        /// category load is shown as an alert here. ShowFilters stays false until categories are
        /// loaded or have failed, so the form is hidden while category names cannot be resolved
        /// yet.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            ShowFilters = false;
            // initData must be a HistoryFilters. It carries its own callback, which later receives
            // the result.
            _filters = (HistoryFilters)initData;
            _Callback = _filters.Callback;

            // The Noise and Domain setters write these same values back to _filters.
            Noise = _filters.Noise;
            Domain = _filters.Domain;

            SelectedGroup = _filters.Group;
            SelectedDevice = _filters.Device;

            Before = _filters.Before;
            After = _filters.After;

            // The type names are fixed, so the type can be restored now; the category has to wait
            // for the category list below.
            if (!string.IsNullOrEmpty(_filters.Type)) {
                SelectedType = _ConvertToType(_filters.Type);
            }

            // The entitlement result drives both AllowHistoryFilters and its negation
            // DontAllowHistoryFilters.
            AllowHistoryFilters = await Entitlements.AllowHistoryFiltersAsync();

            // Categories are cached for 500 minutes under "AvailableCategories". If Init runs
            // again on this instance, names already listed are skipped.
            try {
                Categories = await _session.GetCachedAsync<Collection<CategoriesListResponse>>(key: "AvailableCategories",
                                                                                                getDataAsync: _dataFactory.GetAvailableCategories(CredType.USER),
                                                                                                secondsTilExpiration: 500 * 60);
                foreach (CategoriesListResponse category in Categories) {
                    // A repeated name keeps the first category's id.
                    if (CategoryConverter.ContainsKey(category.Name))
                        continue;
                    CategoryConverter.Add(category.Name, category.Id);
                    CategoryStrings.Add(category.Name);
                }
            } catch (Exception) {
                // The form still shows, with the categories listed so far.
                await CoreMethods.DisplayAlert("Categories were not loaded.", "", "OK");
            }

            if (!string.IsNullOrEmpty(_filters.Category)) {
                // Restored once the converter holds the categories; a stored category id that is
                // not listed falls back to "None".
                SelectedCategory = _ConvertToCategory(_filters.Category);
            }

            ShowFilters = true;
        }

        /// <summary>
        /// Every bound property gets a value before Init runs: a placeholder HistoryFilters, new
        /// DateAndTime bounds, the fixed type names, and a category list holding only "None".
        /// </summary>
        public FiltersModalPageModel(
            IAuthHelper authHelper,
            IDataFactory dataFactory,
            IUserDialogs userDialogs,
            ISessionService session
        )
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
            _session = session;

            _filters = new HistoryFilters();
            Before = new DateAndTime();
            After = new DateAndTime();

            Types = new List<string> {
                "None",
                "Blocked",
                "Suspicious"
            };

            CategoryStrings = new ObservableCollection<string> {
                "None"
            };
        }

        #region Fields
        IAuthHelper _authHelper;
        IDataFactory _dataFactory;
        ISessionService _session;
        IUserDialogs _userDialogs;

        /// <summary>
        /// Taken from the incoming HistoryFilters in Init and called from _CloseModal.
        /// </summary>
        HistoryFiltersCallback _Callback;
        HistoryFilters _filters;
        /// <summary>
        /// Both start at "None", which matches the first entry of each picker list.
        /// </summary>
        string _selectedType = "None";
        string _selectedCategory = "None";

        #endregion Fields
    }
}
