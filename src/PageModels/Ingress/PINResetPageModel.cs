/*
 * Re-checks the user's credentials before letting them set a new PIN. Init fills Email and
 * Password from LocalSettings. The submit command authenticates them through IDataFactory with
 * CredType.NONE while a loading indicator shows. On success it clears the session's
 * "UserManagementPIN" entry and replaces this modal with PINSetupPageModel. An ApiException shows
 * an alert and leaves the page open, and cancel simply closes the modal.
 */
using FreshMvvm;
using BrivoNex.Helpers;
using BrivoNex.Models;
using BrivoNex.Pages.Ingress;
using BrivoNex.PageModels.Ingress;
using BrivoNex.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using IO.Swagger.Api;
using Acr.UserDialogs;

namespace BrivoNex.PageModels.Ingress
{
    public class PINResetPageModel : FreshBasePageModel
    {
        #region private fields
        private string _AppName;
        private string _Email;
        private string _Password;
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;
        private IAuthHelper _authHelper;
        private ISessionService _session;

        #endregion

        #region properties
        public string AppName
        {
            get { return _AppName; }
            private set
            {
                // Ordinal, case-sensitive check: assigning the same string raises no
                // PropertyChanged, so the view is not refreshed needlessly.
                if (string.Equals(_AppName, value, StringComparison.Ordinal))
                    return;
                _AppName = value;
                RaisePropertyChanged();
            }
        }

        public string Email
        {
            get { return _Email; }
            set
            {
                if (string.Equals(_Email, value, StringComparison.Ordinal))
                    return;
                _Email = value;
                RaisePropertyChanged();
            }
        }
        public string Password
        {
            get { return _Password; }
            set
            {
                if (string.Equals(_Password, value, StringComparison.Ordinal))
                    return;
                _Password = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        public PINResetPageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService sessionService, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _session = sessionService;
            _userDialogs = userDialogs;

            AppName = "BrivoNex";
        }

        public override void Init(Object initData)
        {
            base.Init(initData);
            
            // Values saved by an earlier login are loaded into the bound entries, so the user can
            // submit without retyping them.
            Email = LocalSettings.LoginEmail;
            Password = LocalSettings.LoginPassword;
        }

        #region commands for input processing
        public Command OnSubmitButtonPressed
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        _userDialogs.ShowLoading();
                        // If this throws an ApiException, none of the steps below run and the
                        // catch shows the alert instead.
                        await _dataFactory.AuthenticateUserAsync(Email, Password, CredType.NONE);
                        // The PIN entry is dropped only after authentication succeeds, so a failed
                        // login leaves it in the session.
                        _session.Remove("UserManagementPIN");
                        // This modal closes without animation, then PINSetupPageModel opens
                        // modally with animation, so only one transition is seen. FreshMvvm
                        // receives false as the new page's init data.
                        await CoreMethods.PopPageModel(true, false);
                        await CoreMethods.PushPageModel<PINSetupPageModel>(false, true, true);
                        
                    } catch (IO.Swagger.Client.ApiException e)
                    {
                        await CoreMethods.DisplayAlert("Login Failed", "Most likely, the password entered was incorrect.", "OK");
                        return;
                    } finally
                    {
                        // Runs after success and after the catch's early return alike, so the
                        // loading indicator shown above is cleared in both cases.
                        _userDialogs.HideLoading();
                    }
                });
            }
        }

        public Command OnCancelButtonPressed
        {
            get
            {
                return new Command(() =>
                {
                    // Closes this modal with animation without authenticating or touching the
                    // session.
                    CoreMethods.PopPageModel(true, true);
                });
            }
        }
        #endregion
    }
}
