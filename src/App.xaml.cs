/*
 * Sets up the app's services and picks its first screen, then locks the app behind a splash screen
 * after it has been in the background too long. The constructor runs SetupIOC, takes the shared
 * services from the FreshIOC container and builds three navigation stacks. It then waits on the
 * auth helper to choose manage, protect or ingress as MainPage. OnSleep and _splashCallback write
 * a "SplashScreenLockout" entry with an expiry to the Barrel cache, and OnResume reads that entry
 * to decide whether to show the splash screen.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using BrivoNex.Helpers;
using BrivoNex.Models.Ingress;
using BrivoNex.Models.Manage;
using BrivoNex.Navigation;
using BrivoNex.Services;
using Xamarin.Forms;
using Acr.UserDialogs;
using MonkeyCache.FileStore;
using System.Threading;
using Syncfusion.Licensing;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace BrivoNex
{
    public partial class App : Application
    {
        #region Variable Declarations
        /// <summary>
        /// Resolved in the constructor and used by the lifecycle handlers without a null check.
        /// </summary>
        private IAuthHelper _authHelper;
        private ISessionService _session;
        private IDataFactory _dataFactory;
        /// <summary>
        /// The three stacks are built once; the constructor makes one of them MainPage, and
        /// _splashCallback can put the manage stack back.
        /// </summary>
        private FreshNavigationContainer _ingressStack;
        private FreshNavigationContainer _protectStack;
        private RLTabbedNavigationContainer _manageStack;
        /// <summary>
        /// Process-wide flags, so SetupIOC registers each group of services once however many times
        /// it is called.
        /// </summary>
        private static bool setupIocCompleted = false;
        private static bool setupIocUiCompleted = false;
        /// <summary>
        /// Joined with the Android value into the platform-keyed secret string passed to
        /// AppCenter.Start in OnStart.
        /// </summary>
        private string IOSAppCenterKey = "YOUR_IOS_APPCENTER_SECRET";
        private string AndroidAppCenterKey = "YOUR_ANDROID_APPCENTER_SECRET";
        #endregion

        #region Constructor
        public App()
        {
            try
            {
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
                InitializeComponent();
                Barrel.ApplicationId = "BrivoNex";
                // Must come before the Resolve calls below, which read what SetupIOC registered.
                SetupIOC();

                FreshMvvm.FreshIOC.Container.Resolve<GlobalVariables>().AppIsInForeground = true;

                _authHelper = FreshMvvm.FreshIOC.Container.Resolve<IAuthHelper>();
                _session = FreshMvvm.FreshIOC.Container.Resolve<ISessionService>();
                _dataFactory = FreshMvvm.FreshIOC.Container.Resolve<IDataFactory>();

                _ingressStack = RLNavigation.Ingress(false);
                _protectStack = RLNavigation.Protect(true);
                _manageStack = RLNavigation.ManageDashboard();

                // Wait blocks the constructor until MainPage is set; a failure inside the task
                // comes out wrapped in an AggregateException and reaches the catch below.
                Task.Run(async () =>
                {
                    var isAuthorizedForManage = await _authHelper.IsAuthorizedForManageAsync();

                    if (isAuthorizedForManage)
                    {
                        MainPage = _manageStack;
                    }
                    else if (await _authHelper.IsAuthorizedForProtect())
                    {
                        MainPage = _protectStack;
                    }
                    else
                    {
                        MainPage = _ingressStack;
                    }
                }).Wait();

             
            }
            catch (Exception)
            {
                // A failed check counts as not authorized, so ingress is the fallback here too. A
                // failure before that stack exists leaves nothing to show and no services for the
                // lifecycle handlers, so it is not hidden.
                if (_ingressStack == null)
                {
                    throw;
                }
                // Keeps a page the task already assigned and falls back to ingress only if none
                // was set.
                MainPage = MainPage ?? _ingressStack;
            }
        }
        #endregion

        #region Overrides
        protected override void OnStart()
        {
            // Handle when your app starts
            base.OnStart();
            AppCenter.Start("ios=" + IOSAppCenterKey + ";" + "android=" + AndroidAppCenterKey + ";",
                  typeof(Analytics), typeof(Crashes));
        }

        protected override void OnResume()
        {
            // Handle when your app resumes 
            base.OnResume();
            FreshMvvm.FreshIOC.Container.Resolve<GlobalVariables>().AppIsInForeground = true;

            // When the helper reports the screen can't be locked, the resume skips all lockout
            // logic.
            if (!_authHelper.CanLockScreen) return;

            var coreMethods = _GetCurrentPageModel().CoreMethods;

            try
            {
                var shouldShowModal = false;

                // default the screen to being locked if the app was backgrounded or sleeping
                var appLockingDisabled = false;
                // If the value is missing or isn't a boolean string, TryParse fails and the flag
                // stays false.
                bool.TryParse(_session.GetValueByKey("AppLockingDisabled"), out appLockingDisabled);

                // The splash is shown only when all three cases fail. For example, OnSleep stores
                // the entry for SecondsBeforeAppLocks; a resume inside that window finds it
                // unexpired and sets the flag, so no splash. A later resume finds it expired and,
                // if locking isn't disabled, leaves the flag false. With no entry at all there is
                // no splash.
                if (!Barrel.Current.Exists("SplashScreenLockout"))
                {
                    shouldShowModal = true;
                }
                else if (!Barrel.Current.IsExpired("SplashScreenLockout"))
                {
                    // the app backgrounded in less than the allotted time for splash screen lockout.
                    // do nothing
                    shouldShowModal = true;
                }
                else if (appLockingDisabled)
                {
                    shouldShowModal = true;
                }

                if (!shouldShowModal && !_authHelper.IsSplashScreenShowing && _authHelper.IsAuthorizedForManage())
                {
                    // After the user authenticates, the helper calls _splashCallback; fingerprint
                    // login is allowed and Back is false.
                    _authHelper.SplashScreen(coreMethods, new SplashScreenCallback { Callback = _splashCallback, AllowFingerprint = true, Back = false });
                }
            }
            catch (Exception ex)
            {
            }

        }

        private void _splashCallback()
        {
            // user has authenticated set a login success
            var newLockout = TimeSpan.FromDays(1);
            // A successful login gives a one-day lockout window, until the next OnSleep writes the
            // same key with its shorter expiry.
            Barrel.Current.Add<bool>("SplashScreenLockout", true, newLockout);

            // This is a band-aid for preventing segregation that happens when the device is locking on the missed calls screen, and re-authentication moves the user to the dashboard if it is their main page
            var currentPage = _GetCurrentPageModel().CurrentPage.ToString();
            // Compares the page's type name as text, and reassigns the manage stack only when the
            // dashboard is current.
            if (currentPage == "BrivoNex.Pages.Manage.DashboardPage")
            {
                MainPage = _manageStack;
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            base.OnSleep();
            FreshMvvm.FreshIOC.Container.Resolve<GlobalVariables>().AppIsInForeground = false;

            // A lockout is recorded only for a user authorized for manage while no splash screen
            // is already up.
            if (!_authHelper.IsSplashScreenShowing && _authHelper.IsAuthorizedForManage())
            {
                var timeLocked = TimeSpan.FromSeconds(LocalSettings.SecondsBeforeAppLocks);
                Barrel.Current.Add<bool>("SplashScreenLockout", true, timeLocked);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Matches MainPage by exact type name, so subclasses of either container fall through to
        /// null. For the tabbed container it returns the first tab's model; for a plain navigation
        /// container it returns the current page's model.
        /// </summary>
        private FreshBasePageModel _GetCurrentPageModel()
        {
            var mainPageType = MainPage.GetType();
            if (mainPageType.Name.Equals("RLTabbedNavigationContainer"))
            {
                var tabbedNavigation = (RLTabbedNavigationContainer)MainPage;
                var enumerator = tabbedNavigation.TabbedPages.GetEnumerator();
                enumerator.MoveNext();
                return enumerator.Current.GetModel();
            }
            else if (mainPageType.Name.Equals("FreshNavigationContainer"))
            {
                var nav = (FreshNavigationContainer)MainPage;
                return nav.CurrentPage.GetModel();
            }

            return null;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Runs in two phases: the core services are registered first, and the UI services only
        /// when uiSetup is true. A caller with no UI can pass false, and a later call with true
        /// finishes the UI phase.
        /// </summary>
        public static void SetupIOC(bool uiSetup = true)
        {
            if (!setupIocCompleted)
            {
                var sessionService = new SessionService();
                // The data factory gets the same session instance that goes into the container, so
                // both share state.
                var dataFactory = new DataFactory(sessionService);
                FreshIOC.Container.Register<ISessionService>(sessionService);
                FreshIOC.Container.Register<IDataFactory>(dataFactory);
                FreshIOC.Container.Register(new GlobalVariables { AppIsInForeground = false });

                setupIocCompleted = true;
            }

            if (!setupIocUiCompleted && uiSetup)
            {
                // Resolves the instances registered in the first phase so the auth helper shares
                // them.
                var session = FreshIOC.Container.Resolve<ISessionService>();
                var dataFactory = FreshIOC.Container.Resolve<IDataFactory>();
                var userDialogs = UserDialogs.Instance;
                var authHelper = new AuthHelper(dataFactory, session, userDialogs);

                FreshIOC.Container.Register<IUserDialogs>(UserDialogs.Instance);
                FreshIOC.Container.Register<IAuthHelper>(authHelper);
                // The timer first fires after 1000 ms and then every 1000 ms, writing a console
                // line each time; the container holds the reference.
                FreshIOC.Container.Register<Timer>(new Timer(x =>
                {
                    Console.WriteLine("App Timer Fired");
                }, null, 1000, 1000));

                setupIocUiCompleted = true;
            }
        }
        #endregion
    }
}
