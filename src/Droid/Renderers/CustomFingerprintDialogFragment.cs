/*
 * Fingerprint prompt dialog used by the fingerprint plugin, which gets it through
 * SetDialogFragmentType in MainActivity. It changes only the default color and otherwise keeps the
 * base dialog's layout and behavior.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Security;
using Javax.Crypto;
using Plugin.Fingerprint.Abstractions;
using Plugin.Fingerprint.Dialog;
using Android.Support.Design.Button;
using Android.Graphics;
using BrivoNex.Droid.Renderers;
using Xamarin.Forms;
using Color=Android.Graphics.Color;
using Xamarin.Forms.Platform.Android;

namespace BrivoNex.Droid.Renderers
{
    public class CustomFingerprintDialogFragment : FingerprintDialogFragment
    {
        public override Android.Views.View OnCreateView(LayoutInflater inflater,
                                           ViewGroup container,
                                           Bundle savedInstanceState)
        {

            // Set before the base call, so the view built there already uses gray.
            DefaultColor = Color.Gray;

            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
