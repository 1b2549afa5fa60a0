/*
 * Registers a Xamarin.Forms effect under the group "BrivoNex" with id
 * "TransparentSelectableEffect"; when attached, it gives the native Android control the theme's
 * selectable-item background.
 */
using System;
using Android.App;
using BrivoNex.Models.Manage;

[assembly: Xamarin.Forms.ResolutionGroupName("BrivoNex")]
[assembly: Xamarin.Forms.ExportEffect(typeof(BrivoNex.Droid.Effects.AndroidTransparentSelectableEffect), "TransparentSelectableEffect")]
namespace BrivoNex.Droid.Effects
{
    public class  AndroidTransparentSelectableEffect: Xamarin.Forms.Platform.Android.PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                Android.Util.TypedValue typedValue = new Android.Util.TypedValue();
                // Passing true resolves theme references, so ResourceId is a drawable that can be
                // applied. Any failure is written to the console and the control keeps its
                // background.
                Application.Context.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, typedValue, true);
                Control.SetBackgroundResource(typedValue.ResourceId);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        protected override void OnDetached()
        {
        }
    }

}
