/*
 * Android renderer for MaterialFrame that turns the frame's Elevation value into native elevation.
 * It applies the value when an element is attached and again whenever the Elevation property
 * changes.
 */
using BrivoNex.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;
using Android.Support.V4.View;
using BrivoNex.Droid.Renderers;

[assembly: ExportRenderer(typeof(BrivoNex.Renderers.MaterialFrame), typeof(MaterialFrameRenderer))]

namespace BrivoNex.Droid.Renderers
{
    class MaterialFrameRenderer : FrameRenderer
    {

        public MaterialFrameRenderer(Android.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // A null NewElement means the renderer is being detached, so there is no elevation to
            // apply.
            if (e.NewElement == null)
            {
                return;
            }
            UpdateElevation();
        }


        void UpdateElevation()
        {
            // The cast relies on the export attribute, which maps only MaterialFrame to this
            // renderer.
            var view = (MaterialFrame)Element;
            // An empty StateListAnimator replaces any default one, so state-change animations
            // cannot alter the elevation set on the next line.
            this.StateListAnimator = new Android.Animation.StateListAnimator();
            ViewCompat.SetElevation(this, view.Elevation);
        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only changes to Elevation reapply it; other properties are left to the base
            // renderer.
            if (e.PropertyName == "Elevation")
            {
                UpdateElevation();
            }
        }

    }
}
