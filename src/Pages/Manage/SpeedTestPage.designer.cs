using Plugin.Iconize;
using Xamarin.Forms;

namespace BrivoNex.Pages.Manage
{
	public partial class SpeedTestPage
	{
		private static DataTemplate CreateMeasurementTemplate()
		{
			return new DataTemplate(() =>
			{
				var itemLayout = new StackLayout
				{
					Padding = new Thickness(5),
					Orientation = StackOrientation.Horizontal
				};

				var downloadLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical
				};
				downloadLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDownload"));

				var downloadIcon = new IconImage
				{
					WidthRequest = 16,
					HeightRequest = 16,
					HorizontalOptions = LayoutOptions.Center
				};
				downloadIcon.SetValue(IconImage.IconProperty, "fas-arrow-circle-down");
				downloadIcon.SetValue(IconImage.IconColorProperty, Color.White);
				downloadIcon.SetValue(IconImage.IconSizeProperty, 17d);
				downloadLayout.Children.Add(downloadIcon);

				var downloadLabel = new Label
				{
					FontSize = 17,
					TextColor = Color.White,
					VerticalTextAlignment = TextAlignment.Center
				};
				downloadLabel.SetBinding(Label.TextProperty, new Binding("Download", stringFormat: "{0:F1} Mbps down"));
				downloadLayout.Children.Add(downloadLabel);

				itemLayout.Children.Add(downloadLayout);

				var uploadLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical
				};
				uploadLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUpload"));

				var uploadIcon = new IconImage
				{
					WidthRequest = 15,
					HeightRequest = 15,
					HorizontalOptions = LayoutOptions.Center
				};
				uploadIcon.SetValue(IconImage.IconProperty, "fas-arrow-circle-up");
				uploadIcon.SetValue(IconImage.IconColorProperty, Color.White);
				uploadIcon.SetValue(IconImage.IconSizeProperty, 15d);
				uploadLayout.Children.Add(uploadIcon);

				var uploadLabel = new Label
				{
					FontSize = 15,
					TextColor = Color.White,
					VerticalTextAlignment = TextAlignment.Center
				};
				uploadLabel.SetBinding(Label.TextProperty, new Binding("Upload", stringFormat: "{0:F1} Mbps up"));
				uploadLayout.Children.Add(uploadLabel);

				itemLayout.Children.Add(uploadLayout);

				var timeLabel = new Label
				{
					FontSize = 15,
					TextColor = Color.White,
					VerticalTextAlignment = TextAlignment.Center
				};
				timeLabel.SetBinding(Label.TextProperty, new Binding("MeasurementTime", stringFormat: "{0:MMM d yyyy h:mm tt}"));
				itemLayout.Children.Add(timeLabel);

				return itemLayout;
			});
		}
	}
}
