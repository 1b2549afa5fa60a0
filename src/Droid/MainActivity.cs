/*
 * Android entry activity that starts the shared app, keeps a static pointer to itself while it is
 * in the foreground, and routes activity results to callbacks. OnCreate first sets the theme and
 * toolbar resources, then initializes Forms and the plugins, and only then loads the shared App,
 * which needs them ready. OnResume and OnPause set and clear the static instance, so code that
 * reads it gets null while the activity is paused. Callers register a callback under a request
 * code before starting another activity, and OnActivityResult invokes and removes it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using System.Collections.Generic;
using Android.Content;
using Lottie.Forms.Droid;
using Syncfusion.SfChart.XForms.Droid;
using Syncfusion.SfGauge.XForms.Droid;
using Syncfusion.SfListView.XForms.Droid;
using Syncfusion.SfPicker.XForms.Droid;
using Syncfusion.SfProgressBar.XForms.Droid;
using Syncfusion.Buttons.XForms.Droid;
using Xamarin.Essentials;
using DLToolkit.Forms.Controls;
using BrivoNex.Services;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Droid;
using ButtonCircle.FormsPlugin.Droid;
using Plugin.CurrentActivity;
using BrivoNex.Droid.Renderers;
using Plugin.Fingerprint;
using FFImageLoading.Forms.Platform;
using Plugin.Iconize;
using Plugin.Iconize.Fonts;
using XFGloss.Droid;

namespace BrivoNex.Droid
{
    [Activity(Label = "BrivoNex", Icon = "@drawable/ic_launcher_square", RoundIcon = "@drawable/ic_launcher", Theme = "@style/splashscreen", MainLauncher = true,  ScreenOrientation=Android.Content.PM.ScreenOrientation.FullSensor, ConfigurationChanges=Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Null between OnPause and the next OnResume, so callers must check it before use.
        /// </summary>
        public static MainActivity instance;

        protected override void OnCreate(Bundle bundle)
        {
            instance = this;

            TabLayoutResource = 2131427421;
            ToolbarResource = 2131427422;

            // Replaces the splash theme from the Activity attribute; it has to run before
            // base.OnCreate builds the views.
            SetTheme(2131558598);
            base.OnCreate(bundle);

            Xam.Plugin.WebView.Droid.FormsWebViewRenderer.Initialize();

            // Must precede LoadApplication and the Forms-based renderer and plugin setup that
            // follows.
            Xamarin.Forms.Forms.Init(this, bundle);
            Acr.UserDialogs.UserDialogs.Init(this);
            ImageCircleRenderer.Init();
            ButtonCircleRenderer.Init();

            CrossCurrentActivity.Current.Init(this, bundle);
            CrossCurrentActivity.Current.Activity = this;

            // The lambda reads the current activity each time it is called, not once at startup.
            CrossFingerprint.SetCurrentActivityResolver(() => CrossCurrentActivity.Current.Activity);
            // The fingerprint plugin builds its prompt from this subclass, which sets a gray
            // default color.
            CrossFingerprint.SetDialogFragmentType<CustomFingerprintDialogFragment>();

            CachedImageRenderer.Init(true);
            // The icon font modules are registered first; Iconize.Init runs after them.
            Iconize
                .With(new FontAwesomeRegularModule())
                .With(new FontAwesomeSolidModule())
                .With(new MaterialModule());

            Iconize.Init(2131231037, 0);

            LoadApplication(new App());

            Library.Init(this, bundle);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Results with no registered callback only reach the base handler.
            if (activityResultReceivers.ContainsKey(requestCode))
            {
                ActivityResultReceiver activityCallback = activityResultReceivers[requestCode];
                // Removed before the call, so each registration fires at most once; a callback may
                // register the same code again for a new request.
                activityResultReceivers.Remove(requestCode);
                activityCallback(requestCode, resultCode, data);
            }
        }

        protected override void OnResume()
        {
            instance = this;
            base.OnResume();
        }


        protected override void OnPause()
        {
            base.OnPause();
            // Cleared after the base call; anything holding the static reference must treat null
            // as "not in the foreground".
            instance = null;
        }

        public delegate void ActivityResultReceiver(int requestCode, Result resultCode, Intent data);
        /// <summary>
        /// Keyed by request code; each code can have only one pending callback.
        /// </summary>
        private Dictionary<int, ActivityResultReceiver> activityResultReceivers = new Dictionary<int, ActivityResultReceiver>();

        public void registerActivityResultReceiver(int requestCode, ActivityResultReceiver callback)
        {
            // Dictionary.Add throws ArgumentException if this code already has a callback that has
            // not fired yet.
            activityResultReceivers.Add(requestCode, callback);
        }
    }
}
