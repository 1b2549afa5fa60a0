/*
 * Builds the view for one group on the dashboard: a fixed 90x90 stack holding a round cached
 * avatar above a small name label. The avatar and name come from bindings on the group item. A tap
 * goes to the GroupSelectedCommand of Home's binding context, with the group item passed as the
 * parameter. Each call returns a new view tree.
 */
using Xamarin.Forms;

namespace BrivoNex.Pages.Manage {
    
    
    /// <summary>
    /// DashboardPage
    /// </summary>
    public partial class DashboardPage : global::Xamarin.Forms.ContentPage, global::System.IDisposable {
        
        /// <summary>
        /// Builds the item shown for a group: a round avatar with the group's name below it.
        /// </summary>
        private global::Xamarin.Forms.View LoadGroupTemplate() {
            // The tap recognizer sits on the stack rather than the image, so a tap on the avatar
            // or on the name selects the group.
            var groupImageStack = new global::Xamarin.Forms.StackLayout {
                StyleId = "GroupImageStack",
                Padding = new global::Xamarin.Forms.Thickness(0d),
                WidthRequest = 90d,
                HeightRequest = 90d,
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center,
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center
            };
            
            var tap = new global::Xamarin.Forms.TapGestureRecognizer();
            // The command is looked up on Home's BindingContext, not on the item's context,
            // because the item's context is the group itself. If Home's context has no
            // GroupSelectedCommand, the binding leaves Command unset and a tap does nothing.
            tap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty,
                new global::Xamarin.Forms.Binding("BindingContext.GroupSelectedCommand", source: Home));
            // The path "." passes the whole bound group item as the command parameter.
            tap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, ".");
            groupImageStack.GestureRecognizers.Add(tap);
            
            // Both placeholders use the same local file, so a slow load and a failed load look the
            // same. Loaded avatars are cached in memory and on disk for 30 days.
            var groupImage = new global::FFImageLoading.Forms.CachedImage {
                StyleId = "GroupImage",
                WidthRequest = 70d,
                HeightRequest = 70d,
                Aspect = global::Xamarin.Forms.Aspect.AspectFill,
                CacheDuration = global::System.TimeSpan.FromDays(30),
                CacheType = global::FFImageLoading.Cache.CacheType.All,
                ErrorPlaceholder = global::Xamarin.Forms.ImageSource.FromFile("personGeneric.jpg"),
                LoadingPlaceholder = global::Xamarin.Forms.ImageSource.FromFile("personGeneric.jpg"),
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center,
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.End
            };
            groupImage.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty, "Styles.Avatar");
            // Crops the loaded image to a circle with a light grey ring.
            groupImage.Transformations.Add(new global::FFImageLoading.Transformations.CircleTransformation {
                BorderHexColor = "#EEEEEE",
                BorderSize = 25d
            });
            groupImageStack.Children.Add(groupImage);
            
            var nameLabel = new global::Xamarin.Forms.Label {
                FontSize = 8d,
                HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Center,
                LineBreakMode = global::Xamarin.Forms.LineBreakMode.TailTruncation,
                VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center,
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center,
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.Start
            };
            nameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Name");
            // A dynamic resource lets the text colour follow runtime changes to the "TextColor"
            // resource.
            nameLabel.SetDynamicResource(global::Xamarin.Forms.Label.TextColorProperty, "TextColor");
            groupImageStack.Children.Add(nameLabel);
            
            return groupImageStack;
        }
    }
}
