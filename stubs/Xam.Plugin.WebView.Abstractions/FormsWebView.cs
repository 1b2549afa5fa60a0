// Stands in for the FormsWebView plug-in's web view, with no browser behind it: each new Source is
// a page load, recorded in LoadedSources, after which OnContentLoaded is raised. A load asked for
// while the handlers of the previous one still run is finished once they return, as a browser
// finishes a navigation after the current UI work. Scripts handed to InjectJavascriptAsync are
// recorded in InjectedScripts; no script runs here, so none yields a result.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xam.Plugin.WebView.Abstractions
{
    public class FormsWebView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(FormsWebView), null, propertyChanged: OnSourceChanged);

        public static readonly BindableProperty ContentTypeProperty =
            BindableProperty.Create(nameof(ContentType), typeof(WebViewContentType), typeof(FormsWebView), WebViewContentType.Internet);

        private readonly List<string> _loadedSources = new List<string>();
        private readonly List<string> _injectedScripts = new List<string>();
        private readonly Queue<string> _pendingLoads = new Queue<string>();
        private bool _loading;

        /// <summary>
        /// Raised after each page load.
        /// </summary>
        public event EventHandler OnContentLoaded;

        /// <summary>
        /// Address of the page to show.
        /// </summary>
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public WebViewContentType ContentType
        {
            get { return (WebViewContentType)GetValue(ContentTypeProperty); }
            set { SetValue(ContentTypeProperty, value); }
        }

        /// <summary>
        /// The addresses loaded, in order.
        /// </summary>
        public IReadOnlyList<string> LoadedSources
        {
            get
            {
                lock (_loadedSources)
                {
                    return _loadedSources.ToArray();
                }
            }
        }

        /// <summary>
        /// The scripts handed to InjectJavascriptAsync, in order.
        /// </summary>
        public IReadOnlyList<string> InjectedScripts
        {
            get
            {
                lock (_injectedScripts)
                {
                    return _injectedScripts.ToArray();
                }
            }
        }

        /// <summary>
        /// Hands a script to the loaded page. No script engine runs here, so the result is null.
        /// </summary>
        public Task<string> InjectJavascriptAsync(string js)
        {
            lock (_injectedScripts)
            {
                _injectedScripts.Add(js);
            }
            return Task.FromResult<string>(null);
        }

        private void Load(string source)
        {
            _pendingLoads.Enqueue(source);
            if (_loading)
            {
                return;
            }
            _loading = true;
            try
            {
                while (_pendingLoads.Count > 0)
                {
                    var next = _pendingLoads.Dequeue();
                    lock (_loadedSources)
                    {
                        _loadedSources.Add(next);
                    }
                    OnContentLoaded?.Invoke(this, EventArgs.Empty);
                }
            }
            finally
            {
                _loading = false;
            }
        }

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var source = newValue as string;
            if (!string.IsNullOrEmpty(source))
            {
                ((FormsWebView)bindable).Load(source);
            }
        }
    }

    public enum WebViewContentType
    {
        Internet
    }
}
