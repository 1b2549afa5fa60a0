/*
 * Finishes sign-in. It takes the email handed over by the email page, authenticates it with the
 * entered password, stores the returned API key, and then loads the user and the user's account
 * before deciding where to go. OnPasswordSubmitted runs these steps in order, and each one needs
 * the result of the one before. A missing account id logs the user out, an account without a
 * router goes to hardware pairing, and otherwise control passes to the auth helper's Route. A
 * loading dialog covers the whole sequence and is hidden in a finally block.
 */
using System;
using Acr.UserDialogs;
using FreshMvvm;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Plugin.Fingerprint;
using BrivoNex.Helpers;
using BrivoNex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Ingress
{
    public class IngressPasswordPageModel : FreshBasePageModel
    {
        #region PROPERTIES

        private string email;
        /// <summary>
        /// Private, so the email can only be set through Init's data, never by the view.
        /// </summary>
        private string _Email
        {
            get { return email; }
            set
            {
                if (string.Equals(email, value)) return;

                email = value;
                RaisePropertyChanged(nameof(_Email));
            }
        }

        private string password;
        public string Password
        {
            get { return password; }
            set
            {
                if (string.Equals(password, value)) return;

                password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        private Color defaultEntryTextColor;
        private Color defaultPlaceholderTextColor;
        #endregion

        #region FIELDS
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;
        private IAuthHelper _authHelper;
        private ISessionService _session;
        #endregion

        #region CONSTRUCTOR
        public IngressPasswordPageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService sessionService, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _session = sessionService;
            _userDialogs = userDialogs;
        }
        #endregion

        #region NAVIGATION
        public override void Init(object initData)
        {
            base.Init(initData);

            if (initData != null)
            {
                // The 'as' cast leaves _Email null when the init data is not a string.
                _Email = initData as string;
            }

            // Check for a stored password for protection
            Password = LocalSettings.LoginPassword;
        }
        #endregion

        #region COMMAND PROPERTIES
        public Command OnPasswordSubmitted => new Command(async () =>
        {
            try
            {
                _userDialogs.ShowLoading();
                var authResponse = await _dataFactory.AuthenticateUserAsync(_Email, Password, CredType.NONE);

                // Store API key
                _dataFactory.SetUserAPICredentials(authResponse.ApiKey);
                // The key goes to the data factory and to the session before any of the
                // USER-credential calls below; the session also receives the expiration converted
                // to a long.
                _session.SetUserAPIKey(authResponse.ApiKey, Convert.ToInt64(authResponse.ApiKeyExpiration));

                // Retrieve User
                CommonUserReturn getUserResponse;

                try
                {
                    // A failure here is handled locally, with its own alert and an early return,
                    // so it does not reach the outer 'Login Failed' catch. The finally block still
                    // hides the loading dialog.
                    getUserResponse = await _session.GetCachedAsync<CommonUserReturn>("User", _dataFactory.GetAuthenticatedUser(CredType.USER), null, true);
                }
                catch (Exception)
                {
                    _userDialogs.Alert("Check your internet connection and try again.", "Error loading User information");
                    return;
                }

                // A user with no account id cannot continue. After the alert, Logout(true) is
                // called, and the routing at the end is skipped by the return.
                if (getUserResponse.AccountId == null)
                {
                    _userDialogs.Alert("Most likely you are a Pro user. You will need to set up an end-user account before you can use the app.", "Error loading Account information");

                    _authHelper.Logout(true);
                    return;
                }

                // Retrieve Account
                AccountsListResponse acctResponse;

                try
                {
                    // The account is looked up by the user's AccountId, so this step must follow
                    // the user load above.
                    acctResponse = await _session.GetCachedAsync<AccountsListResponse>("Account", _dataFactory.GetAccountAsync(getUserResponse.AccountId, CredType.USER), null, true);
                }
                catch (Exception)
                {
                    _userDialogs.Alert("Check your internet connection and try again.", "Error loading Account information");
                    return;
                }

                // When the account has no router, the user is sent to PairHardwarePageModel, and
                // the return skips the final Route call.
                if (acctResponse.Router == null)
                {
                    await CoreMethods.PushPageModel<PairHardwarePageModel>(null, false, false);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Catches anything else thrown inside the try, including a rejected authentication
                // or a failed push, and shows the same password message for all of them.
                await CoreMethods.DisplayAlert("Login Failed", "Most likely, the password entered was incorrect.", "OK");
                return;
            }
            finally
            {
                _userDialogs.HideLoading();
            }

            // Route to proper page
            await _authHelper.Route(CoreMethods);
        });
        #endregion
    }
}
