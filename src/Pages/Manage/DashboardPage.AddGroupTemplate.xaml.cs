/*
 * Builds a list-item template of a plus icon above a "New Group" label, both tinted with the app's
 * "Primary" color resource. Tapping the item runs the OnAddGroupClicked command from the item's
 * binding context.
 */
using System;

using Syncfusion.SfChart.XForms;
using Syncfusion.ListView.XForms;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FormsToolkit;

using Lottie.Forms;

using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Work;

using Plugin.Iconize;

using BrivoNex.Helpers;
using BrivoNex.Controls;
using BrivoNex.Models;

namespace BrivoNex.Pages.Manage {
    public partial class DashboardPage : ContentPage, IDisposable {
        /// <summary>
        /// Each read of this property returns a new DataTemplate, and its factory lambda runs once
        /// per realized item, so every item gets its own layout, gesture and views.
        /// </summary>
        private static DataTemplate AddGroupTemplate => new DataTemplate(() => {
            var layout = new StackLayout {
                Margin = new Thickness(0, 10, 0, 10),
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var tap = new TapGestureRecognizer();
            // The path resolves against the item's binding context, so if that object lacks
            // OnAddGroupClicked, taps do nothing.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "OnAddGroupClicked");
            layout.GestureRecognizers.Add(tap);

            // The lookup throws if "Primary" is missing, and the cast throws if its value is not a
            // Color.
            var primary = (Color)Application.Current.Resources["Primary"];

            layout.Children.Add(new IconImage {
                WidthRequest = 50,
                HeightRequest = 50,
                Icon = "fas-plus",
                IconColor = primary,
                IconSize = 30,
                HorizontalOptions = LayoutOptions.Center
            });

            layout.Children.Add(new Label {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "New Group",
                TextColor = primary,
                VerticalTextAlignment = TextAlignment.Center
            });

            return layout;
        });
    }
}
