/*
 * Builds, in code, the visual tree for one row of a device list: a tappable frame that holds a
 * group avatar with its name, the device label with an amount and a metric, and a trailing arrow
 * icon. LoadDataTemplate creates every element, wires its bindings, and returns the frame as the
 * row's root. Both helpers search the parentValues array in order. FindReference looks up named
 * elements in each parent's name scope, and FindStaticResource looks up keys in each parent's
 * Resources before falling back to the application's. parentValues must therefore be filled before
 * LoadDataTemplate runs.
 */
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Iconize;
using BrivoNex.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BrivoNex.Pages.Manage
{
	public partial class BandwidthPage : ContentPage
	{
		private sealed partial class DeviceItemTemplate
		{
			/// <summary>
			/// Ancestor objects that both lookup helpers search from front to back. The first match
			/// wins, so the order of the array decides precedence. A null array makes either helper
			/// throw as soon as it iterates.
			/// </summary>
			internal object[] parentValues;

			internal BandwidthPage root;

			/// <summary>
			/// Each call builds a fresh, unshared element tree, so every row gets its own controls.
			/// All bindings except the tap command resolve against the row's BindingContext once
			/// the returned frame is attached.
			/// </summary>
			internal object LoadDataTemplate()
			{
				TapGestureRecognizer tapGesture = new TapGestureRecognizer ();
				BoxView leftSpacer = new BoxView ();
				CircleTransformation circleTransformation = new CircleTransformation ();
				CachedImage groupImage = new CachedImage ();
				Label groupNameLabel = new Label ();
				StackLayout imageStack = new StackLayout ();
				BoxView middleSpacer = new BoxView ();
				Label deviceLabel = new Label ();
				Label amountLabel = new Label ();
				Label metricLabel = new Label ();
				StackLayout amountStack = new StackLayout ();
				StackLayout deviceStack = new StackLayout ();
				BoxView fillSpacer = new BoxView ();
				IconImage arrowIcon = new IconImage ();
				StackLayout rowStack = new StackLayout ();
				MaterialFrame frame = new MaterialFrame ();
				NameScope nameScope = new NameScope ();
				// The scope is attached to the frame, so the names registered below resolve from
				// the row's root and are kept apart from the page's own names.
				NameScope.SetNameScope (frame, nameScope);
				((INameScope)nameScope).RegisterName ("ImageStack", imageStack);
				// StyleId is filled with the registered name only when it is unset, so a value
				// assigned earlier is kept.
				if (imageStack.StyleId == null)
					imageStack.StyleId = "ImageStack";
				((INameScope)nameScope).RegisterName ("GroupImage", groupImage);
				if (groupImage.StyleId == null)
					groupImage.StyleId = "GroupImage";
				((INameScope)nameScope).RegisterName ("DeviceStack", deviceStack);
				if (deviceStack.StyleId == null)
					deviceStack.StyleId = "DeviceStack";
				frame.SetValue (View.MarginProperty, new Thickness (10d, 5d, 10d, 5d));
				frame.SetValue (Xamarin.Forms.Layout.PaddingProperty, new Thickness (6d));
				// The command comes from the element named "Bandwidth" rather than from the row
				// item, so a tap on any row calls the same OnDeviceSelected on that element's
				// BindingContext. The source is looked up only once, when the template is built.
				Binding onDeviceSelectedBinding = new Binding ("BindingContext.OnDeviceSelected", source: FindReference ("Bandwidth"));
				tapGesture.SetBinding (TapGestureRecognizer.CommandProperty, onDeviceSelectedBinding);
				// The path "." passes the row's own item as the command parameter, which tells the
				// handler which device was tapped.
				tapGesture.SetBinding (TapGestureRecognizer.CommandParameterProperty, ".");
				frame.GestureRecognizers.Add (tapGesture);
				rowStack.SetValue (StackLayout.OrientationProperty, StackOrientation.Horizontal);
				rowStack.SetValue (View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
				rowStack.SetValue (View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
				// The 70-unit-tall spacers set the row's minimum height. The image column inside
				// them is only 55 tall.
				leftSpacer.SetValue (VisualElement.WidthRequestProperty, 5d);
				leftSpacer.SetValue (VisualElement.HeightRequestProperty, 70d);
				rowStack.Children.Add (leftSpacer);
				imageStack.SetValue (Xamarin.Forms.Layout.PaddingProperty, new Thickness (0d));
				imageStack.SetValue (VisualElement.WidthRequestProperty, 60d);
				imageStack.SetValue (VisualElement.HeightRequestProperty, 55d);
				imageStack.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Start);
				imageStack.SetValue (View.VerticalOptionsProperty, LayoutOptions.Center);
				groupImage.SetValue (VisualElement.WidthRequestProperty, 35d);
				groupImage.SetValue (VisualElement.HeightRequestProperty, 35d);
				groupImage.SetValue (CachedImage.AspectProperty, Aspect.AspectFill);
				// The cache lifetime is 30 days (30 days, 0 hours, minutes, seconds and
				// milliseconds). The same placeholder image shows while loading and on error.
				groupImage.SetValue (CachedImage.CacheDurationProperty, new System.Nullable<System.TimeSpan> (new System.TimeSpan (30, 0, 0, 0, 0)));
				groupImage.SetValue (CachedImage.CacheTypeProperty, new System.Nullable<CacheType> (CacheType.All));
				groupImage.SetValue (CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString ("personGeneric.jpg"));
				groupImage.SetValue (CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString ("personGeneric.jpg"));
				groupImage.SetBinding (CachedImage.SourceProperty, "Device.Group.Styles.Avatar");
				groupImage.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Center);
				groupImage.SetValue (View.VerticalOptionsProperty, LayoutOptions.End);
				circleTransformation.BorderHexColor = "#EEEEEE";
				circleTransformation.BorderSize = 25d;
				groupImage.Transformations.Add (circleTransformation);
				imageStack.Children.Add (groupImage);
				// An 8-point truncated caption under the avatar. It is aligned to Start so it sits
				// against the image above it, which is aligned to End.
				groupNameLabel.SetValue (Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString ("8"));
				groupNameLabel.SetValue (Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString ("Center"));
				groupNameLabel.SetValue (Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
				groupNameLabel.SetBinding (Label.TextProperty, "Device.Group.Name");
				// The cast unboxes the resource, so this key must map to a Color value.
				groupNameLabel.TextColor = (Color)FindStaticResource ("TextColor");
				groupNameLabel.SetValue (Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString ("Center"));
				groupNameLabel.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Center);
				groupNameLabel.SetValue (View.VerticalOptionsProperty, LayoutOptions.Start);
				imageStack.Children.Add (groupNameLabel);
				rowStack.Children.Add (imageStack);
				middleSpacer.SetValue (VisualElement.WidthRequestProperty, 5d);
				middleSpacer.SetValue (VisualElement.HeightRequestProperty, 70d);
				rowStack.Children.Add (middleSpacer);
				deviceStack.SetValue (Xamarin.Forms.Layout.PaddingProperty, new Thickness (2d));
				deviceStack.SetValue (View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
				deviceStack.SetValue (View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
				deviceLabel.SetValue (Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString ("Bold"));
				deviceLabel.SetValue (Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString ("16"));
				deviceLabel.SetValue (Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
				// Label, DisplayAmount and Metric bind directly on the row item, unlike the avatar
				// and group name, which go through Device.Group.
				deviceLabel.SetBinding (Label.TextProperty, "Label");
				deviceLabel.TextColor = (Color)FindStaticResource ("TextColor");
				deviceLabel.SetValue (Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString ("Center"));
				deviceLabel.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Start);
				deviceLabel.SetValue (View.VerticalOptionsProperty, LayoutOptions.Center);
				deviceStack.Children.Add (deviceLabel);
				amountStack.SetValue (StackLayout.OrientationProperty, StackOrientation.Horizontal);
				amountStack.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Start);
				amountStack.SetValue (View.VerticalOptionsProperty, LayoutOptions.Start);
				amountLabel.SetValue (Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString ("11"));
				// The format keeps at most two decimals and drops trailing zeros: 12.345 shows as
				// 12.35, 3.50 as 3.5, and 3 as 3.
				amountLabel.SetBinding (Label.TextProperty, new Binding ("DisplayAmount", stringFormat: "{0:0.##}"));
				amountLabel.TextColor = (Color)FindStaticResource ("TextColorSubtle");
				amountStack.Children.Add (amountLabel);
				metricLabel.SetValue (Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString ("11"));
				metricLabel.SetBinding (Label.TextProperty, "Metric");
				metricLabel.TextColor = (Color)FindStaticResource ("TextColorSubtle");
				amountStack.Children.Add (metricLabel);
				deviceStack.Children.Add (amountStack);
				rowStack.Children.Add (deviceStack);
				fillSpacer.SetValue (VisualElement.HeightRequestProperty, 70d);
				// This spacer expands to fill the remaining width, which pushes the arrow icon to
				// the row's right edge.
				fillSpacer.SetValue (View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
				rowStack.Children.Add (fillSpacer);
				arrowIcon.SetValue (View.MarginProperty, new Thickness (0d, 0d, 10d, 0d));
				arrowIcon.SetValue (VisualElement.WidthRequestProperty, 20d);
				arrowIcon.SetValue (VisualElement.HeightRequestProperty, 20d);
				arrowIcon.SetValue (IconImage.IconProperty, "fas-angle-right");
				arrowIcon.SetValue (IconImage.IconColorProperty, Color.Black);
				arrowIcon.SetValue (View.HorizontalOptionsProperty, LayoutOptions.End);
				arrowIcon.SetValue (View.VerticalOptionsProperty, LayoutOptions.Center);
				rowStack.Children.Add (arrowIcon);
				frame.SetValue (ContentView.ContentProperty, rowStack);
				return frame;
			}

			/// <summary>
			/// Returns the first element registered under the name in any parent's name scope,
			/// scanning parentValues in order. Parents that are not BindableObjects, or that have
			/// no scope, are skipped. Null is returned when nothing matches.
			/// </summary>
			private object FindReference (string name)
			{
				foreach (var parent in parentValues) {
					var bindable = parent as BindableObject;
					var scope = bindable != null ? NameScope.GetNameScope (bindable) : null;
					var found = scope?.FindByName (name);
					if (found != null)
						return found;
				}
				return null;
			}

			/// <summary>
			/// Looks the key up in each VisualElement parent's Resources in array order and returns
			/// the first hit. A definition on an earlier parent therefore overrides later parents
			/// and the application.
			/// </summary>
			private object FindStaticResource (string key)
			{
				foreach (var parent in parentValues) {
					var element = parent as VisualElement;
					object value;
					if (element != null && element.Resources != null && element.Resources.TryGetValue (key, out value))
						return value;
				}
				// This is the fallback when no parent defines the key. ResourceDictionary's
				// indexer throws KeyNotFoundException if the application lacks the key too.
				return Application.Current.Resources [key];
			}
		}
	}
}
