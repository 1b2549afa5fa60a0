/*
 * Builds in code the list cell for bandwidth usage. The cell shows a doughnut chart with the
 * rounded total and its metric in the hole, above segmented controls for direction and period and
 * a report-time line. LoadDataTemplate assembles the view tree from the innermost labels outward,
 * then wraps it in a MaterialFrame inside a ViewCell. Both segmented controls forward their
 * SelectionChanged events to handlers on the owning page. Colors come from GetColor and several
 * heights from PlatformValue.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using BrivoNex.Controls;
using BrivoNex.Renderers;
using Syncfusion.SfChart.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.BadgeView;

namespace BrivoNex.Pages.Manage
{
    public partial class BandwidthPage : ContentPage
    {
		private sealed partial class UsageItemTemplate
		{
			internal object[] parentValues;

			/// <summary>
			/// Owning page; it must be set before LoadDataTemplate runs, because it supplies
			/// resources to GetColor and the two selection handlers.
			/// </summary>
			internal BandwidthPage root;

			internal object LoadDataTemplate()
			{
				var totalNumberLabel = new Label
				{
					FontSize = 16,
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = GetColor("DashboardTextColorLight")
				};
				// The path first reads the source's own BindingContext, then
				// TotalRoundDisplayNumber from it. "0.##" keeps up to two decimals and drops
				// trailing zeros, so 3.5 shows "3.5" and 4.0 shows "4".
				totalNumberLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.TotalRoundDisplayNumber", stringFormat: "{0:0.##}"));

				var totalMetricLabel = new Label
				{
					FontSize = 14,
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = GetColor("DashboardTextColorLight")
				};
				totalMetricLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.TotalRoundDisplayMetric"));

				var centerStack = new StackLayout
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				centerStack.Children.Add(totalNumberLabel);
				centerStack.Children.Add(totalMetricLabel);

				var series = new DoughnutSeries
				{
					DoughnutCoefficient = 0.8,
					XBindingPath = "Label",
					YBindingPath = "Amount"
				};
				// Each item of CurrentDisplayList gives its Label as the slice name and its Amount
				// as the slice size, per the binding paths above.
				series.SetBinding(ChartSeries.ItemsSourceProperty, new Binding("CurrentDisplayList"));
				// The number and metric labels sit inside the doughnut's hole rather than beside
				// the chart.
				series.CenterView = centerStack;

				var chart = new SfChart
				{
					StyleId = "Chart",
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.Transparent,
					AreaBackgroundColor = Color.Transparent
				};
				chart.Series.Add(series);

				var chartStack = new StackLayout
				{
					HeightRequest = 150,
					WidthRequest = 150
				};
				chartStack.Children.Add(chart);

				var showingLabel = new Label
				{
					FontSize = 14,
					HorizontalTextAlignment = TextAlignment.Center,
					Text = "Now showing total data",
					TextColor = GetColor("DashboardTextColorLight")
				};

				var directionControl = new SfSegmentedControl
				{
					Margin = new Thickness(5),
					BorderColor = Color.FromHex("#EEEEEE"),
					BorderThickness = 1,
					CornerRadius = 5,
					DisplayMode = SegmentDisplayMode.Text,
					FontColor = GetColor("TextColor"),
					FontSize = 13,
					SegmentHeight = 20,
					SelectionTextColor = GetColor("TextColor"),
					VisibleSegmentsCount = 2,
					Color = Color.FromHex("#EEEEEE"),
					SelectionIndicatorSettings = new SelectionIndicatorSettings
					{
						Position = SelectionIndicatorPosition.Fill,
						Color = Color.White
					},
					ItemsSource = new List<string> { "Downloaded", "Uploaded" }
				};
				// Switching between "Downloaded" and "Uploaded" is handled entirely by the page;
				// the template keeps no selection state of its own.
				directionControl.SelectionChanged += root.Handle_UploadDownloadSelectionChanged;

				var directionStack = new StackLayout
				{
					WidthRequest = 200,
					HorizontalOptions = LayoutOptions.Center,
					HeightRequest = PlatformValue(30, 50)
				};
				directionStack.Children.Add(directionControl);

				var overLastLabel = new Label
				{
					Text = "over the last",
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = 14,
					TextColor = GetColor("DashboardTextColorLight")
				};

				var periodControl = new SfSegmentedControl
				{
					Margin = new Thickness(15, 0, 0, 0),
					CornerRadius = 5,
					BorderThickness = 1,
					SegmentHeight = 25,
					BorderColor = Color.FromHex("#EEEEEE"),
					Color = Color.FromHex("#EEEEEE"),
					FontSize = 13,
					DisplayMode = SegmentDisplayMode.Text,
					VisibleSegmentsCount = 4,
					FontColor = GetColor("TextColor"),
					SelectionTextColor = GetColor("TextColor"),
					SelectionIndicatorSettings = new SelectionIndicatorSettings
					{
						Position = SelectionIndicatorPosition.Fill,
						Color = Color.White
					},
					ItemsSource = new List<string> { "5 minutes", "1 hour", "24 hours", "3 days" }
				};
				// The four period choices are likewise passed straight to the page's handler.
				periodControl.SelectionChanged += root.Handle_SelectionChanged;

				var periodStack = new StackLayout
				{
					WidthRequest = 320,
					HorizontalOptions = LayoutOptions.Center,
					HeightRequest = PlatformValue(30, 50)
				};
				periodStack.Children.Add(periodControl);

				var asOfLabel = new Label
				{
					Text = "as of",
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = 14,
					TextColor = GetColor("DashboardTextColorLight")
				};
				// Hidden together with the time stack below whenever HasData is false, so "as of"
				// never appears without a time.
				asOfLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasData"));

				var reportTimeLabel = new Label
				{
					TextColor = GetColor("TextColorSubtle"),
					FontSize = 10,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center
				};
				// "f" is the full date with short time pattern for a DateTime value.
				reportTimeLabel.SetBinding(Label.TextProperty, new Binding("LatestBandwidthReportTime", stringFormat: "{0:f}"));

				var reportTimeStack = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				reportTimeStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasData"));
				reportTimeStack.Children.Add(reportTimeLabel);

				var detailsStack = new StackLayout
				{
					HeightRequest = PlatformValue(100, 140)
				};
				detailsStack.Children.Add(showingLabel);
				detailsStack.Children.Add(directionStack);
				detailsStack.Children.Add(overLastLabel);
				detailsStack.Children.Add(periodStack);
				detailsStack.Children.Add(asOfLabel);
				detailsStack.Children.Add(reportTimeStack);

				var contentStack = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				contentStack.Children.Add(chartStack);
				contentStack.Children.Add(detailsStack);

				var frame = new MaterialFrame
				{
					Margin = new Thickness(0, 10, 0, 10),
					Content = contentStack
				};

				var cell = new ViewCell { View = frame };

				var nameScope = new NameScope();
				// The name scope is attached to the cell, so each cell created from this template
				// gets its own scope and its own "Chart" entry.
				NameScope.SetNameScope(cell, nameScope);
				((INameScope)nameScope).RegisterName("Chart", chart);

				return cell;
			}

			/// <summary>
			/// Page resources win over application resources with the same key. If the key is in
			/// neither, the application indexer throws. A non-Color value makes the cast throw.
			/// </summary>
			private Color GetColor(string key)
			{
				object value;
				if (root.Resources != null && root.Resources.TryGetValue(key, out value))
					return (Color)value;
				return (Color)Application.Current.Resources[key];
			}

			/// <summary>
			/// Picks a size by platform: PlatformValue(30, 50) gives 30 on iOS and 50 on Android.
			/// Any other platform gets 0, which collapses the height request.
			/// </summary>
			private static double PlatformValue(double iOS, double android)
			{
				if (Device.RuntimePlatform == Device.iOS)
					return iOS;
				if (Device.RuntimePlatform == Device.Android)
					return android;
				return 0d;
			}
		}
    }
}
