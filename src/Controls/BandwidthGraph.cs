/*
 * Draws bandwidth usage as a stacked column chart and reports taps through a bindable command.
 * Setting Data runs OnDataChanged, which clears the layout, builds a new SfChart with one series
 * per inner list, and adds it as the only child. Chart selections become OnSelectedCommand calls,
 * and the chart's own selection is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Windows.Input;
using BrivoNex.Models.Manage;
using Syncfusion.SfChart.XForms;

namespace BrivoNex.Controls
{
    public class BandwidthGraph : StackLayout
    {
        /// <summary>
        /// Executed by the chart's SelectionChanging handler with the chosen data point.
        /// </summary>
        public static readonly BindableProperty OnSelectedCommandProperty =
            BindableProperty.Create("OnSelected", typeof(ICommand), typeof(BandwidthGraph), default(ICommand), BindingMode.OneWay);

        public ICommand OnSelectedCommand
        {
            get => (ICommand)GetValue(OnSelectedCommandProperty);
            set
            {
                if (object.Equals(OnSelectedCommand, value))
                    return;
                SetValue(OnSelectedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every change rebuilds the whole chart through OnDataChanged.
        /// </summary>
        public static readonly BindableProperty DataProperty =
            BindableProperty.Create("Data", typeof(List<List<BandwidthChartDataPoint>>), typeof(BandwidthGraph), default(List<List<BandwidthChartDataPoint>>), BindingMode.OneWay, propertyChanged: OnDataChanged);

        public List<List<BandwidthChartDataPoint>> Data
        {
            get => (List<List<BandwidthChartDataPoint>>)GetValue(DataProperty);
            set
            {
                if (object.Equals(Data, value))
                    return;
                SetValue(DataProperty, value);
                OnPropertyChanged();
            }
        }

        private static void OnDataChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = (BandwidthGraph)bindable;
            control.Padding = new Thickness(0, 0, 20, 0);
			// Iterates a copy, since removing from Children while enumerating it would change the
			// collection mid-loop.
			foreach (View i in control.Children.ToList())
            {
                control.Children.Remove(i);
            }
			var AllSegments = ((List<List<BandwidthChartDataPoint>>)newvalue);
			var Chart = new SfChart()
			{
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                PrimaryAxis=new DateTimeCategoryAxis()
                {
                    Interval=1,
                    IntervalType=DateTimeIntervalType.Days,
                    ShowMajorGridLines=false
                },
                SecondaryAxis=new NumericalAxis()
                {
                    Title = new ChartAxisTitle{Text="Data Used (MB)" }
                }
            };
			// Points sharing a StartTime stack in one column per day; each inner list needs at
			// least one point, as its first point sets the series color.
			for (int i = 0; i < AllSegments.Count; i++)
			{
                Chart.Series.Add(new StackingColumnSeries()
                {
                    ItemsSource = AllSegments[i],
                    XBindingPath = "StartTime",
                    YBindingPath = "DataAmount",
                    Color = AllSegments[i][0].Color,
                    EnableDataPointSelection=true,
                    Label="Bandwidth"
                });
			}

            // The index is read from the first inner list, and cancelling stops the chart from
            // marking the point as selected.
            Chart.SelectionChanging += (s, e) => {
                control.OnSelectedCommand.Execute(AllSegments[0][e.SelectedDataPointIndex]);
                e.Cancel = true;
            };

			control.Children.Add(Chart);
        }
    }
}
