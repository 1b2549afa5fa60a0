/*
 * Lets the user type a device's Wi-Fi (MAC) address by hand and passes it to
 * DeviceSetupHelper.FinishRegistration, together with the session, auth helper, data factory and
 * CoreMethods for navigation. The address comes only from the bound MAC property, since Init adds
 * nothing beyond the base call. Any exception from registration becomes an alert that shows the
 * expected colon-separated format, and the page stays open for another try. The other command
 * swaps this modal for the device selection page.
 */
using System;
using FormsToolkit;
using Xamarin.Essentials;
using FreshMvvm;
using BrivoNex.Models;
using BrivoNex.Services;
using Xamarin.Forms;
using Acr.UserDialogs;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.Pages.Manage;
using BrivoNex.Pages.Manage.Modals;
using BrivoNex.Pages.Ingress;
using IO.Swagger.Model;

namespace BrivoNex.PageModels.Ingress
{
    public class iOSDeviceSetupSettingsPageModel : FreshBasePageModel
    {
        #region private fields
        private string mac;
        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private ISessionService _session;
        private IUserDialogs _userDialogs;
        #endregion

        #region properties
        public string MAC {
            get { return mac; }
            set {
                // Ordinal comparison: only a real change to the text raises PropertyChanged.
                if (string.Equals(mac, value, StringComparison.Ordinal))
                    return;
                mac = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        public iOSDeviceSetupSettingsPageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService sessionService, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _session = sessionService;
            _userDialogs = userDialogs;
        }

        public override void Init(Object initData)
        {
            base.Init(initData);
        }


        #region commands for input processing

        public Command OnEnterMAC
        {
            get
            {
                return new Command(async () =>
                {
                    try {
                        // MAC is passed exactly as typed, with no trimming or format check in this
                        // method. Every exception type thrown here ends up in the catch below.
                        await DeviceSetupHelper.FinishRegistration(MAC, _session, _authHelper, _dataFactory, CoreMethods, true, true);
                    } catch (Exception e) {
                        // Can't find another device, show a message
                        await _userDialogs.AlertAsync("Something went wrong. Are you sure you entered a correct Wi-Fi Address? Make sure it is formated similar to the following: 34:A0:8A:2E:85:6E");
                    }
                });
            }
        }

        /**
         * This method is called when the WiFi address below the 'Change WiFi Address' field
         * or the back arrow with the same functionality is tapped.
         */
        public Command OnGotoDeviceSelection
        {
            get
            {
                return new Command(() =>
                   {
                       // The current modal closes without animation before iOSDeviceSetupPageModel
                       // opens modally with animation. Neither call is awaited, so the push starts
                       // right after the pop starts.
                       CoreMethods.PopPageModel(modal: true, animate: false);
                       CoreMethods.PushPageModel<iOSDeviceSetupPageModel>(false, true, true);
                   });
            }
        }
        #endregion
    }
}
