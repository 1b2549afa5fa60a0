/*
 * Backs a settings page with one app-locking switch whose state is kept in the session store,
 * inverted, under AppLockingDisabled. Init reads it without writing back, and a change through
 * AppLockingEnabled stores the new value and updates the status text.
 */
using FreshMvvm;
using BrivoNex.Helpers;
using Xamarin.Forms;
using Acr.UserDialogs;
using BrivoNex.Services;

namespace BrivoNex.PageModels.Manage
{
    public class SettingsPageModel : FreshBasePageModel
    {
        IAuthHelper _authHelper;
        IDataFactory _dataFactory;
        ISessionService _session;
        private IUserDialogs _userDialogs;

        bool _isAppLockingEnabled;
        string _appLockingStatusText;
        public string AppLockingStatusText { get { return _appLockingStatusText; } set { if(_appLockingStatusText != value) { _appLockingStatusText = value; RaisePropertyChanged("AppLockingStatusText"); } } }
        /// <summary>
        /// The setter acts only on a real change and leaves storing and the text to
        /// _onAppLockingChanged.
        /// </summary>
        public bool AppLockingEnabled { get { return _isAppLockingEnabled; } set { if(_isAppLockingEnabled != value) { _onAppLockingChanged(value); RaisePropertyChanged("AppLockingEnabled"); } } }

        public SettingsPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs, ISessionService session)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
            _session = session;
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            bool appLockingDisabled = false;
            // A missing or unparsable value leaves appLockingDisabled false, so locking defaults
            // to enabled.
            bool.TryParse(_session.GetValueByKey("AppLockingDisabled"), out appLockingDisabled);
            _isAppLockingEnabled = !appLockingDisabled;
            AppLockingStatusText = _isAppLockingEnabled ? "lock and require a PIN to re-open" : "not lock";
            RaisePropertyChanged("AppLockingEnabled");
        }

        private void _onAppLockingChanged(bool value)
        {
            // Stored inverted, e.g. enabling writes "False".
            _session.SetStringValueByKey("AppLockingDisabled", (!value).ToString());
            _isAppLockingEnabled = value;
            AppLockingStatusText = _isAppLockingEnabled ? "lock and require a PIN to re-open" : "not lock";
            RaisePropertyChanged("AppLockingEnabled");
        }

    }
}
