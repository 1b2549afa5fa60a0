// Stands in for Syncfusion's chart series: bindable objects (not views, since XAML sets a series'
// Width) that keep their items source, binding paths and look. Their BindingContext comes from
// the chart that holds them.
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(ChartSeries), null);

        public static readonly BindableProperty XBindingPathProperty =
            BindableProperty.Create(nameof(XBindingPath), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty YBindingPathProperty =
            BindableProperty.Create(nameof(YBindingPath), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ChartSeries), Color.Default);

        public static readonly BindableProperty EnableTooltipProperty =
            BindableProperty.Create(nameof(EnableTooltip), typeof(bool), typeof(ChartSeries), false);

        public static readonly BindableProperty EnableDataPointSelectionProperty =
            BindableProperty.Create(nameof(EnableDataPointSelection), typeof(bool), typeof(ChartSeries), false);

        public static readonly BindableProperty SelectedDataPointIndexProperty =
            BindableProperty.Create(nameof(SelectedDataPointIndex), typeof(int), typeof(ChartSeries), -1);

        public static readonly BindableProperty LegendIconProperty =
            BindableProperty.Create(nameof(LegendIcon), typeof(ChartLegendIcon), typeof(ChartSeries), ChartLegendIcon.SeriesType);

        public static readonly BindableProperty TrackballLabelTemplateProperty =
            BindableProperty.Create(nameof(TrackballLabelTemplate), typeof(DataTemplate), typeof(ChartSeries), null);

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string XBindingPath
        {
            get { return (string)GetValue(XBindingPathProperty); }
            set { SetValue(XBindingPathProperty, value); }
        }

        public string YBindingPath
        {
            get { return (string)GetValue(YBindingPathProperty); }
            set { SetValue(YBindingPathProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public bool EnableTooltip
        {
            get { return (bool)GetValue(EnableTooltipProperty); }
            set { SetValue(EnableTooltipProperty, value); }
        }

        public bool EnableDataPointSelection
        {
            get { return (bool)GetValue(EnableDataPointSelectionProperty); }
            set { SetValue(EnableDataPointSelectionProperty, value); }
        }

        /// <summary>
        /// Index of the selected data point, -1 when none is selected.
        /// </summary>
        public int SelectedDataPointIndex
        {
            get { return (int)GetValue(SelectedDataPointIndexProperty); }
            set { SetValue(SelectedDataPointIndexProperty, value); }
        }

        public ChartLegendIcon LegendIcon
        {
            get { return (ChartLegendIcon)GetValue(LegendIconProperty); }
            set { SetValue(LegendIconProperty, value); }
        }

        public DataTemplate TrackballLabelTemplate
        {
            get { return (DataTemplate)GetValue(TrackballLabelTemplateProperty); }
            set { SetValue(TrackballLabelTemplateProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // An inherited context does not notify on its own; views that bind to the series'
            // BindingContext (a doughnut's centre view) need to hear of it.
            OnPropertyChanged(nameof(BindingContext));
        }
    }

    public class ColumnSeries : ChartSeries
    {
        public static readonly BindableProperty WidthProperty =
            BindableProperty.Create(nameof(Width), typeof(double), typeof(ColumnSeries), 0.8d);

        /// <summary>
        /// Share of the category's width that a column takes, from 0 to 1.
        /// </summary>
        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
    }

    public class StackingColumnSeries : ChartSeries
    {
    }

    public class StepLineSeries : ChartSeries
    {
    }

    public class DoughnutSeries : ChartSeries
    {
        public static readonly BindableProperty DoughnutCoefficientProperty =
            BindableProperty.Create(nameof(DoughnutCoefficient), typeof(double), typeof(DoughnutSeries), 0.8d);

        public static readonly BindableProperty CenterViewProperty =
            BindableProperty.Create(nameof(CenterView), typeof(View), typeof(DoughnutSeries), null, propertyChanged: OnCenterViewChanged);

        /// <summary>
        /// Size of the hole as a share of the ring's radius.
        /// </summary>
        public double DoughnutCoefficient
        {
            get { return (double)GetValue(DoughnutCoefficientProperty); }
            set { SetValue(DoughnutCoefficientProperty, value); }
        }

        /// <summary>
        /// The view shown in the hole; its BindingContext is this series, so it reaches the
        /// chart's data through "BindingContext.".
        /// </summary>
        public View CenterView
        {
            get { return (View)GetValue(CenterViewProperty); }
            set { SetValue(CenterViewProperty, value); }
        }

        private static void OnCenterViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = newValue as View;
            if (view != null)
            {
                view.BindingContext = bindable;
            }
        }
    }
}
