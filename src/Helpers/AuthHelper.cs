using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FormsToolkit;
using FreshMvvm;
using IO.Swagger.Model;
using BrivoNex.Models.Manage;
using BrivoNex.Navigation;
using BrivoNex.PageModels.Ingress;
using BrivoNex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrivoNex.Helpers
{
    /// <summary>
    /// Picks the root stack (ingress, manage or protect) from the stored keys and the chosen mode,
    /// and holds the splash-screen and screen-lock flags.
    /// </summary>
    public class AuthHelper : IAuthHelper
    {

        // These are the services to which are injected 
        readonly IUserDialogs _userDialogs;
        readonly IDataFactory _dataFactory;
        readonly ISessionService _session;

        /// <summary>
        /// State flag for the loading of the splash screen once pressing the start button
        /// </summary>
        public bool IsSplashScreenShowing {get;set;}

        /// <summary>
        /// Flag to turn on or off whether the current app session can be locked
        /// </summary>
        public bool CanLockScreen { get; set; }


        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="dataFactory">Data factory</param>
        /// <param name="userDialogs">User dialogs</param>
        /// <param name="sessionService">Session service</param>
        public AuthHelper(IDataFactory dataFactory, ISessionService sessionService, IUserDialogs userDialogs)
        {
            // IoC
            this._dataFactory = dataFactory;
            this._session = sessionService;
            this._userDialogs = userDialogs;

            // Initialize state flags
            this.IsSplashScreenShowing = false;
            this.CanLockScreen = false;
        }

        /// <summary>
        /// For launching the start up screen, also known as the atrium page, this is triggered during the start button press
        /// </summary>
        public async Task SplashScreen(IPageModelCoreMethods coreMethods, Models.Manage.SplashScreenCallback callback)
        {
            // Repeated start presses push only one splash modal. Only CloseSplashScreen clears the
            // flag, so a splash dismissed any other way makes later calls do nothing.
            if (IsSplashScreenShowing) return;
            this.IsSplashScreenShowing = true;
            await coreMethods.PushPageModel<SplashScreenPageModel>(callback, modal: true, animate: true);
        }

        /// <summary>
        /// Checks for user auth and routes the user to the current page 
        /// Updated to include routing using iteratively
        /// </summary>
        public async Task Route(IPageModelCoreMethods coreMethods)
        {

            // Show a periodic loading screen
            _userDialogs.ShowLoading();

            // Iteratively check for valid authentication per view mode attempting to find valid creds
            try
            {
                // Used for storing creds iteratively of API service and Device service
                string userAPIKey = string.Empty;
                // Each key stays empty unless its check below passed, so a rejected or expired key
                // makes routing fall through to the next mode.
                string deviceAPIKey = string.Empty;
                string userSetManagementPIN = string.Empty;

                // Check for valid credentials
                // Only find the value of the user creds if the user is authorized for user API operations
                if (await IsAuthorizedForManageAsync())
                {
                    userAPIKey = _session.GetValueByKey("UserAPIKey");
                }

                // Same for device API operations
                if (await IsAuthorizedForProtect())
                {
                    deviceAPIKey = _session.GetValueByKey("DeviceAPIKey");
                }

                // Set the management PIN if possible
                if (!string.IsNullOrEmpty(LocalSettings.UserManagementPIN))
                {
                    // A PIN from the environment settings overrides the stored one. When that
                    // setting is empty, the PIN already in the session stands.
                    _session.SetStringValueByKey("UserManagementPIN", LocalSettings.UserManagementPIN);
                }
                userSetManagementPIN = _session.GetValueByKey("UserManagementPIN");

                // Switch here for iteratively routing for auth check

                //  manage -> protect iteratively following the process:
                //  Authenticate Manage -> Route to chosen mode
                if (!string.IsNullOrEmpty(userAPIKey))
                {
                    // Check for a user selection
                    var userSelectedMode = _session.GetValueByKey("UserChosenAppMode");
                    // The order matters. A missing mode choice is asked for before a missing PIN.
                    // With both set, only the exact strings "Manage" or "Protect" route; any other
                    // value leaves the current page as it is.
                    if (string.IsNullOrEmpty(userSelectedMode))
                    {
                        // Route to choice page model
                        await coreMethods.PushPageModel<ChoicePageModel>(modal: true, animate: true);

                    }
                    else if (string.IsNullOrEmpty(userSetManagementPIN))
                    {
                        // Route to PIN page model
                        await coreMethods.PushPageModel<PINSetupPageModel>(true, modal: true, animate: true);
                    }
                    else if (userSelectedMode.Equals("Manage"))
                    {

                        // Route to Manage app mode
                        _RouteToManageMode(coreMethods);

                    }
                    else if (userSelectedMode.Equals("Protect"))
                    {

                        // Route to Protect app mode
                        _RouteToProtect(coreMethods);

                    }

                }
                else if (!string.IsNullOrEmpty(deviceAPIKey))
                {
                    // If no user API key, route to device API mode which is an auto detect during the
                    // IsAuthorizedForProtect
                    _RouteToProtect(coreMethods);
                }
                else
                {
                    // Reached when neither key passed its check, including when a check threw.
                    _RouteToIngressMode(coreMethods);
                }

            }
            catch (Exception) { }
            finally
            {
                // Runs on every path, so the loading dialog is hidden whatever routing did.
                _userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Sets up the PIN in all regards if required
        /// </summary>
        /// <param name="success">If the operation was a success</param>
        private void _PINSetupCallback(bool success)
        {

        }


        /// <summary>
        /// Log out the user of the application
        /// </summary>
        public async void Logout(bool forceResetManage)
        {
            // The mode is read before the session is cleared, so the tab decision below uses the
            // mode the user was in.
            var type = _session.GetValueByKey("UserChosenAppMode");
            _session.RemoveUserAPICredentials();
            _session.RemoveOtherCredentials(forceResetManage);
            _session.ClearCache();
            _session.ClearAll();
            _session.SaveSession();
            DependencyService.Get<IClearCookies>().ClearAllCookies();
            CanLockScreen = false;

            // Protect mode leaves the tunnel running, so logout stops it before returning to
            // ingress.
            if (await TunnelManager.IsRunning())
                TunnelManager.Stop();

            if (type.Equals("Manage"))
                await RLNavigation.SwitchSelectedTab(1);

            // Replacing the root page also drops any modals pushed on the old one.
            Application.Current.MainPage = RLNavigation.Ingress(true);
        }



        /// <summary>
        /// Checks if the user has valid user credentials <br> 
        /// Should be used before checking for device is authenticated to ensure proper routing
        /// /// </summary>
        /// <returns>the async representation of the boolean isAuthenticated</returns>
        public async Task<bool> IsAuthorizedForManageAsync()
        {

            bool isAuthenticated;

            var existingAPIKey = _session.GetValueByKey("UserAPIKey");
            if (!string.IsNullOrEmpty(existingAPIKey))
            {
                // Credentials are set on the data factory before the user fetch below, which uses
                // CredType.USER.
                _dataFactory.SetUserAPICredentials(existingAPIKey);
            }

            // At least has a user api key saved in memory
            if (!string.IsNullOrEmpty(existingAPIKey))
            {
                try
                {
                    // forceTryForNewData false lets a cached user answer. Any failure of the fetch counts as
                    // not authorized instead of propagating.
                    await _session.GetCachedAsync("User", _dataFactory.GetAuthenticatedUser(CredType.USER), forceTryForNewData: false);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                isAuthenticated = false;
            }

            return isAuthenticated;
        }

        /// <summary>
        /// Checks if the user has valid user credentials <br> 
        /// Should be used before checking for device is authenticated to ensure proper routing
        /// /// </summary>
        /// <returns>true or false representing isAuthenticated</returns>
        public bool IsAuthorizedForManage()
        {
            // Synchronous variant. It only checks that a key is stored, makes no server call, and
            // enables the screen lock as a side effect.
            var existingAPIKey = _session.GetValueByKey("UserAPIKey");

            if (string.IsNullOrEmpty(existingAPIKey))
                return false;

            CanLockScreen = true;
            return true;
        }



        #region Routing Logic


        /// <summary>
        /// Route the user to the manage mode of the app
        /// </summary>
        void _RouteToManageMode(IPageModelCoreMethods currentCoreMethods) 
        {
            // Manage mode works with the user key, so the screen lock is allowed here.
            CanLockScreen = true;
            currentCoreMethods.SwitchOutRootNavigation("RLNavigationStack");
        }

        /// <summary>
        /// Route the user to the protect mode of the app, overriding any other modes set
        /// </summary>
        async void _RouteToProtect(IPageModelCoreMethods currentCoreMethods)
        {
            // If this is their first time they must set up their management pin
            if (string.IsNullOrEmpty(_session.GetValueByKey("UserManagementPIN")))
            {
                // The PIN is checked again here because Route's device-key branch reaches this
                // method without the PIN check that the user-key branch makes.
                await currentCoreMethods.PushPageModel<PINSetupPageModel>(true, modal: true, animate: true);
                return;
            }

            // Check for protect mode entitlement before letting the user access Protect Mode fully
            if (await Entitlements.AllowProtectAsync())
            {

                // Entering protect mode drops the user key, so later calls go out with device
                // credentials, and the lock is turned off. With no user key stored,
                // AllowProtectAsync returns true, so device-only sessions always take this branch.
                _session.RemoveUserAPICredentials();
                CanLockScreen = false;
                currentCoreMethods.SwitchOutRootNavigation("ProtectStack");

            }
            else
            {
                _RouteToManageMode(currentCoreMethods);
            }

        }

        /// <summary>
        /// Route the user to the standard ingress mode of the app
        /// </summary>
        void _RouteToIngressMode(IPageModelCoreMethods currentCoreMethods)
        {
            RLNavigation.Ingress(true);
            currentCoreMethods.SwitchOutRootNavigation("IngressStack");
        }


        /// <summary>
        /// Checks if the user has valid device credentials, if they do that implies that they could have permissions 
        /// to Protect Mode so we must go through this sequence
        /// </summary>
        /// <returns>the async representation of the boolean isAuthenticated</returns>
        public async Task<bool> IsAuthorizedForProtect()
        {
            var existingAPIKey = _session.GetValueByKey("DeviceAPIKey");

            // more thorough check of device API credentials
            if (string.IsNullOrEmpty(existingAPIKey))
                return false;
            
            // The heartbeat is a live server call with device credentials. Any failure, including
            // being offline, reports the device as not authorized.
            _dataFactory.SetDeviceAPICredentials(existingAPIKey);
            try
            {
                //  /subject/heartbeat
                await _dataFactory.DeviceHeartbeat(60, "2.3.0", CredType.DEVICE);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Method to close the splash screen and re route after PIN is entered
        /// </summary>
        public async Task CloseSplashScreen(IPageModelCoreMethods coreMethods)
        {
            // The flag is cleared only after the pop finishes, so SplashScreen can show again.
            await coreMethods.PopPageModel(modal: true, animate: false);
            this.IsSplashScreenShowing = false;
        }

        #endregion
    }
}
