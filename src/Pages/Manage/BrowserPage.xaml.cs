/*
 * Hosts a web view configured by settings that arrive through the "OpenBrowserAndAuthenticate"
 * message. When content first loads, it injects the given script, then either navigates to a
 * redirect URL or reports loading status true. After a redirect, the load handler is replaced so
 * later loads only report status.
 */
using System;
using FormsToolkit;
using BrivoNex.Models.Manage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BrivoNex.Pages.Manage {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserPage : ContentPage {

        /// <summary>
        /// Set only by the message subscription, so it stays null until a message arrives.
        /// </summary>
        WebSettings _settings;

        public BrowserPage() {
            InitializeComponent();
            MessagingService.Current.Subscribe<WebSettings>("OpenBrowserAndAuthenticate", (x, args) => {
                _settings = args;
            });
        }
         /// <summary>
         /// Reads _settings, so a settings message must arrive before the first content load.
         /// </summary>
         async void Handle_OnContentLoaded(object sender, EventArgs e) {
            if(_settings.InjectionJS != null) {
                await WebContent.InjectJavascriptAsync(_settings.InjectionJS);
            }
            if(_settings.RedirectUrl != null) {
                OnJSUpdated(_settings.RedirectUrl);
            } else {
                MessagingService.Current.SendMessage<bool>("ChangeWebViewLoadingStatus", true);
            }            
        }

        void OnJSUpdated(string url) {
            Device.BeginInvokeOnMainThread(() => {
                WebContent.Source = url;
                // Unhooking this handler stops the injection and redirect from repeating when the
                // redirected page loads.
                WebContent.OnContentLoaded -= Handle_OnContentLoaded;
                WebContent.OnContentLoaded += (object s, EventArgs ev) => {
                    MessagingService.Current.SendMessage<bool>("ChangeWebViewLoadingStatus", true);
                };
            });                 
        }
    }
}
