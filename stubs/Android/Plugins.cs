// Stands in for the Android halves of the app's plug-ins that MainActivity initialises
// (FormsWebView, ImageCircle, ButtonCircle, CurrentActivity, Fingerprint's dialog, FFImageLoading,
// XFGloss) and of Syncfusion's segmented control, and holds the Android-only namespaces of
// plug-ins that the app names in using lines.
using System;
using Android.App;
using Android.Content;
using Android.OS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Syncfusion.XForms.Buttons.SfSegmentedControl), typeof(Syncfusion.Buttons.XForms.Droid.SfSegmentedControlRenderer))]

namespace Xam.Plugin.WebView.Droid
{
    public class FormsWebViewRenderer
    {
        public static bool Initialized { get; private set; }

        public static void Initialize()
        {
            Initialized = true;
        }
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public class ImageCircleRenderer
    {
        public static bool Initialized { get; private set; }

        public static void Init()
        {
            Initialized = true;
        }
    }
}

namespace ButtonCircle.FormsPlugin.Droid
{
    public class ButtonCircleRenderer
    {
        public static bool Initialized { get; private set; }

        public static void Init()
        {
            Initialized = true;
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static bool Initialized { get; private set; }

        public static bool? FastRenderers { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            Initialized = true;
            FastRenderers = enableFastRenderer;
        }
    }
}

namespace XFGloss.Droid
{
    public static class Library
    {
        public static bool Initialized { get; private set; }

        public static void Init(Context context, Bundle bundle)
        {
            Initialized = true;
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        Context AppContext { get; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        private static readonly ICurrentActivity _current = new CurrentActivityImplementation();

        public static ICurrentActivity Current
        {
            get { return _current; }
        }

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            /// <summary>
            /// The application context.
            /// </summary>
            public Context AppContext
            {
                get { return Application.Context; }
            }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
            }
        }
    }
}

namespace Plugin.Fingerprint.Dialog
{
    /// <summary>
    /// The dialog shown while the fingerprint sensor waits for a finger. Its view shows the
    /// fingerprint icon in DefaultColor, else in the plug-in's own colour.
    /// </summary>
    public class FingerprintDialogFragment : Java.Lang.Object
    {
        protected global::Android.Graphics.Color? DefaultColor;

        /// <summary>
        /// The DefaultColor that the view last made was given (null: the plug-in's own colour).
        /// </summary>
        public global::Android.Graphics.Color? IconColor { get; private set; }

        public virtual global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            IconColor = DefaultColor;
            return new global::Android.Views.ViewGroup(inflater?.Context ?? Application.Context);
        }
    }
}

namespace Lottie.Forms.Droid
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}

namespace Syncfusion.SfChart.XForms.Droid
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}

namespace Syncfusion.SfGauge.XForms.Droid
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}

namespace Syncfusion.SfListView.XForms.Droid
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}

namespace Syncfusion.SfPicker.XForms.Droid
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}

namespace Syncfusion.SfProgressBar.XForms.Droid
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}

namespace Syncfusion.Buttons.XForms.Droid
{
    /// <summary>
    /// Makes the phone's segmented control for an SfSegmentedControl. At its start-up the control
    /// selects its first segment while none is selected, which raises SelectionChanged.
    /// </summary>
    public class SfSegmentedControlRenderer : Xamarin.Forms.Platform.Android.VisualElementRenderer<Syncfusion.XForms.Buttons.SfSegmentedControl>
    {
        public SfSegmentedControlRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Syncfusion.XForms.Buttons.SfSegmentedControl> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && e.NewElement.SelectedIndex < 0)
            {
                ((Xamarin.Forms.IElementController)e.NewElement).SetValueFromRenderer(Syncfusion.XForms.Buttons.SfSegmentedControl.SelectedIndexProperty, 0);
            }
        }
    }
}
