/*
 * Builds the whole speed test page in code: a loading spinner, a card with a circular gauge, run
 * controls, ping, download and upload readouts, a last-updated row, and a step-line history chart.
 * Every changing value and command comes from a string-path binding resolved against the page's
 * BindingContext. The page model must expose properties with exactly these names, or the bound
 * views silently keep their defaults. InitializeComponent assigns the chart and progress fields,
 * and CreateVerticalGradient serves it only to build chart colours.
 */
using System;
using System.Collections.Generic;
using FormsToolkit;
using Lottie.Forms;
using Plugin.Iconize;
using BrivoNex.PageModels.Manage;
using BrivoNex.Models;
using BrivoNex.Renderers;
using Syncfusion.SfChart.XForms;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Gauge = Syncfusion.SfGauge.XForms;

namespace BrivoNex.Pages.Manage
{
	public partial class SpeedTestPage : ContentPage
	{
		/// <summary>
		/// Lottie view for the loading animation; kept in a field so it can still be reached after
		/// the layout is built.
		/// </summary>
		AnimationView AnimationView;

		/// <summary>
		/// Progress bar shown while a test runs; its ProgressCompleted event is hooked once during
		/// layout construction.
		/// </summary>
		SfLinearProgressBar LinearProgressBar;

		/// <summary>
		/// History chart that holds the two step-line series and both axes declared below.
		/// </summary>
		SfChart ConnectionHistoryChart;

		CategoryAxis dateTimeAxis;

		NumericalAxis StripNumericalAxis;

		/// <summary>
		/// The download and upload series share one trackball template and X path but read separate
		/// item collections.
		/// </summary>
		StepLineSeries download_series;

		StepLineSeries upload_series;

		/// <summary>
		/// Gets the speed test view model bound to this page.
		/// </summary>
		public SpeedTestPageModel SpeedTestViewModel { get { return (SpeedTestPageModel)BindingContext; } }

		/// <summary>
		/// Builds the page layout.
		/// </summary>
		void InitializeComponent ()
		{
			// Resources is replaced with a new dictionary, so the trackball template must be added
			// here before the chart section reads it back by key; looking it up before this Add
			// would throw KeyNotFoundException.
			Resources = new ResourceDictionary ();
			Resources.Add ("trackballTemplate", CreateMeasurementTemplate ());
			// The stylesheet is loaded from an embedded resource in this page's assembly and
			// supplies the rules that StyleClass names such as WideRectangular select.
			Resources.Add (StyleSheet.FromResource ("style.css", typeof (SpeedTestPage).Assembly));

			// These casts throw if the application resources lack the key or hold a non-Color
			// value, so all three keys must exist before the page is built.
			var primary = (Color)Application.Current.Resources ["Primary"];
			var textColor = (Color)Application.Current.Resources ["TextColor"];
			var textColorSubtle = (Color)Application.Current.Resources ["TextColorSubtle"];

			// Loading spinner
			AnimationView = new AnimationView {
				Animation = "loading_animation3.json",
				AutoPlay = true,
				Loop = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			var loadingLayout = new StackLayout {
				WidthRequest = 300,
				HeightRequest = 300,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = { AnimationView }
			};
			// The spinner's visibility is separate from PageIsLoaded, so the model must switch
			// both flags or the spinner and the content can show at the same time.
			loadingLayout.SetBinding (VisualElement.IsVisibleProperty, "ShowLoadingSpinner");

			// Settings
			var settingsButton = new IconButton {
				FontSize = 25,
				Style = (Style)Application.Current.Resources ["transparentButton"],
				Text = "md-settings",
				TextColor = Color.FromHex ("#757575"),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			// Bound by name to a command on the model; if the model has no such property, tapping
			// the button does nothing.
			settingsButton.SetBinding (Button.CommandProperty, "OnSettingsClicked");
			var settingsLayout = new StackLayout {
				Margin = new Thickness (0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Children = { settingsButton }
			};

			// Gauge
			var speedScale = new Gauge.Scale {
				EnableAutoInterval = true,
				StartValue = 0
			};
			// The scale's maximum follows GaugeEndValue, and auto interval picks the tick spacing;
			// with an end value of 100, a needle value of 50 sits at half the sweep.
			speedScale.SetBinding (Gauge.Scale.EndValueProperty, "GaugeEndValue");
			var uploadRange = new Gauge.Range { StartValue = 0 };
			// Upload is drawn as a coloured band from 0 up to UploadNeedleValue rather than as a
			// pointer.
			uploadRange.SetBinding (Gauge.Range.EndValueProperty, "UploadNeedleValue");
			speedScale.Ranges.Add (uploadRange);
			var downloadNeedle = new Gauge.NeedlePointer ();
			// Download appears twice: the needle and the range pointer both bind
			// DownloadNeedleValue, so they always move together.
			downloadNeedle.SetBinding (Gauge.Pointer.ValueProperty, "DownloadNeedleValue");
			speedScale.Pointers.Add (downloadNeedle);
			var downloadRangePointer = new Gauge.RangePointer ();
			downloadRangePointer.SetBinding (Gauge.Pointer.ValueProperty, "DownloadNeedleValue");
			speedScale.Pointers.Add (downloadRangePointer);

			// The negative top margin pulls the gauge up into the empty space beside the settings
			// button.
			var speedGauge = new Gauge.SfCircularGauge {
				Margin = new Thickness (0, -30, 0, 0),
				WidthRequest = 200,
				HeightRequest = 200,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start
			};
			speedGauge.Headers.Add (new Gauge.Header {
				ForegroundColor = Color.Black,
				Text = "Speed Test",
				TextSize = 14
			});
			speedGauge.Scales.Add (speedScale);

			// Run speed test
			var runButton = new Button {
				Text = "Run Speed Test",
				StyleClass = new List<string> { "WideRectangular" },
				TextColor = primary,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			// The run button and the awaiting button depend on two separate flags, ShowSTButton
			// and HideSTButton; the model must keep them opposite, or both or neither appear.
			runButton.SetBinding (VisualElement.IsVisibleProperty, "ShowSTButton");
			runButton.SetBinding (Button.CommandProperty, "OnRunSpeedTestClicked");

			var awaitingButton = new Button {
				Text = "Awaiting Results ...",
				StyleClass = new List<string> { "WideRectangularDisabled" },
				IsEnabled = false,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			awaitingButton.SetBinding (VisualElement.IsVisibleProperty, "HideSTButton");

			LinearProgressBar = new SfLinearProgressBar {
				EasingEffect = EasingEffects.CubicOut,
				TrackColor = Color.FromHex ("#33514839"),
				ProgressColor = primary,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			LinearProgressBar.ProgressCompleted += Handle_ProgressCompleted;
			// The bar shares HideSTButton with the awaiting button, so the two appear and
			// disappear together.
			LinearProgressBar.SetBinding (VisualElement.IsVisibleProperty, "HideSTButton");
			var progressLayout = new StackLayout {
				HeightRequest = 20,
				WidthRequest = 300,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Children = { LinearProgressBar }
			};

			// Negative top and bottom margins tighten the gap between the gauge above and the
			// readout grid below.
			var runLayout = new StackLayout {
				Margin = new Thickness (0, -20, 0, -5),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { runButton, awaitingButton, progressLayout }
			};

			// Ping
			var pingIcon = new IconImage {
				WidthRequest = 15,
				HeightRequest = 15,
				Icon = "fas-exchange-alt",
				IconColor = textColorSubtle,
				IconSize = 15,
				HorizontalOptions = LayoutOptions.Center
			};
			var pingTitle = new Label {
				FontSize = 15,
				Text = "Ping",
				TextColor = textColor
			};
			var pingValue = new Label {
				FontSize = 30,
				TextColor = primary,
				HorizontalOptions = LayoutOptions.Center
			};
			// N0 formats with group separators and no decimals, so 23.6 shows as "24" and 1234.5
			// as "1,235" under an English culture.
			pingValue.SetBinding (Label.TextProperty, new Binding ("LatestLatency", stringFormat: "{0:N0}"));
			var pingUnit = new Label {
				FontSize = 15,
				Text = "ms",
				TextColor = textColor,
				VerticalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.Center
			};
			var pingLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = {
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						Children = { pingIcon, pingTitle }
					},
					pingValue,
					pingUnit
				}
			};

			// Download
			var downloadIcon = new IconImage {
				WidthRequest = 15,
				HeightRequest = 15,
				Icon = "fas-arrow-circle-down",
				IconColor = textColorSubtle,
				IconSize = 15,
				HorizontalOptions = LayoutOptions.Center
			};
			var downloadTitle = new Label {
				FontSize = 15,
				Text = "Download",
				TextColor = textColor
			};
			var downloadValue = new Label {
				FontSize = 35,
				TextColor = primary,
				HorizontalOptions = LayoutOptions.Center
			};
			// Same N0 format as ping, but a font size of 35 instead of 30 makes the middle column
			// stand out.
			downloadValue.SetBinding (Label.TextProperty, new Binding ("LatestDownload", stringFormat: "{0:N0}"));
			var downloadUnit = new Label {
				FontSize = 15,
				Text = "Mbps",
				TextColor = textColor,
				VerticalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.Center
			};
			var downloadLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = {
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						Children = { downloadIcon, downloadTitle }
					},
					downloadValue,
					downloadUnit
				}
			};

			// Upload
			var uploadIcon = new IconImage {
				WidthRequest = 15,
				HeightRequest = 15,
				Icon = "fas-arrow-circle-up",
				IconColor = textColorSubtle,
				IconSize = 15,
				HorizontalOptions = LayoutOptions.Center
			};
			var uploadTitle = new Label {
				FontSize = 15,
				Text = "Upload",
				TextColor = textColor
			};
			var uploadValue = new Label {
				FontSize = 30,
				TextColor = primary,
				HorizontalOptions = LayoutOptions.Center
			};
			uploadValue.SetBinding (Label.TextProperty, new Binding ("LatestUpload", stringFormat: "{0:N0}"));
			var uploadUnit = new Label {
				FontSize = 15,
				Text = "Mbps",
				TextColor = textColor,
				VerticalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.Center
			};
			var uploadLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = {
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						Children = { uploadIcon, uploadTitle }
					},
					uploadValue,
					uploadUnit
				}
			};

			// Results grid
			var speedGrid = new Grid {
				Margin = new Thickness (0),
				Padding = new Thickness (0, 15, 0, 0),
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Star }
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = new GridLength (1) },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = new GridLength (1) },
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
			// The tap recognizer covers the whole grid, so a tap anywhere on the three readouts or
			// the dividers runs OnOpenSpeedTest.
			var openSpeedTestTap = new TapGestureRecognizer ();
			openSpeedTestTap.SetBinding (TapGestureRecognizer.CommandProperty, "OnOpenSpeedTest");
			speedGrid.GestureRecognizers.Add (openSpeedTestTap);
			// Columns 0, 2 and 4 are star-sized and split the width equally; columns 1 and 3 are
			// one unit wide and hold the silver BoxView dividers.
			speedGrid.Children.Add (pingLayout, 0, 0);
			speedGrid.Children.Add (new BoxView { WidthRequest = 1, BackgroundColor = Color.Silver }, 1, 0);
			speedGrid.Children.Add (downloadLayout, 2, 0);
			speedGrid.Children.Add (new BoxView { WidthRequest = 1, BackgroundColor = Color.Silver }, 3, 0);
			speedGrid.Children.Add (uploadLayout, 4, 0);

			// Last updated and refresh
			var lastUpdatedLabel = new Label {
				FontSize = 10,
				HorizontalTextAlignment = TextAlignment.End,
				Text = "Last updated:",
				TextColor = textColorSubtle,
				VerticalTextAlignment = TextAlignment.Center
			};
			var latestTestTimeLabel = new Label {
				FontSize = 10,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = textColorSubtle,
				VerticalTextAlignment = TextAlignment.Center
			};
			// The time label and the in-progress label use opposite flags, so the model must keep
			// IsNotRunningSpeedTest and IsRunningSpeedTest in step or both texts overlap.
			latestTestTimeLabel.SetBinding (VisualElement.IsVisibleProperty, "IsNotRunningSpeedTest");
			// When LatestTestTime is a DateTime, "f" renders the full date with short time, such
			// as a weekday, month, day, year and hour:minute.
			latestTestTimeLabel.SetBinding (Label.TextProperty, new Binding ("LatestTestTime", stringFormat: "{0:f}"));
			var inProgressLabel = new Label {
				FontSize = 10,
				HorizontalTextAlignment = TextAlignment.Start,
				Text = "Speed test in progress",
				TextColor = textColorSubtle,
				VerticalTextAlignment = TextAlignment.Center
			};
			inProgressLabel.SetBinding (VisualElement.IsVisibleProperty, "IsRunningSpeedTest");
			var testTimeLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = { latestTestTimeLabel, inProgressLabel }
			};
			// The parent hides both labels when HasSpeedTests is false, leaving only "Last
			// updated:" and Refresh in the row.
			testTimeLayout.SetBinding (VisualElement.IsVisibleProperty, "HasSpeedTests");

			var refreshLabel = new Label {
				Margin = new Thickness (0),
				FontSize = 12,
				Text = "Refresh",
				TextColor = primary,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			var refreshIcon = new IconImage {
				Margin = new Thickness (0, 0, 3, 0),
				WidthRequest = 12,
				HeightRequest = 12,
				Icon = "fas-redo-alt",
				IconColor = primary,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var refreshLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = { refreshLabel, refreshIcon }
			};

			var updateLayout = new StackLayout {
				Margin = new Thickness (20, 20, 5, 5),
				HeightRequest = 20,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { lastUpdatedLabel, testTimeLayout, refreshLayout }
			};
			// The tap is attached to the whole row, so tapping the "Last updated" text or the time
			// also runs OnRefreshClicked, not only the Refresh label.
			var refreshTap = new TapGestureRecognizer ();
			refreshTap.SetBinding (TapGestureRecognizer.CommandProperty, "OnRefreshClicked");
			updateLayout.GestureRecognizers.Add (refreshTap);

			// The card stacks its rows in this order; the negative margins on the gauge and run
			// rows assume this sequence, so reordering Children changes the spacing.
			var speedTestFrame = new MaterialFrame {
				Margin = new Thickness (0),
				Padding = new Thickness (0, 4, 0, 0),
				CornerRadius = 0,
				Content = new StackLayout {
					Children = { settingsLayout, speedGauge, runLayout, speedGrid, updateLayout }
				}
			};

			// Connection history chart
			var trackballTemplate = (DataTemplate)Resources ["trackballTemplate"];

			// A CategoryAxis spaces points evenly by index, so tests days apart sit as close
			// together as tests minutes apart; "MMM d" labels them like "Mar 5".
			dateTimeAxis = new CategoryAxis {
				LabelStyle = new ChartAxisLabelStyle { LabelFormat = "MMM d" }
			};
			StripNumericalAxis = new NumericalAxis {
				Title = new ChartAxisTitle { Text = "Speed (Mbps)" }
			};

			// XBindingPath and YBindingPath are property names read from each item, so every item
			// in the bound collection needs MeasurementTime and Download.
			download_series = new StepLineSeries {
				Label = "Download",
				LegendIcon = ChartLegendIcon.Circle,
				TrackballLabelTemplate = trackballTemplate,
				XBindingPath = "MeasurementTime",
				YBindingPath = "Download"
			};
			download_series.SetBinding (ChartSeries.ItemsSourceProperty, "ConnectionHistoryDataDownload");

			upload_series = new StepLineSeries {
				Label = "Upload",
				LegendIcon = ChartLegendIcon.Circle,
				TrackballLabelTemplate = trackballTemplate,
				XBindingPath = "MeasurementTime",
				YBindingPath = "Upload"
			};
			// Upload reads its own collection, so the two series can hold different numbers of
			// points, and each category axis entry comes from whichever series supplies it.
			upload_series.SetBinding (ChartSeries.ItemsSourceProperty, "ConnectionHistoryDataUpload");

			ConnectionHistoryChart = new SfChart {
				IsEnabled = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				PrimaryAxis = dateTimeAxis,
				SecondaryAxis = StripNumericalAxis
			};
			ConnectionHistoryChart.Series.Add (download_series);
			ConnectionHistoryChart.Series.Add (upload_series);
			// Trackball labels float for every series at the touched position, and ShowLine false
			// hides the vertical guide; the behavior answers a long press, which the hint row
			// tells the user about.
			ConnectionHistoryChart.ChartBehaviors.Add (new ChartTrackballBehavior {
				LabelDisplayMode = TrackballLabelDisplayMode.FloatAllPoints,
				ShowLabel = true,
				ShowLine = false
			});
			ConnectionHistoryChart.Legend = new ChartLegend {
				IconHeight = 20,
				IconWidth = 20,
				IsIconVisible = true,
				LabelStyle = new ChartLegendLabelStyle {
					Margin = new Thickness (5),
					Font = Font.SystemFontOfSize (14, FontAttributes.Bold),
					TextColor = textColor
				}
			};

			// Five gradients are added in order, each built by CreateVerticalGradient with the
			// first colour at the bottom and the second at the top.
			var colorModel = new ChartColorModel { Palette = ChartColorPalette.TomatoSpectrum };
			colorModel.CustomGradientColors.Add (CreateVerticalGradient (Color.FromHex ("#383838"), Color.FromHex ("#4F4F4F")));
			colorModel.CustomGradientColors.Add (CreateVerticalGradient (Color.FromHex ("#2CB2AC"), Color.FromHex ("#259691")));
			colorModel.CustomGradientColors.Add (CreateVerticalGradient (Color.FromHex ("#FFE5AB"), Color.FromHex ("#FFD166")));
			colorModel.CustomGradientColors.Add (CreateVerticalGradient (Color.FromHex ("#E3A190"), Color.FromHex ("#CD5334")));
			colorModel.CustomGradientColors.Add (CreateVerticalGradient (Color.FromHex ("#F69AB0"), Color.FromHex ("#EF476F")));
			ConnectionHistoryChart.ColorModel = colorModel;

			// The chart area is fixed at 400 by 350 and aligned to Start, so it does not stretch
			// to fill wider screens.
			var chartLayout = new StackLayout {
				WidthRequest = 400,
				HeightRequest = 350,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Children = { ConnectionHistoryChart }
			};
			// The chart and the hint row both bind ShowChart, so the hint is only shown when there
			// is a chart to long-press.
			chartLayout.SetBinding (VisualElement.IsVisibleProperty, "ShowChart");

			// Hint
			var hintLayout = new StackLayout {
				Margin = new Thickness (15, 5, 15, 15),
				Orientation = StackOrientation.Horizontal,
				Children = {
					new Label {
						FontSize = 12,
						HorizontalTextAlignment = TextAlignment.Start,
						Text = "Hint:",
						TextColor = textColorSubtle,
						VerticalTextAlignment = TextAlignment.Center
					},
					new Label {
						FontSize = 10,
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.WordWrap,
						Text = "Long press the chart for more details",
						TextColor = textColorSubtle,
						VerticalTextAlignment = TextAlignment.Center
					}
				}
			};
			hintLayout.SetBinding (VisualElement.IsVisibleProperty, "ShowChart");

			var speedTestLayout = new StackLayout {
				Children = { speedTestFrame, chartLayout, hintLayout }
			};
			// speedTestLayout sits inside loadedLayout, so it is visible only when both
			// PageIsLoaded and ShowSpeedTestPage are true.
			speedTestLayout.SetBinding (VisualElement.IsVisibleProperty, "ShowSpeedTestPage");

			var loadedLayout = new StackLayout {
				Children = { speedTestLayout }
			};
			loadedLayout.SetBinding (VisualElement.IsVisibleProperty, "PageIsLoaded");

			// The ScrollView lets the card plus the 350-unit chart scroll on short screens; the
			// spinner and the content share one stack and are shown or hidden by their own flags.
			Content = new ScrollView {
				Content = new StackLayout {
					Children = { loadingLayout, loadedLayout }
				}
			};
		}

		/// <summary>
		/// Creates a bottom-to-top gradient for the chart series.
		/// </summary>
		/// <param name="bottom">Color at the bottom.</param>
		/// <param name="top">Color at the top.</param>
		static ChartGradientColor CreateVerticalGradient (Color bottom, Color top)
		{
			// Points are relative to the series bounds: (0.5, 1) is the bottom centre and (0.5, 0)
			// the top centre, so the gradient runs straight upward.
			var gradient = new ChartGradientColor {
				StartPoint = new Point (0.5, 1),
				EndPoint = new Point (0.5, 0)
			};
			// Offset 0 lies at StartPoint (the bottom) and offset 1 at EndPoint (the top); for
			// example, #2CB2AC and #259691 fade from #2CB2AC at the base to #259691 at the top.
			gradient.GradientStops.Add (new ChartGradientStop { Offset = 0, Color = bottom });
			gradient.GradientStops.Add (new ChartGradientStop { Offset = 1, Color = top });
			return gradient;
		}
	}
}
