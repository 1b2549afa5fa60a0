// Stands in for Syncfusion's SfChart view: a plain Xamarin.Forms view that keeps its axes, series,
// behaviours, legend and colour model (nothing draws on this host). Its BindingContext flows on to
// every part, so bindings set on series and axes resolve against the chart's context. Tapping a
// data point is reached through SelectDataPoint, which raises SelectionChanging as a tap would.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        public static readonly BindableProperty PrimaryAxisProperty =
            BindableProperty.Create(nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty SecondaryAxisProperty =
            BindableProperty.Create(nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty LegendProperty =
            BindableProperty.Create(nameof(Legend), typeof(ChartLegend), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty ColorModelProperty =
            BindableProperty.Create(nameof(ColorModel), typeof(ChartColorModel), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty AreaBackgroundColorProperty =
            BindableProperty.Create(nameof(AreaBackgroundColor), typeof(Color), typeof(SfChart), Color.Default);

        public static readonly BindableProperty AreaBorderWidthProperty =
            BindableProperty.Create(nameof(AreaBorderWidth), typeof(double), typeof(SfChart), 1d);

        public SfChart()
        {
            Series = new ObservableCollection<ChartSeries>();
            Series.CollectionChanged += OnPartsChanged;
            ChartBehaviors = new ObservableCollection<ChartBehavior>();
            ChartBehaviors.CollectionChanged += OnPartsChanged;
        }

        /// <summary>
        /// Raised before a data point becomes selected; setting Cancel keeps it unselected.
        /// </summary>
        public event EventHandler<ChartSelectionChangingEventArgs> SelectionChanging;

        public ChartAxis PrimaryAxis
        {
            get { return (ChartAxis)GetValue(PrimaryAxisProperty); }
            set { SetValue(PrimaryAxisProperty, value); }
        }

        public ChartAxis SecondaryAxis
        {
            get { return (ChartAxis)GetValue(SecondaryAxisProperty); }
            set { SetValue(SecondaryAxisProperty, value); }
        }

        public ChartLegend Legend
        {
            get { return (ChartLegend)GetValue(LegendProperty); }
            set { SetValue(LegendProperty, value); }
        }

        public ChartColorModel ColorModel
        {
            get { return (ChartColorModel)GetValue(ColorModelProperty); }
            set { SetValue(ColorModelProperty, value); }
        }

        public Color AreaBackgroundColor
        {
            get { return (Color)GetValue(AreaBackgroundColorProperty); }
            set { SetValue(AreaBackgroundColorProperty, value); }
        }

        public double AreaBorderWidth
        {
            get { return (double)GetValue(AreaBorderWidthProperty); }
            set { SetValue(AreaBorderWidthProperty, value); }
        }

        public ObservableCollection<ChartSeries> Series { get; }

        public ObservableCollection<ChartBehavior> ChartBehaviors { get; }

        /// <summary>
        /// Does what a tap on a data point does: for a series with EnableDataPointSelection it
        /// raises SelectionChanging and, unless a handler cancels, makes that point the series'
        /// selected one. Returns whether the point became selected.
        /// </summary>
        public bool SelectDataPoint(ChartSeries series, int index)
        {
            if (series == null || !series.EnableDataPointSelection || !Series.Contains(series))
            {
                return false;
            }
            var args = new ChartSelectionChangingEventArgs(series, index);
            SelectionChanging?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }
            series.SelectedDataPointIndex = index;
            return true;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var series in Series)
            {
                SetInheritedBindingContext(series, BindingContext);
            }
            foreach (var behavior in ChartBehaviors)
            {
                SetInheritedBindingContext(behavior, BindingContext);
            }
            InheritContext(PrimaryAxis);
            InheritContext(SecondaryAxis);
            InheritContext(Legend);
            InheritContext(ColorModel);
        }

        private void InheritContext(BindableObject part)
        {
            if (part != null)
            {
                SetInheritedBindingContext(part, BindingContext);
            }
        }

        private void OnPartsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
            {
                return;
            }
            foreach (BindableObject part in e.NewItems)
            {
                InheritContext(part);
            }
        }

        private static void OnPartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SfChart)bindable).InheritContext(newValue as BindableObject);
        }
    }

    /// <summary>
    /// Arguments of SfChart.SelectionChanging.
    /// </summary>
    public class ChartSelectionChangingEventArgs : EventArgs
    {
        public ChartSelectionChangingEventArgs(ChartSeries selectedSeries, int selectedDataPointIndex)
        {
            SelectedSeries = selectedSeries;
            SelectedDataPointIndex = selectedDataPointIndex;
        }

        public ChartSeries SelectedSeries { get; }

        public int SelectedDataPointIndex { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A list of colours kept as a resource.
    /// </summary>
    public class ChartColorCollection : System.Collections.Generic.List<Color>
    {
    }
}
