/*
 * Takes the email typed on the login screen, asks the backend whether an account exists for it,
 * and moves on to the password page when one does. Init prefills Email from
 * LocalSettings.LoginEmail. The OnEmailSubmitted command runs SubmitEmail, which normalizes the
 * address, shows a loading dialog around the availability call, and then branches on the returned
 * status.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using Plugin.Fingerprint;
using BrivoNex.Helpers;
using BrivoNex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Ingress
{
    public class IngressEmailPageModel : FreshBasePageModel
    {
        #region PROPERTIES

        private string email;
        /// <summary>
        /// Bound email text; the setter returns early on an equal string, so unchanged input raises
        /// no change notification.
        /// </summary>
        public string Email
        {
            get { return email; }
            set
            {
                if (String.Equals(email, value)) return;

                email = value;
                RaisePropertyChanged(nameof(Email));
            }
        }
        #endregion

        #region FIELDS
        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;
        #endregion

        #region CONSTRUCTOR
        public IngressEmailPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
        }
        #endregion

        #region NAVIGATION
        public override void Init(object initData)
        {
            base.Init(initData);

            // Check for proper data
            try
            {
                var data = (Boolean)initData;
            }
            catch (Exception ex) { }

            Email = LocalSettings.LoginEmail;
        }
        #endregion

        #region
        private async Task SubmitEmail()
        {
            // Pre-check for no suffix
            string checkEmail = Email.Trim();
            if (checkEmail.Split('@').Length < 2) { checkEmail += "@company.example"; }

            IO.Swagger.Model.EmailAvailabilityReturn res;
            try
            {
                _userDialogs.ShowLoading();
                res = await _dataFactory.CheckStatusOfUserEmailAsync(checkEmail, CredType.NONE);
            }
            catch (IO.Swagger.Client.ApiException ex)
            {
                await CoreMethods.DisplayAlert("Error", "There was a problem finding your email in our system. If you continue to see this error, please contact support.", "OK");

                return;
            }
            finally
            {
                // Runs on both the success path and the ApiException path, so the loading dialog
                // is gone before any alert or navigation.
                _userDialogs.HideLoading();
            }

            // An 'Unavailable' status is the only case that continues. The normalized address, not
            // the raw entry, is passed to IngressPasswordPageModel as its init data.
            if (res.Status.ToString().Equals("Unavailable"))
            {
                await CoreMethods.PushPageModel<IngressPasswordPageModel>(checkEmail);
            }
            else
            {
                await CoreMethods.DisplayAlert("Email Not Found", "Login requires an account which can be activated on our website.", "OK");
            }
        }

        public Command OnEmailSubmitted => new Command(async () =>
        {
            await SubmitEmail();
        });
        #endregion
    }
}
