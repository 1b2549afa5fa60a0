/*
 * Builds the page's view tree in code: an upgrade prompt bound to ShowUpgradeNag, and a detail
 * area whose loading animation and device list are shown by the IsLoading and PageLoaded bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using FreshMvvm;
using System.Net.Http;
using IO.Swagger.Model;
using BrivoNex.PageModels.Manage;
using Microsoft.AppCenter.Crashes;
using DLToolkit.Forms.Controls;
using IO.Swagger.Client;
using Lottie.Forms;

namespace BrivoNex.Pages.Manage
{
	public partial class BandwidthPage : ContentPage
	{
		BandwidthPage Bandwidth;

		AnimationView UpgradeAnimationView;

		AnimationView AnimationView;

		SfListView listView;

		private void InitializeComponent()
		{
			var textColor = (Color)Application.Current.Resources["TextColor"];

			Bandwidth = this;
			// The rows find the page by this name to reach its BindingContext's OnDeviceSelected.
			var nameScope = new NameScope();
			NameScope.SetNameScope(this, nameScope);
			((INameScope)nameScope).RegisterName("Bandwidth", this);

			var rootLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Upgrade prompt shown to users without a Plus subscription
			var upgradeLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start
			};
			upgradeLayout.SetBinding(IsVisibleProperty, "ShowUpgradeNag");

			var upgradeContent = new StackLayout
			{
				Margin = new Thickness(15)
			};

			upgradeContent.Children.Add(new Label
			{
				FontSize = 30,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "More Bandwidth Details",
				TextColor = textColor
			});

			UpgradeAnimationView = new AnimationView
			{
				WidthRequest = 300,
				HeightRequest = 300,
				Animation = "graph_animation.json",
				AutoPlay = true,
				Loop = false,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			upgradeContent.Children.Add(UpgradeAnimationView);

			upgradeContent.Children.Add(new BoxView
			{
				HeightRequest = 10
			});

			upgradeContent.Children.Add(new Label
			{
				FontSize = 30,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "Upgrade to Plus",
				TextColor = textColor
			});

			upgradeContent.Children.Add(new Label
			{
				FontSize = 18,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "As a Plus subscriber you will be able to see more detailed bandwidth information on this page. View upload and download data usage per device, last hour, last day and last 3 days.",
				TextColor = textColor
			});

			upgradeLayout.Children.Add(upgradeContent);
			rootLayout.Children.Add(upgradeLayout);

			// Detailed bandwidth view
			var detailLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			detailLayout.SetBinding(IsVisibleProperty, "AllowDetailedView");

			var loadingLayout = new StackLayout
			{
				WidthRequest = 300,
				HeightRequest = 300,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			loadingLayout.SetBinding(IsVisibleProperty, "IsLoading");

			AnimationView = new AnimationView
			{
				Animation = "loading_animation3.json",
				AutoPlay = true,
				Loop = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			loadingLayout.Children.Add(AnimationView);
			detailLayout.Children.Add(loadingLayout);

			listView = new SfListView
			{
				SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
				ItemSize = 70,
				BackgroundColor = Color.Transparent,
				ItemSpacing = new Thickness(1, 0, 0, 0),
				Margin = new Thickness(0, -30, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HeaderSize = Device.RuntimePlatform == Device.iOS ? 370 : Device.RuntimePlatform == Device.Android ? 420 : 0
			};
			listView.SetBinding(IsVisibleProperty, "PageLoaded");
			listView.SetBinding(SfListView.ItemsSourceProperty, "CurrentDisplayList");

			listView.HeaderTemplate = new DataTemplate(new UsageItemTemplate
			{
				parentValues = new object[] { null, listView, detailLayout, rootLayout, this },
				root = this
			}.LoadDataTemplate);

			listView.ItemTemplate = new DataTemplate(new DeviceItemTemplate
			{
				parentValues = new object[] { null, listView, detailLayout, rootLayout, this },
				root = this
			}.LoadDataTemplate);

			detailLayout.Children.Add(listView);
			rootLayout.Children.Add(detailLayout);

			Content = rootLayout;
		}
	}
}
