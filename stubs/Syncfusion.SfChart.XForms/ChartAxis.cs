// Stands in for Syncfusion's chart axes and strip lines: bindable objects that keep their range,
// interval, labels, title and strip lines. Nothing draws them on this host.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartAxis : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ChartAxis), true);

        public static readonly BindableProperty ShowMajorGridLinesProperty =
            BindableProperty.Create(nameof(ShowMajorGridLines), typeof(bool), typeof(ChartAxis), true);

        public static readonly BindableProperty LabelStyleProperty =
            BindableProperty.Create(nameof(LabelStyle), typeof(ChartAxisLabelStyle), typeof(ChartAxis), null);

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(ChartAxisTitle), typeof(ChartAxis), null);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public bool ShowMajorGridLines
        {
            get { return (bool)GetValue(ShowMajorGridLinesProperty); }
            set { SetValue(ShowMajorGridLinesProperty, value); }
        }

        public ChartAxisLabelStyle LabelStyle
        {
            get { return (ChartAxisLabelStyle)GetValue(LabelStyleProperty); }
            set { SetValue(LabelStyleProperty, value); }
        }

        public ChartAxisTitle Title
        {
            get { return (ChartAxisTitle)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }

    public class NumericalAxis : ChartAxis
    {
        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double?), typeof(NumericalAxis), null);

        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double?), typeof(NumericalAxis), null);

        public NumericalAxis()
        {
            StripLines = new ObservableCollection<NumericalStripLine>();
        }

        /// <summary>
        /// Upper end of the axis; null lets the data decide.
        /// </summary>
        public double? Maximum
        {
            get { return (double?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Lower end of the axis; null lets the data decide.
        /// </summary>
        public double? Minimum
        {
            get { return (double?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public ObservableCollection<NumericalStripLine> StripLines { get; }
    }

    public class DateTimeAxis : ChartAxis
    {
        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(DateTime?), typeof(DateTimeAxis), null);

        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(DateTime?), typeof(DateTimeAxis), null);

        public static readonly BindableProperty AutoScrollingDeltaProperty =
            BindableProperty.Create(nameof(AutoScrollingDelta), typeof(double), typeof(DateTimeAxis), double.NaN);

        public static readonly BindableProperty AutoScrollingModeProperty =
            BindableProperty.Create(nameof(AutoScrollingMode), typeof(ChartAutoScrollingMode), typeof(DateTimeAxis), ChartAutoScrollingMode.End);

        public DateTime? Maximum
        {
            get { return (DateTime?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public DateTime? Minimum
        {
            get { return (DateTime?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Width of the visible window, counted in the axis' interval unit.
        /// </summary>
        public double AutoScrollingDelta
        {
            get { return (double)GetValue(AutoScrollingDeltaProperty); }
            set { SetValue(AutoScrollingDeltaProperty, value); }
        }

        public ChartAutoScrollingMode AutoScrollingMode
        {
            get { return (ChartAutoScrollingMode)GetValue(AutoScrollingModeProperty); }
            set { SetValue(AutoScrollingModeProperty, value); }
        }
    }

    public class CategoryAxis : ChartAxis
    {
        public static readonly BindableProperty IntervalProperty =
            BindableProperty.Create(nameof(Interval), typeof(double), typeof(CategoryAxis), double.NaN);

        /// <summary>
        /// Every how many categories a label is shown; NaN lets the axis decide.
        /// </summary>
        public double Interval
        {
            get { return (double)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }
    }

    public class DateTimeCategoryAxis : CategoryAxis
    {
        public static readonly BindableProperty IntervalTypeProperty =
            BindableProperty.Create(nameof(IntervalType), typeof(DateTimeIntervalType), typeof(DateTimeCategoryAxis), DateTimeIntervalType.Auto);

        public DateTimeIntervalType IntervalType
        {
            get { return (DateTimeIntervalType)GetValue(IntervalTypeProperty); }
            set { SetValue(IntervalTypeProperty, value); }
        }
    }

    public class ChartAxisTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartAxisTitle), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    public class ChartAxisLabelStyle : BindableObject
    {
        public static readonly BindableProperty LabelFormatProperty =
            BindableProperty.Create(nameof(LabelFormat), typeof(string), typeof(ChartAxisLabelStyle), null);

        /// <summary>
        /// .NET format string applied to each axis label.
        /// </summary>
        public string LabelFormat
        {
            get { return (string)GetValue(LabelFormatProperty); }
            set { SetValue(LabelFormatProperty, value); }
        }
    }

    public abstract class ChartStripLine : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartStripLine), null);

        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(ChartStripLine), Color.Default);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }
    }

    public class NumericalStripLine : ChartStripLine
    {
        public static readonly BindableProperty StartProperty =
            BindableProperty.Create(nameof(Start), typeof(double), typeof(NumericalStripLine), 0d);

        public static readonly BindableProperty WidthProperty =
            BindableProperty.Create(nameof(Width), typeof(double), typeof(NumericalStripLine), 0d);

        /// <summary>
        /// Axis value where the band starts.
        /// </summary>
        public double Start
        {
            get { return (double)GetValue(StartProperty); }
            set { SetValue(StartProperty, value); }
        }

        /// <summary>
        /// Height of the band in axis units.
        /// </summary>
        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
    }

    public enum ChartAutoScrollingMode
    {
        Start,
        End
    }

    public enum DateTimeIntervalType
    {
        Auto,
        Days
    }
}
