/*
 * Runs a modal list from which the user picks one group, and returns the choice through the
 * GroupSelectCallback received in Init. Each time the view appears it gets the signed-in user
 * through the session cache and loads that account's groups. It stores them under the "Groups"
 * cache key and shows them. Tapping a group invokes the callback and then closes the modal; cancel
 * closes it without calling back.
 */
using Acr.UserDialogs;
using FreshMvvm;
using BrivoNex.Helpers;
using BrivoNex.Services;
using MvvmHelpers;
using BrivoNex.Models.Manage;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using IO.Swagger.Model;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class GroupSelectModalPageModel : FreshBasePageModel
    {
        private Collection<CommonGroupResponse> groupsToSelectFrom;
        private ICommand groupSelectedCommand;
        private GroupSelectCallback callback;

        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;
        private ISessionService _session;

        #region Model bound properties

        public Collection<CommonGroupResponse> GroupsToSelectFrom
        {
            get => groupsToSelectFrom;
            set
            {
                if (Equals(groupsToSelectFrom, value)) return;
                groupsToSelectFrom = value;
                RaisePropertyChanged(nameof(GroupsToSelectFrom));

            }
        }

        public ICommand GroupSelectedCommand
        {
            get => groupSelectedCommand;
            private set
            {
                if (Equals(groupSelectedCommand, value)) return;
                groupSelectedCommand = value;
                RaisePropertyChanged(nameof(GroupSelectedCommand));
            }
        }

        #endregion Model bound properties

        private GroupSelectCallback _Callback
        {
            get => callback;
            set
            {
                if (Equals(callback, value)) return;
                callback = value;
                RaisePropertyChanged(nameof(_Callback));
            }
        }

        public GroupSelectModalPageModel(IAuthHelper authHelper, IDataFactory dataFactory,
            IUserDialogs userDialogs, ISessionService session)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
            _session = session;

            // OnCancel builds a new Command on every read, but this command is created once here
            // and stays bound for the life of the page.
            GroupSelectedCommand = new Command<CommonGroupResponse>(OnGroupSelected);

        }

        public override void Init(object initData)
        {
            base.Init(initData);


            // initialize stuff
            GroupsToSelectFrom = new Collection<CommonGroupResponse>();
            
            // The empty list set just above gives the view something to bind until the load on
            // appearing replaces it. initData must be a GroupSelectCallback, or this cast throws.
            _Callback = (GroupSelectCallback)initData;

        }

        public Command OnCancel => new Command(() =>
        {
            CoreMethods.PopPageModel(true, false);
        });

        private void OnGroupSelected(CommonGroupResponse group)
        {
            // The callback runs before the pop starts, and the pop is not awaited, so the caller
            // gets the chosen group while the modal is still closing.
            _Callback.Callback(group);
            CoreMethods.PopPageModel(true, false);
        }

        #region Methods and Functions

        /// <summary>
        /// This runs as async void from ViewIsAppearing, so nothing waits for it. Each failure is
        /// caught here and turned into an alert or a no-internet modal.
        /// </summary>
        private async void _LoadGroupStuff()
        {
            try
            {
                var user = await _session.GetCachedAsync("User", _dataFactory.GetAuthenticatedUser(CredType.USER), null, false);
                // The whole collection is replaced rather than filled in place. The setter's
                // change notification is what makes the list redraw.
                GroupsToSelectFrom = await _dataFactory.GetGroups(user.AccountId, CredType.USER);
                _session.SetCache("Groups", GroupsToSelectFrom);
            }
            catch (Exception ex)
            {
                // Only an inner exception whose message contains "Network is unreachable" counts
                // as offline. Any other failure, including one with no inner exception, shows the
                // generic alert.
                if (ex.InnerException?.Message?.Contains("Network is unreachable") == true)
                {
                    await CoreMethods.PushPageModel<NoInternetModalPageModel>(null, true).ConfigureAwait(true);
                }
                else
                {
                    _userDialogs.Alert("Groups were not loaded.");
                }
            }
        }
        #endregion

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            _LoadGroupStuff();
        }
    }
}
