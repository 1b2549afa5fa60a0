/*
 * Backs the device setup page. Init records from the navigation data whether routing is needed,
 * sets the description colour to a dark grey and exposes the stored login MAC for display.
 */
using System;
using Acr.UserDialogs;
using FreshMvvm;
using BrivoNex.Helpers;
using BrivoNex.Models.Ingress;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Ingress
{
	public class DeviceSetupPageModel : FreshBasePageModel
	{
		IAuthHelper _authHelper;
		IDataFactory _dataFactory;
		ISessionService _session;
		IUserDialogs _userDialogs;

		bool _needsToRoute = false;

		string _mac;
		public string MAC { get => _mac; set { if (!string.Equals(_mac, value, StringComparison.Ordinal)) { _mac = value; RaisePropertyChanged(); } } }


		Color _descriptionColor;
		public Color DescriptionColor { get => _descriptionColor; set { if (_descriptionColor != value) { _descriptionColor = value; RaisePropertyChanged(); } } }

		public DeviceSetupPageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService sessionService, IUserDialogs userDialogs)
		{
			_authHelper = authHelper;
			_dataFactory = dataFactory;
			_session = sessionService;
			_userDialogs = userDialogs;

		}

		public override void Init(object initData)
		{
			base.Init(initData);

			try
			{
				// The unboxing cast throws for null or any non-bool argument, and the catch turns
				// every such case into false.
				_needsToRoute = (bool)initData;
			}
			catch (Exception e)
			{
				_needsToRoute = false;
			}


			DescriptionColor = Color.FromHex("#484848");

			MAC = LocalSettings.LoginMAC;
		}

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);
		}



	}
}
