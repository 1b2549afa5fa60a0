/*
 * Holds the state of a page that shows web content, along with its loading indicator. Init unpacks
 * the WebSettings it receives into bindable source and script properties. It then broadcasts those
 * settings on "OpenBrowserAndAuthenticate" and listens on "ChangeWebViewLoadingStatus". When that
 * message arrives, it switches between showing the page and showing the loading animation.
 */
using System;
using FreshMvvm;
using FormsToolkit;
using BrivoNex.Models.Manage;

namespace BrivoNex.PageModels.Manage
{
    public class BrowserPageModel : FreshBasePageModel
    {
        private string _webSource;
        public string WebSource
        {
            get
            {
                return _webSource;
            }
            set
            {
                // string.Equals treats two nulls as equal, so assigning the same text or null
                // again raises no change notification and bound views are not refreshed.
                if (string.Equals(_webSource, value))
                    return;
                _webSource = value;
                RaisePropertyChanged();
            }
        }
        private string _injectionJS;
        public string InjectionJS
        {
            get
            {
                return _injectionJS;
            }
            set
            {
                if (string.Equals(_injectionJS, value))
                    return;
                _injectionJS = value;
                RaisePropertyChanged();
            }
        }
        private bool _showPage;
        public bool ShowPage
        {
            get
            {
                return _showPage;
            }
            set
            {
                if (_showPage == value)
                    return;
                _showPage = value;
                RaisePropertyChanged();
            }
        }
        private bool _showAnimation;
        public bool ShowAnimation
        {
            get
            {
                return _showAnimation;
            }
            set
            {
                if (_showAnimation == value)
                    return;
                _showAnimation = value;
                RaisePropertyChanged();
            }
        }

        private WebSettings _settings;

        public BrowserPageModel()
        {
            // The page starts hidden with the animation on, and stays that way until a loading
            // status message arrives.
            ShowPage = false;
            ShowAnimation = true;
        }


        public override void Init(object initData)
        {
            base.Init(initData);
            // This is a direct cast, so initData must be a WebSettings: any other type throws
            // InvalidCastException, and null makes the next line throw NullReferenceException.
            _settings = (WebSettings)initData;
            WebSource = _settings.Source;
            InjectionJS = _settings.InjectionJS;
            // The settings are broadcast before the subscription below is made.
            MessagingService.Current.SendMessage("OpenBrowserAndAuthenticate", _settings);
            MessagingService.Current.Subscribe<bool>("ChangeWebViewLoadingStatus", (x, isLoaded) => {
                // The two flags are always set opposite: a message of true gives ShowPage true and
                // ShowAnimation false.
                ShowPage = isLoaded;
                ShowAnimation = !isLoaded;
            });
        }
    }
}
