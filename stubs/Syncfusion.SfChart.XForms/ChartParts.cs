// Stands in for Syncfusion's chart legend, colour model, gradients and behaviours: bindable objects
// that keep what the pages set on them. They take the chart's BindingContext like the other parts.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class ChartLegend : BindableObject
    {
        public static readonly BindableProperty IconHeightProperty =
            BindableProperty.Create(nameof(IconHeight), typeof(double), typeof(ChartLegend), 12d);

        public static readonly BindableProperty IconWidthProperty =
            BindableProperty.Create(nameof(IconWidth), typeof(double), typeof(ChartLegend), 12d);

        public static readonly BindableProperty IsIconVisibleProperty =
            BindableProperty.Create(nameof(IsIconVisible), typeof(bool), typeof(ChartLegend), true);

        public static readonly BindableProperty LabelStyleProperty =
            BindableProperty.Create(nameof(LabelStyle), typeof(ChartLegendLabelStyle), typeof(ChartLegend), null);

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public bool IsIconVisible
        {
            get { return (bool)GetValue(IsIconVisibleProperty); }
            set { SetValue(IsIconVisibleProperty, value); }
        }

        public ChartLegendLabelStyle LabelStyle
        {
            get { return (ChartLegendLabelStyle)GetValue(LabelStyleProperty); }
            set { SetValue(LabelStyleProperty, value); }
        }
    }

    public class ChartLegendLabelStyle : BindableObject
    {
        public static readonly BindableProperty MarginProperty =
            BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(ChartLegendLabelStyle), default(Thickness));

        public static readonly BindableProperty FontProperty =
            BindableProperty.Create(nameof(Font), typeof(Font), typeof(ChartLegendLabelStyle), default(Font));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ChartLegendLabelStyle), Color.Default);

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public Font Font
        {
            get { return (Font)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
    }

    public class ChartColorModel : BindableObject
    {
        public static readonly BindableProperty PaletteProperty =
            BindableProperty.Create(nameof(Palette), typeof(ChartColorPalette), typeof(ChartColorModel), ChartColorPalette.Metro);

        public ChartColorModel()
        {
            CustomGradientColors = new ObservableCollection<ChartGradientColor>();
        }

        public ChartColorPalette Palette
        {
            get { return (ChartColorPalette)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }

        public ObservableCollection<ChartGradientColor> CustomGradientColors { get; }
    }

    public class ChartGradientColor : BindableObject
    {
        public static readonly BindableProperty StartPointProperty =
            BindableProperty.Create(nameof(StartPoint), typeof(Point), typeof(ChartGradientColor), default(Point));

        public static readonly BindableProperty EndPointProperty =
            BindableProperty.Create(nameof(EndPoint), typeof(Point), typeof(ChartGradientColor), default(Point));

        public ChartGradientColor()
        {
            GradientStops = new ObservableCollection<ChartGradientStop>();
        }

        /// <summary>
        /// Start of the gradient, relative to the bounds of what it fills (0..1 each way).
        /// </summary>
        public Point StartPoint
        {
            get { return (Point)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }

        public Point EndPoint
        {
            get { return (Point)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }

        public ObservableCollection<ChartGradientStop> GradientStops { get; }
    }

    public class ChartGradientStop : BindableObject
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ChartGradientStop), Color.Default);

        public static readonly BindableProperty OffsetProperty =
            BindableProperty.Create(nameof(Offset), typeof(double), typeof(ChartGradientStop), 0d);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Position of the stop between the start (0) and end (1) points.
        /// </summary>
        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }
    }

    /// <summary>
    /// ChartBehavior is an empty base here, so the zoom-pan and trackball behaviours below only
    /// keep the values set on them and never respond to touches, unlike Syncfusion's chart, where a
    /// behaviour acts on the user's gestures.
    /// </summary>
    public abstract class ChartBehavior : BindableObject
    {
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public static readonly BindableProperty ZoomModeProperty =
            BindableProperty.Create(nameof(ZoomMode), typeof(ZoomMode), typeof(ChartZoomPanBehavior), ZoomMode.XY);

        public static readonly BindableProperty EnableDoubleTapProperty =
            BindableProperty.Create(nameof(EnableDoubleTap), typeof(bool), typeof(ChartZoomPanBehavior), true);

        public static readonly BindableProperty EnablePanningProperty =
            BindableProperty.Create(nameof(EnablePanning), typeof(bool), typeof(ChartZoomPanBehavior), true);

        public static readonly BindableProperty EnableZoomingProperty =
            BindableProperty.Create(nameof(EnableZooming), typeof(bool), typeof(ChartZoomPanBehavior), true);

        public ZoomMode ZoomMode
        {
            get { return (ZoomMode)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        public bool EnableDoubleTap
        {
            get { return (bool)GetValue(EnableDoubleTapProperty); }
            set { SetValue(EnableDoubleTapProperty, value); }
        }

        public bool EnablePanning
        {
            get { return (bool)GetValue(EnablePanningProperty); }
            set { SetValue(EnablePanningProperty, value); }
        }

        public bool EnableZooming
        {
            get { return (bool)GetValue(EnableZoomingProperty); }
            set { SetValue(EnableZoomingProperty, value); }
        }
    }

    public class ChartTrackballBehavior : ChartBehavior
    {
        public static readonly BindableProperty LabelDisplayModeProperty =
            BindableProperty.Create(nameof(LabelDisplayMode), typeof(TrackballLabelDisplayMode), typeof(ChartTrackballBehavior), TrackballLabelDisplayMode.FloatAllPoints);

        public static readonly BindableProperty ShowLabelProperty =
            BindableProperty.Create(nameof(ShowLabel), typeof(bool), typeof(ChartTrackballBehavior), true);

        public static readonly BindableProperty ShowLineProperty =
            BindableProperty.Create(nameof(ShowLine), typeof(bool), typeof(ChartTrackballBehavior), true);

        public TrackballLabelDisplayMode LabelDisplayMode
        {
            get { return (TrackballLabelDisplayMode)GetValue(LabelDisplayModeProperty); }
            set { SetValue(LabelDisplayModeProperty, value); }
        }

        public bool ShowLabel
        {
            get { return (bool)GetValue(ShowLabelProperty); }
            set { SetValue(ShowLabelProperty, value); }
        }

        public bool ShowLine
        {
            get { return (bool)GetValue(ShowLineProperty); }
            set { SetValue(ShowLineProperty, value); }
        }
    }

    /// <summary>
    /// Only three palettes exist in this stub; Syncfusion's ChartColorPalette also offers others,
    /// such as Natural and Pineapple.
    /// </summary>
    public enum ChartColorPalette
    {
        Metro,
        Custom,
        TomatoSpectrum
    }

    public enum ZoomMode
    {
        X,
        Y,
        XY
    }

    /// <summary>
    /// FloatAllPoints is the only mode this stub offers, whereas Syncfusion's trackball also has
    /// GroupAllPoints and NearestPoint.
    /// </summary>
    public enum TrackballLabelDisplayMode
    {
        FloatAllPoints
    }

    /// <summary>
    /// Only two legend icons exist here; Syncfusion's ChartLegendIcon has more shapes, such as
    /// Rectangle and Diamond.
    /// </summary>
    public enum ChartLegendIcon
    {
        SeriesType,
        Circle
    }
}
