/*
 * Android renderer for every Forms Editor. It replaces the native background with a transparent
 * drawable and sets the raw input type to multi-line, so the editor draws no native background and
 * still accepts multiple lines.
 */
using BrivoNex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(CustomEditorRenderer))]
namespace BrivoNex.Droid.Renderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Android.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            // Control can be null, for example while the element is being torn down.
            if (Control != null)
            {
                Android.Graphics.Drawables.GradientDrawable gd = new Android.Graphics.Drawables.GradientDrawable();
                gd.SetColor((int)Android.Graphics.Color.Transparent);
                Control.SetBackgroundDrawable(gd);
                Control.SetRawInputType(Android.Text.InputTypes.TextFlagMultiLine);
            }
        }
    }
}
