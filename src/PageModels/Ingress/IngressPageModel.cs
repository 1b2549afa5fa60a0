/*
 * Entry page model for the sign-in flow. It does no work of its own; each time its view appears,
 * it hands navigation to the auth helper's Route along with this page's CoreMethods. It holds a
 * 'BackToIngress' message subscription only while the view is visible.
 */
using System;
using FreshMvvm;
using BrivoNex.Services;
using Xamarin.Forms;
using IO.Swagger.Client;
using FormsToolkit;
using IO.Swagger.Model;
using Acr.UserDialogs;
using BrivoNex.Helpers;
using Xamarin.Essentials;
using Plugin.Fingerprint;

namespace BrivoNex.PageModels.Ingress
{
    public class IngressPageModel : FreshBasePageModel
    {
        #region FIELDS
        private IUserDialogs _userDialogs;
        private IAuthHelper _authHelper;
        #endregion

        #region CONSTRUCTOR
        public IngressPageModel(IAuthHelper authHelper, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _userDialogs = userDialogs;
        }
        #endregion

        #region NAVIGATION
        public override void Init(object initData)
        {
            base.Init(initData);
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            MessagingService.Current.Subscribe<bool>("BackToIngress", (service, args) =>
            {
            });

            // Runs on every appearance, including a return from a page pushed on top, so routing
            // is decided again each time.
            await _authHelper.Route(CoreMethods);
        }
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            MessagingService.Current.Unsubscribe("BackToIngress");
        }
        #endregion
    }
}
