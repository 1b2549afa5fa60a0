/*
 * Registers a NavigationPage renderer that only passes the context to the base renderer and
 * changes nothing else.
 */
using BrivoNex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(NavigationPageRenderer))]
namespace BrivoNex.Droid.Renderers
{
    public class NavigationPageRenderer : NavigationRenderer
    {
        public NavigationPageRenderer(Android.Content.Context context)
        : base(context)
        {
        }
    }
}
