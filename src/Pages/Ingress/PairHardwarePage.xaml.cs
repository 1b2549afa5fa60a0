/*
 * Loads a device status page in a web view and turns its navigation into one outcome message: an
 * error, a found pairing code, or a timeout error after six seconds. Navigation handlers look for
 * an "err=" marker or a "pc=" value followed by 15 digits in the URL. Every path checks the shared
 * _done flag before sending and sets it, so once one outcome is sent, later checks stay silent.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using FormsToolkit;
using System.Text.RegularExpressions;

namespace BrivoNex.Pages.Ingress {
    public partial class PairHardwarePage : ContentPage
    {
        bool _isDone;
        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        bool _done {
            get { return _isDone; }
            set
            {
                if (_isDone == value)
                    return;

                _isDone = value;
                OnPropertyChanged("_done");
            }
        }

        public PairHardwarePage()
        {
            InitializeComponent();

			_done = false;
			webViewer.Source = "http://localapi.device.example/status?timeout=10&rt=https://portal.service.example/whoami";

            // The continuation runs on a thread-pool thread, and reports a timeout error only if
            // no outcome was sent first.
            _ = System.Threading.Tasks.Task.Delay(6000).ContinueWith(task =>
            {
                if (_done)
                    return;

                _done = true;

                MessagingService.Current.SendMessage("ErrorRetrievingPairingCode");
            });

        }
		void WebView_Navigating(object sender, WebNavigatingEventArgs e) {
			UrlWebViewSource urlWebViewSource = (UrlWebViewSource)((WebView)sender).Source;
			string source;

    		Regex regExErr = new Regex("err=");

            // The view's source is still the page it leaves; the navigation's own URL is checked.
            source = e.Url;

			// Any URL containing "err=" anywhere, even inside another value, counts as an error.
			if (regExErr.Match(source).Success && !_done) {
                _done = true;
				MessagingService.Current.SendMessage("ErrorRetrievingPairingCode");
			}
		}
		void WebView_Navigated(object sender, WebNavigatedEventArgs e) {
			
			UrlWebViewSource urlWebViewSource = (UrlWebViewSource)((WebView)sender).Source;
			string source;

            Regex regExErr = new Regex("err=");

            source = urlWebViewSource.Url.ToString();

			// As in Navigating, the error is reported once, and not after a code or the timeout.
			if (regExErr.Match(source).Success)
			{
				if (!_done)
				{
					_done = true;
					MessagingService.Current.SendMessage("ErrorRetrievingPairingCode");
				}
                return;
			}

			// try to capture the pairing code from the hardware
			Regex regExPC = new Regex("pc=[0-9]{15}");

			source = urlWebViewSource.Url.ToString();

			Match matchPC = regExPC.Match(source);
            if (!matchPC.Success || _done)
                return;

            // For "pc=123456789012345", the first regex matches that text and this one keeps
            // "123456789012345"; with more digits, only the first 15 are kept.
            MatchCollection matchCol = new Regex("[0-9]{15}").Matches(matchPC.Value);
			string foundPC = matchCol[0].Value; 
            _done = true;
            MessagingService.Current.SendMessage<String>("PairingCodeFound", foundPC);
            
		}

        void Entry_Completed(object sender, EventArgs e)
        {
            // Pressing Return in the entry runs the pair button's command with a null parameter.
            pairWithPCButton.Command.Execute(null);
        }

    }
}
