/*
 * Drives the hardware pairing screen. Init listens for the pairing code lookup messages, which end
 * the loading spinner with either a code or an error, and then loads the signed-in user and their
 * account. OnPCSubmitted checks the 15-character code against the router lookup, writes it into
 * the user's account and hands routing to the auth helper. The user is logged out on cancelling,
 * on a failed account update, or on leaving the page before a code was submitted.
 */
using System;
using Acr.UserDialogs;
using FormsToolkit;
using FreshMvvm;
using IO.Swagger.Model;
using BrivoNex.Helpers;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Ingress
{
    public class PairHardwarePageModel : FreshBasePageModel
    {
        string pairingCode;
        public string PairingCode
        {
            get => pairingCode;
            set
            {
                // Skipping equal values avoids redundant change notifications; the other setters
                // follow the same pattern.
                if (string.Equals(pairingCode, value))
                {
                    return;
                }

                pairingCode = value;
                RaisePropertyChanged(nameof(PairingCode));
            }
        }

        bool hasPairingCode;
        public bool HasPairingCode
        {
            get => hasPairingCode;
            set
            {
                if (hasPairingCode == value)
                {
                    return;
                }

                hasPairingCode = value;
                // PairHardwareInstructions is computed from this flag, so it is notified too.
                RaisePropertyChanged(nameof(PairHardwareInstructions));
                RaisePropertyChanged(nameof(HasPairingCode));
            }
        }

        bool noPairingCode;
        public bool NoPairingCode
        {
            get => noPairingCode;
            set
            {
                if (noPairingCode == value)
                {
                    return;
                }

                noPairingCode = value;
                RaisePropertyChanged(nameof(NoPairingCode));
            }
        }

        bool error;
        public bool Error
        {
            get => error;
            set
            {
                if (error == value)
                {
                    return;
                }

                error = value;
                RaisePropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// True from construction until either pairing code message arrives; the _pcAPIdone setter
        /// announces changes.
        /// </summary>
        public bool ShowLoadingSpinner => !_pcAPIdone;

        bool subPC;
        /// <summary>
        /// Becomes true once a code passes the length check, and goes back to false when the router
        /// lookup rejects it. ViewIsDisappearing logs out only while it is false.
        /// </summary>
        public bool SubmittedPC
        {
            get => subPC;
            set
            {
                if (subPC == value)
                {
                    return;
                }

                subPC = value;
                RaisePropertyChanged(nameof(SubmittedPC));
            }
        }

        public string PairHardwareInstructions
        {
            get
            {
                // Before any message arrives HasPairingCode is false, so the not-detected text
                // shows first.
                if (HasPairingCode)
                {
                    return "We have detected your network hardware and are ready to pair it with your account.";
                }
                else
                {
                    return "We could not auto-detect your pairing code. Most likely you are not connected to an eligible network.";
                }
            }
        }

        bool pcApiDone;
        bool _pcAPIdone
        {
            get => pcApiDone;
            set
            {
                if (pcApiDone == value)
                {
                    return;
                }

                pcApiDone = value;
                RaisePropertyChanged(nameof(ShowLoadingSpinner));
                RaisePropertyChanged(nameof(_pcAPIdone));
            }
        }

        /// <summary>
        /// Injected services, assigned once in the constructor.
        /// </summary>
        IDataFactory dataFactory;
        IDataFactory _dataFactory
        {
            get => dataFactory;
            set
            {
                if (Equals(dataFactory, value))
                {
                    return;
                }

                dataFactory = value;
                RaisePropertyChanged(nameof(_dataFactory));
            }
        }

        IUserDialogs userDialogs;
        IUserDialogs _userDialogs
        {
            get => userDialogs;
            set
            {
                if (Equals(userDialogs, value))
                {
                    return;
                }

                userDialogs = value;
                RaisePropertyChanged(nameof(_userDialogs));
            }
        }

        IAuthHelper authHelper;
        IAuthHelper _authHelper
        {
            get => authHelper;
            set
            {
                if (Equals(authHelper, value))
                {
                    return;
                }

                authHelper = value;
                RaisePropertyChanged(nameof(_authHelper));
            }
        }

        ISessionService session;
        ISessionService _session
        {
            get => session;
            set
            {
                if (Equals(session, value))
                {
                    return;
                }

                session = value;
                RaisePropertyChanged(nameof(_session));
            }
        }
        
        /// <summary>
        /// Set by Init after the user loads; OnPCSubmitted reads its AccountId.
        /// </summary>
        CommonUserReturn user;
        CommonUserReturn User
        {
            get => user;
            set
            {
                if (Equals(user, value))
                {
                    return;
                }

                user = value;
                RaisePropertyChanged(nameof(User));
            }
        }

        CommonUserReturn account;
        CommonUserReturn Account
        {
            get => account;
            set
            {
                if (Equals(account, value))
                {
                    return;
                }

                account = value;
                RaisePropertyChanged(nameof(Account));
            }
        }

        public PairHardwarePageModel(
            IDataFactory dataFactory,
            IUserDialogs userDialogs,
            IAuthHelper authHelper,
            ISessionService session)
        {
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
            _authHelper = authHelper;
            _session = session;

            // The spinner shows until a pairing code message arrives.
            _pcAPIdone = false;
            SubmittedPC = false;
            // Starting with an empty string rather than null gives OnPCSubmitted's Length check a
            // value to read.
            PairingCode = "";
            Error = false;
        }

        public async override void Init(object initData)
        {
            base.Init(initData);

            // The pairing code lookup reports back through these messages; each handler ends the
            // spinner state. The handlers of a pairing page opened before are dropped first.
            MessagingService.Current.Unsubscribe<string>(MessageKeys.PC_Found);
            MessagingService.Current.Unsubscribe(MessageKeys.PC_Error);
            MessagingService.Current.Subscribe<string>(MessageKeys.PC_Found, (service, pc) =>
            {
                PairingCode = pc;
                HasPairingCode = true;
                _pcAPIdone = true;
            });

            MessagingService.Current.Subscribe(MessageKeys.PC_Error, (service) =>
            {
                Error = true;
                NoPairingCode = true;
                _pcAPIdone = true;
            });

            CommonUserReturn userInfo;
            try
            {
                // The user is read through the session cache under StorageKeys.UserInfo, with the
                // data factory's authenticated-user call passed along.
                userInfo = await _session.GetCachedAsync<CommonUserReturn>(
                    StorageKeys.UserInfo,
                    _dataFactory.GetAuthenticatedUser(CredType.USER),
                    null,
                    false);
            }
            catch (Exception e)
            {
                // On failure Init stops here, so User stays null and the account is not requested.
                await CoreMethods.DisplayAlert("User Load Failed", "Error", "OK");
                return;
            }
            User = userInfo;

            try
            {
                // The account result is not kept here; a failure only shows an alert.
                await _session.GetAccountAsync(userInfo.AccountId);
            }
            catch (Exception e)
            {
                await CoreMethods.DisplayAlert("Failed to get information about your network.", "Error", "OK");
                return;
            }
        }

        /// <summary>
        /// A new Command is built on every read of this property.
        /// </summary>
        public Command OnPCSubmitted => new Command(async () =>
        {
            // Exactly 15 characters are required. The empty default or a 14-character code is
            // rejected before any request, and SubmittedPC stays false.
            if (PairingCode.Length != 15)
            {
                await _userDialogs.AlertAsync("Invalid pairing code.");
                return;
            }
            // Set before the requests, so the page disappearing while they run does not log the
            // user out.
            SubmittedPC = true;

            try
            {
                var hardware = await _dataFactory.GetRouterInfoAsync(PairingCode, CredType.USER);
                // Status _2 is treated as hardware that already belongs to another account.
                if (hardware.Status == IO.Swagger.Model.InlineResponse2005.StatusEnum._2)
                {
                    _userDialogs.Alert("This hardware is already paired to another account.");
                    SubmittedPC = false;
                    return;
                }
            }
            catch (IO.Swagger.Client.ApiException e)
            {
                // A 404 from the lookup means the code is unknown; other API errors get a general
                // message. Either way SubmittedPC is reset, so leaving the page afterwards logs
                // out.
                if (e.ErrorCode == 404)
                {
                    await _userDialogs.AlertAsync("Invalid pairing code.");
                }
                else
                {
                    await _userDialogs.AlertAsync("Could not pair hardware.");
                }
                SubmittedPC = false;
                return;
            }

            try
            {
                // Links the pairing code to the loaded user's account.
                await _dataFactory.UpdateAccountAsync(
                    User.AccountId,
                    new AccountUpdateRequest(PairingCode),
                    CredType.USER);
            }
            catch (Exception e)
            {
                // If the account update fails, or the user was never loaded, the session is ended
                // and the page closed.
                _userDialogs.Alert("We could not pair hardware with your account at this time.");
                // SubmittedPC is still true here, so ViewIsDisappearing does not log out a second
                // time when the page closes.
                _authHelper.Logout(true);
                await CoreMethods.PopPageModel(false, animate: true);
                return;
            }

            // On success the auth helper chooses the next page.
            await _authHelper.Route(CoreMethods);
        });

        public Command OnCancelPairing => new Command(async () =>
        {
            // Ends the session before leaving the page.
            _authHelper.Logout(true);
            await CoreMethods.PopPageModel(false, animate: true);
        });

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Leaving without a submitted code, by back navigation or any other way the view
            // disappears, ends the session.
            if (!SubmittedPC)
            {
                _authHelper.Logout(true);
            }
            base.ViewIsDisappearing(sender, e);
        }
    }
}
