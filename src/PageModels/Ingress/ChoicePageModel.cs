/*
 * Lets the signed-in user pick between Manage and Protect modes. Init loads the user and then that
 * user's account through the session cache, and sets AllowProtect from the entitlement check only
 * when both loads succeed. OnChoiceSubmitted saves the chosen mode under "UserChosenAppMode". It
 * then either asks for VPN consent and registers the device, or closes the page and hands routing
 * to the auth helper.
 */
using System;
using Acr.UserDialogs;
using FreshMvvm;
using IO.Swagger.Model;
using BrivoNex.Helpers;
using BrivoNex.Models.Ingress;
using BrivoNex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Ingress
{
	public class ChoicePageModel : FreshBasePageModel
	{
		IAuthHelper _authHelper;
		IDataFactory _dataFactory;
		ISessionService _session;
		IUserDialogs _userDialogs;

		/// <summary>
		/// Stays false until Init finishes both loads. Its setter also raises DontAllowProtect, so
		/// views bound to either flag update together.
		/// </summary>
		bool _allowProtect;

		/// <summary>
		/// if true, show label. If false hide label. Controlled
		/// by viewmodel after checking device limits
		/// </summary>
		public bool AllowProtect { get => _allowProtect; private set { if (_allowProtect != value) { _allowProtect = value; RaisePropertyChanged(nameof(DontAllowProtect)); RaisePropertyChanged(); } } }

		public bool DontAllowProtect => !AllowProtect;


		bool _manageIsEnabled;
		public bool ManageIsEnabled { get => _manageIsEnabled; set { if (_manageIsEnabled != value) { _manageIsEnabled = value; RaisePropertyChanged(); } } }
		bool _protectIsEnabled;
		public bool ProtectIsEnabled { get => _protectIsEnabled; set { if (_protectIsEnabled != value) { _protectIsEnabled = value; RaisePropertyChanged(); } } }
		string _appName;
		public string AppName { get => _appName; private set { if (!string.Equals(_appName, value, StringComparison.Ordinal)) { _appName = value; RaisePropertyChanged(); } } }

		public ChoicePageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService sessionService, IUserDialogs userDialogs)
		{
			_authHelper = authHelper;
			_dataFactory = dataFactory;
			_session = sessionService;
			_userDialogs = userDialogs;
			AppName = "BrivoNex";
		}

		/// <summary>
		/// Runs as async void, so callers cannot await it. The account load needs user.AccountId,
		/// which is why the user is fetched first. A failure in either step shows an alert and
		/// returns early, leaving AllowProtect false.
		/// </summary>
		public override async void Init(object initData)
		{
			base.Init(initData);
			ManageIsEnabled = false;
			ProtectIsEnabled = false;

			CommonUserReturn user;

			try
			{
				user = await _session.GetCachedAsync<CommonUserReturn>("User",
									 _dataFactory.GetAuthenticatedUser(CredType.USER), null, false);
			}
			catch (Exception e)
			{
				_userDialogs.Alert("Check your internet connection and try again.", "Error loading User information");
				return;
			}


			try
			{
				var account = await _session.GetCachedAsync<AccountsListResponse>("Account",
				_dataFactory.GetAccountAsync(user.AccountId, CredType.USER), null, false);
			}
			catch (Exception e)
			{
				_userDialogs.Alert("Check your internet connection and try again.", "Error loading Account information");
				return;
			}

			AllowProtect = await Entitlements.AllowProtectAsync();
		}

		/// <summary>
		/// A new Command is built on each read of the property. When both toggles are on, Manage
		/// wins: the saved mode is "Manage", yet the consent flow below still runs because it only
		/// checks ProtectIsEnabled.
		/// </summary>
		public Command OnChoiceSubmitted => new Command(async () =>
		{
			if (!ManageIsEnabled && !ProtectIsEnabled)
			{
				AlertConfig config = new AlertConfig();
				config.SetMessage("You must choose at least one.");
				_userDialogs.Alert(config);
				return;
			}

			if (ManageIsEnabled)
			{
				_session.SetStringValueByKey("UserChosenAppMode", "Manage");
			}
			else if (ProtectIsEnabled && !ManageIsEnabled)
			{
				_session.SetStringValueByKey("UserChosenAppMode", "Protect");
			}


			if (ProtectIsEnabled)
			{
				ConfirmConfig config = new ConfirmConfig()
				{
					Message = "Enabling mobile filtering will set up a VPN profile on this device. This will allow us to monitor internet traffic on this device. " +
				"Metadata about its traffic will be transmitted to a cloud service and logged. This data is made available to you through the Browsing History feature. " +
				"You may turn off data collection from this app at any time by disabling \"Mobile Filtering\" from the menu. " +
				"We do not sell, rent, or disclose your Personal or Other Information to marketers or other non-authorized third-parties. Please refer to our privacy policy by selecting \"Learn More\" for more information about the data we collect and" +
				" what we do with it. Do you consent to giving access to this data?",
					OkText = "Allow",
					CancelText = "Learn More",
					Title = "Enabling VPN"
				};

				// OK means consent: the page closes first, then device registration runs. Cancel
				// is labelled Learn More, so a false result opens the privacy page and leaves this
				// page open with the mode already saved.
				if (await _userDialogs.ConfirmAsync(config))
				{
					await CoreMethods.PopPageModel(true, false);
					await DeviceSetupHelper.RegisterMAC(CoreMethods, _session, _authHelper, _dataFactory, true);
				}
				else
				{
					//user tapped cancel button to learn more
					Device.OpenUri(new Uri("https://brivonex.com/privacy"));
				}

			}
			else
			{
				// Protect is off, so no consent is needed and the auth helper picks the next page.
				await CoreMethods.PopPageModel(true, false);
				await _authHelper.Route(CoreMethods);
			}
		});
	}
}
