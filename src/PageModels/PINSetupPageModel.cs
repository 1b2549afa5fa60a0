/*
 * Drives the two-step PIN creation page: the user enters four digits, then repeats them. Filling
 * either field to four characters submits automatically through OnPINSubmitted. In enter mode it
 * checks the length and switches to confirm mode. In confirm mode it either saves the PIN under
 * "UserManagementPIN" with app locking re-enabled or resets both fields. Init's argument decides
 * whether a saved PIN leads to the auth helper's routing or just closes this page.
 */
using System;
using Acr.UserDialogs;
using FreshMvvm;
using FormsToolkit;
using BrivoNex.Helpers;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Ingress
{
	public class PINSetupPageModel : FreshBasePageModel
	{
		IAuthHelper _authHelper;
		ISessionService _session;
		IUserDialogs _userDialogs;

		string _message;
		public string Message { get => _message; set { if (!string.Equals(_message, value, StringComparison.Ordinal)) { _message = value; RaisePropertyChanged(); } } }


		string _buttonText;
		public string ButtonText { get => _buttonText; set { if (!string.Equals(_buttonText, value, StringComparison.Ordinal)) { _buttonText = value; RaisePropertyChanged(); } } }

		bool _isConfirmingPIN;
		public bool isConfirmingPIN { get => _isConfirmingPIN; private set { if (_isConfirmingPIN != value) { _isConfirmingPIN = value; RaisePropertyChanged(nameof(isEnteringPIN)); RaisePropertyChanged();} } }
		public bool isEnteringPIN => !isConfirmingPIN;

		string _PIN = "";
		/// <summary>
		/// Input longer than four characters is cut to its first four, and that path does not
		/// auto-submit; for example, pasting 12345 stores 1234 and waits for the button.
		/// </summary>
		public string PIN
		{
			get => _PIN;
			set
			{
				// can't change an equivalent value.
				if (_PIN != value && !value.Equals(_PIN, StringComparison.CurrentCulture))
				{
					if (value.Length <= Max_Length)
					{
						_PIN = value;
						RaisePropertyChanged();
						if (value.Length == Max_Length)
						{
							OnPINSubmitted.Execute(value);
						}
					}
					else
					{
						_PIN = value.Substring(0, Max_Length);
						RaisePropertyChanged();
					}
				}



			}
		}

		string _ConfirmPIN = "";
		/// <summary>
		/// Same length rules as PIN; reaching four characters here submits the comparison.
		/// </summary>
		public string ConfirmPIN
		{
			get => _ConfirmPIN;
			set
			{
				// can't change an equivalent value.
				if (_ConfirmPIN != value && !value.Equals(_ConfirmPIN, StringComparison.CurrentCulture))
				{
					if (value.Length <= Max_Length)
					{
						_ConfirmPIN = value;
						RaisePropertyChanged();
						if (value.Length == Max_Length)
						{
							OnPINSubmitted.Execute(value);
						}
					}
					else
					{
						_ConfirmPIN = value.Substring(0, Max_Length);
						RaisePropertyChanged();
					}
				}



			}
		}

		const int Max_Length = 4;


		bool _routeToAuth;
		bool _routeToAuthHelper { get => _routeToAuth; set { if (_routeToAuth != value) { _routeToAuth = value; RaisePropertyChanged(); } } }


		public PINSetupPageModel(IAuthHelper authHelper, ISessionService sessionService, IUserDialogs userDialogs)
		{
			_authHelper = authHelper;
			_session = sessionService;
			_userDialogs = userDialogs;
			_SetMode("ENTER");
		}

		public override void Init(object initData)
		{
			base.Init(initData);

			// Null and false both leave routing off; only true sends a saved PIN on to the auth
			// helper.
			bool? route = (bool?)initData;
			if (route != null && route.Value)
			{
				_routeToAuthHelper = true;
			}
			else
			{
				_routeToAuthHelper = false;
			}

		}

		public Command OnPINSubmitted => new Command(async () =>
		{
			

			// A mismatch shows a toast and goes back to ENTER, which clears both fields so the
			// user starts over.
			if (isConfirmingPIN)
			{
				if (_PIN.Equals(_ConfirmPIN))
				{
					_session.SetStringValueByKey("UserManagementPIN", _PIN);
					_session.SetStringValueByKey("AppLockingDisabled", bool.FalseString);

					if (_routeToAuthHelper)
					{
						await _authHelper.Route(CoreMethods);
					}
					else
					{
						await CoreMethods.PopPageModel(true);
					}

				}
				else
				{
					_userDialogs.Toast("The PINs did not match.", TimeSpan.FromSeconds(3));

					_SetMode("ENTER");
				}
			}
			else
			{
				if (string.IsNullOrWhiteSpace(_PIN) || _PIN.Length != Max_Length)
				{
					_userDialogs.Toast("Please Enter a four digit numerical PIN.", TimeSpan.FromSeconds(3));
					return;
				}

				_SetMode("CONFIRM");
			}


		});


		/// <summary>
		/// Mode strings other than CONFIRM and ENTER do nothing. Each mode sends a message naming
		/// the entry to focus. Clearing PIN and ConfirmPIN goes through their setters, and empty
		/// text never triggers submission.
		/// </summary>
		void _SetMode(string mode)
		{
			switch (mode)
			{
				case "CONFIRM":
					isConfirmingPIN = true;
					ConfirmPIN = string.Empty;
					Message = "Please confirm the PIN you entered.";
					ButtonText = "Confirm";
					MessagingService.Current.SendMessage("FocusSecondPINEntry");
					break;
				case "ENTER":
					isConfirmingPIN = false;
					PIN = string.Empty;
					ConfirmPIN = string.Empty;
					Message = "Set a four digit PIN to secure the app.";
					ButtonText = "Submit";
					MessagingService.Current.SendMessage("FocusFirstPINEntry");
					break;
			}
		}
	}
}
