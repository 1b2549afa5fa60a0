/*
 * First step of device setup, offering two routes, each of which replaces this modal page. Yes
 * opens iOSDeviceSetupPageModel, where a device can be picked from its groups. No opens
 * iOSDeviceSetupSettingsPageModel, where the address is typed in.
 */
using System;
using FormsToolkit;
using Xamarin.Essentials;
using FreshMvvm;
using BrivoNex.Helpers;
using BrivoNex.Models;
using BrivoNex.Services;
using Xamarin.Forms;
using Acr.UserDialogs;
using BrivoNex.Pages.Ingress;

namespace BrivoNex.PageModels.Ingress
{
    public class iOSDeviceSetupWizardPageModel : FreshBasePageModel
    {
        #region private fields
        private string _AppName;
        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private ISessionService _session;
        private IUserDialogs _userDialogs;
        #endregion

        #region properties
        public string AppName
        {
            get { return _AppName; }
            private set
            {
                if (string.Equals(_AppName, value, StringComparison.Ordinal))
                    return;
                _AppName = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        public iOSDeviceSetupWizardPageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService sessionService, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _session = sessionService;
            _userDialogs = userDialogs;

            // Set once here; the private setter means bindings can only read it.
            AppName = "BrivoNex";
        }

        public override void Init(Object initData)
        {
            base.Init(initData);
        }

        #region commands for input processing
        public Command OnYes
        {
            get
            {
                return new Command(() =>
                {
                    // Unanimated pop followed by an animated modal push, so the swap shows as one
                    // transition; neither call is awaited.
                    CoreMethods.PopPageModel(modal: true, animate: false);
                    CoreMethods.PushPageModel<iOSDeviceSetupPageModel>(false, true, true);
                });
            }
        }
        public Command OnNo
        {
            get
            {
                return new Command(() =>
                {
                    // Same swap as OnYes, but it leads to manual address entry instead of device
                    // selection.
                    CoreMethods.PopPageModel(modal: true, animate: false);
                    CoreMethods.PushPageModel<iOSDeviceSetupSettingsPageModel>(false, true, true);
                });
            }
        }
        #endregion
    }
}
