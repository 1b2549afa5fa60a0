/*
 * Renderer for every Forms ViewCell that makes the native ListView draw no selection highlight and
 * keeps scrolling from tinting the list background. The cell itself is built by the base renderer
 * and returned unchanged.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using BrivoNex.Droid.Renderers;
using BrivoNex.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ViewCell), typeof(ViewCellTransparent))]
namespace BrivoNex.Droid.Renderers
{
    public class ViewCellTransparent : ViewCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);

            // The parent may not be an Android ListView, as with cells in a TableView; those
            // parents are left alone.
            var AndroidListView = parent as Android.Widget.ListView;
            if (AndroidListView != null)
            {
                // This runs for every cell fetched, and setting the same transparent values again
                // has no further effect.
                AndroidListView.SetSelector(Android.Resource.Color.Transparent);
                AndroidListView.CacheColorHint = Android.Graphics.Color.Transparent;
            }
            return cell;
        }
    }
}
