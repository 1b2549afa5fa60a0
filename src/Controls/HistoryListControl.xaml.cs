/*
 * Renders a list of visit records as a hand-built stack of rows each time the bindable Visits
 * property is assigned a new value. OnVisitsChanged removes every child and rebuilds. For a
 * non-empty list it adds a date header from _CreateDateEntry before the first visit. It adds
 * another header whenever Tools.DateTimeIsBefore reports a break against the last header date, and
 * then one tappable row per visit, colored by its allowed, noise and suspicious flags. The loop
 * and _CreateDateEntry share the static _lastDate, so header decisions depend on the calls running
 * in list order; an empty list shows a single message instead.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IO.Swagger.Model;
using FFImageLoading.Forms;
using BrivoNex.CustomClasses;
using BrivoNex.Helpers;
using BrivoNex.Models;

namespace BrivoNex.Controls
{
	public partial class HistoryListControl : StackLayout
	{
		/// <summary>
		/// Used as the HeightRequest of both the outer row layout and the inner box, so changing it
		/// resizes every visit row.
		/// </summary>
		protected const double VISIT_BOX_HEIGHT = 25;
		/// <summary>
		/// Static, so one value is shared by every HistoryListControl instance; each rebuild writes
		/// it through the unconditional header for the first visit before the loop reads it.
		/// </summary>
		static DateTime _lastDate = new DateTime ();

		/// <summary>
		/// Rows are built only in OnVisitsChanged, so the UI reflects the list as it was when
		/// assigned; adding to or removing from that same List instance afterwards does not
		/// re-render anything.
		/// </summary>
		public static BindableProperty VisitsProperty = BindableProperty.Create (
			propertyName: "Visits",
			returnType: typeof(List<VisitsListResponseVisits>),
			declaringType: typeof(HistoryListControl),
			defaultValue: default(List<VisitsListResponseVisits>),
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnVisitsChanged
		);

		public List<VisitsListResponseVisits> Visits
		{
			get { return (List<VisitsListResponseVisits>) GetValue (VisitsProperty); }
			set
			{
				// List<T> compares by reference, so assigning the same instance, even after
				// mutating it, returns here with no rebuild; assign a new list to refresh the
				// rows.
				if (Equals (Visits, value))
					return;

				SetValue (VisitsProperty, value);
				OnPropertyChanged ("Visits");
			}
		}

		public HistoryListControl ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Static because BindableProperty change callbacks are static; the instance arrives as
		/// bindable.
		/// </summary>
		private static void OnVisitsChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			// A direct cast throws for any other type, so the null check below only guards against
			// a null bindable.
			var control = (HistoryListControl) bindable;

            if (control != null)
            {
                // Clearing comes before the type check, so a null Visits leaves the control empty
                // while keeping its previous background color.
                control.Children.Clear();

                control.Spacing = 1;

                // Null or any other type yields null here, and then no children are added.
                var visitCollection = newvalue as List<VisitsListResponseVisits>;

                if (visitCollection != null)
                {
                    if (visitCollection.Count > 0)
                    {
                        control.BackgroundColor = Color.FromHex("#f9f9f9");

                        // The first visit always gets a header, which also sets _lastDate before
                        // the loop starts comparing against it.
                        _CreateDateEntry(control, visitCollection[0]);

                        foreach (VisitsListResponseVisits visit in visitCollection)
                        {
                            // The comparison uses the date of the most recent header rather than
                            // the previous visit, so a new header appears only where
                            // Tools.DateTimeIsBefore reports a break relative to that header; the
                            // new header is labeled from this visit.
                            if (Tools.DateTimeIsBefore(_lastDate, visit.CreatedAt, 5))
                            {
                                _CreateDateEntry(control, visit);
                            }

                            // Noise visits get a fixed local icon instead of the site's favicon,
                            // so every noise row looks the same (HistoryVisit.FavIcon).
                            var favIcon = new HistoryVisit(visit).FavIcon;

                            // A 16x16 favicon, cached for 30 days and retried once after 250 ms if
                            // loading fails.
                            var whoisImage = new CachedImage
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                WidthRequest = 16,
                                HeightRequest = 16,
                                CacheDuration = TimeSpan.FromDays(30),
                                DownsampleToViewSize = true,
                                RetryCount = 1,
                                RetryDelay = 250,
                                Source = favIcon
                            };

                            var domainLabel = new Label
                            {
                                TextColor = (Color)Application.Current.Resources["TextColor"],
                                Text = visit.DomainName,
                                FontSize = 14,
                                IsVisible = false,
                                LineBreakMode = LineBreakMode.TailTruncation,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center
                            };

                            // EndAndExpand pushes the device name to the right edge, opposite the
                            // domain text.
                            var deviceLabel = new Label
                            {
                                TextColor = (Color)Application.Current.Resources["TextColorSubtle"],
                                Text = visit.DeviceName,
                                FontSize = 14,
                                LineBreakMode = LineBreakMode.TailTruncation,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center
                            };

                            // This is the domain text shown in the row, aligned left beside the
                            // device name.
                            var domainTimeLabel = new Label
                            {
                                TextColor = (Color)Application.Current.Resources["TextColor"],
                                Text = visit.DomainName,
                                FontSize = 14,
                                LineBreakMode = LineBreakMode.TailTruncation,
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Start
                            };

                            // The innermost horizontal row that pairs the domain on the left with
                            // the device on the right.
                            var domainTimeClientLayout = new StackLayout
                            {
                                BackgroundColor = Color.White,
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                HeightRequest = 20,
                                Children = {
                                    domainTimeLabel,
                                    deviceLabel
			                    }
                            };

                            // Wraps the text row with 5 units of padding inside the outer row.
                            var selectedBoxBackground = new StackLayout
                            {
                                BackgroundColor = Color.White,
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = VISIT_BOX_HEIGHT,
                                Padding = 5,
                                Children = {
                                    domainTimeClientLayout
                                }
                            };

                            // The outer row places the favicon before the text box and is the
                            // element that receives taps.
                            var outerStackLayout = new StackLayout
                            {
                                BackgroundColor = Color.White,
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = VISIT_BOX_HEIGHT,
                                Padding = new Thickness(5),
                                Children = {
                                    whoisImage,
                                    selectedBoxBackground
                                }
                            };

                            // The order of checks sets precedence. A visit with Allowed false and
                            // Noise true takes only the blocked colors, and a visit flagged both
                            // noise and suspicious takes only the noise colors.
                            if (!Tools.ParseBool(visit.Allowed))
                            {
                                // Every nested layer gets the same background so no white from an
                                // inner layout shows through.
                                domainTimeLabel.BackgroundColor = (Color)Application.Current.Resources["BlockedVisitBackgroundColor"];
                                selectedBoxBackground.BackgroundColor = (Color)Application.Current.Resources["BlockedVisitBackgroundColor"];
                                domainTimeClientLayout.BackgroundColor = (Color)Application.Current.Resources["BlockedVisitBackgroundColor"];
                                outerStackLayout.BackgroundColor = (Color)Application.Current.Resources["BlockedVisitBackgroundColor"];

                                deviceLabel.TextColor = (Color)Application.Current.Resources["BlockedVisitTextColor"];
                                domainTimeLabel.TextColor = (Color)Application.Current.Resources["BlockedVisitTextColor"];
                                domainLabel.TextColor = (Color)Application.Current.Resources["BlockedVisitTextColor"];
                                deviceLabel.TextColor = (Color)Application.Current.Resources["BlockedVisitTextColor"];
                            }
                            else if (Tools.ParseBool(visit.Noise))
                            {
                                domainTimeLabel.BackgroundColor = (Color)Application.Current.Resources["NoiseVisitBackgroundColor"];
                                domainTimeClientLayout.BackgroundColor = (Color)Application.Current.Resources["NoiseVisitBackgroundColor"];
                                selectedBoxBackground.BackgroundColor = (Color)Application.Current.Resources["NoiseVisitBackgroundColor"];
                                outerStackLayout.BackgroundColor = (Color)Application.Current.Resources["NoiseVisitBackgroundColor"];

                                domainTimeLabel.TextColor = (Color)Application.Current.Resources["NoiseVisitTextColor"];
                                domainLabel.TextColor = (Color)Application.Current.Resources["NoiseVisitTextColor"];
                                deviceLabel.TextColor = (Color)Application.Current.Resources["NoiseVisitTextColor"];
                            }
                            else if (Tools.ParseBool(visit.Suspicious))
                            {
                                // Suspicious visits change only text colors, so their background
                                // stays white.
                                domainTimeLabel.TextColor = (Color)Application.Current.Resources["SuspiciousVisitTextColor"];
                                domainLabel.TextColor = (Color)Application.Current.Resources["SuspiciousVisitTextColor"];
                                deviceLabel.TextColor = (Color)Application.Current.Resources["SuspiciousVisitTextColor"];
                            }

                            // The path is resolved against the binding context the recognizer
                            // inherits once its row is added to the control, so that context must
                            // expose VisitSelectedCommand; the tapped visit is passed as the
                            // parameter.
                            var tapImage = new TapGestureRecognizer();
                            tapImage.SetBinding(TapGestureRecognizer.CommandProperty, "VisitSelectedCommand");
                            tapImage.CommandParameter = visit;

                            outerStackLayout.GestureRecognizers.Add(tapImage);
                            // Rows are appended in list order, with headers added between them, so
                            // the display order matches the list order.
                            control.Children.Add(outerStackLayout);
                        }
                    }
                    else
                    {
                        // An empty list gets a white background, unlike the grey one used when
                        // there are rows.
                        control.BackgroundColor = Color.White;

                        Label noHistoryLabel = new Label
                        {
                            TextColor = (Color)Application.Current.Resources["TextColor"],
                            Text = "No history to show.",
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center
                        };

                        StackLayout centeredHorizontalLayout = new StackLayout
                        {
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Padding = 5,
                            Children = {
                                noHistoryLabel
                            }
                        };

                        // The message is the only child, centered in the control.
                        control.Children.Add(centeredHorizontalLayout);
                    }
                }
            }
        }

		/// <summary>
		/// Appends a header row showing the date and time of the given visit and records that date
		/// for the next break comparison.
		/// </summary>
		private static void _CreateDateEntry(HistoryListControl control, VisitsListResponseVisits visit)
		{
			var historyVisit = new HistoryVisit (visit);
			// This must be set for every header, because the loop compares later visits against
			// the most recent header's date.
			_lastDate = historyVisit.Date;

			string dateString = historyVisit.DateString;
			string timeString = historyVisit.TimeString;

			var historyDateLabel = new Label {
				Text = dateString,
				Style = (Style) Application.Current.Resources ["HistoryDateLabel"],
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};

			// The expanding BoxView takes the free width between the labels, which pushes the time
			// label to the right end.
			var boxView = new Xamarin.Forms.BoxView { 
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var historyTimeLabel = new Label {
				Style = (Style) Application.Current.Resources ["HistoryDateLabel"],
				Text = timeString,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center
			};

			// The background matches the grey that OnVisitsChanged gives a non-empty list, so
			// headers blend into it; 8 units of top and bottom padding surround the 20-unit height
			// request.
			var dateStackLayout = new StackLayout {
				BackgroundColor = Color.FromHex("#f9f9f9"),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				HeightRequest = 20,
				Padding = new Thickness(0, 8, 0, 8),
				Children = {
					historyDateLabel,
					boxView,
					historyTimeLabel
				}
			};

			// The header is appended at the current end, so it has to be called right before the
			// first row it labels.
			control.Children.Add (dateStackLayout);
		}
	}
}
