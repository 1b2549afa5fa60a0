/*
 * Builds a horizontal row of tappable group tiles from a bound collection of groups. When the
 * Groups property gets a new collection, the change callback empties the layout and adds one tile
 * per group from Render. Each tile shows a circular cached avatar above a bold, truncated name.
 * Tapping a tile runs the GroupSelectedCommand found through the control's binding context, with
 * that group as the parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Cache;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using IO.Swagger.Model;
using BrivoNex.Converters;
using BrivoNex.Helpers;
using BrivoNex.Models;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace BrivoNex.Controls
{
    public partial class GroupsGridControl : StackLayout
    {
        /// <summary>
        /// Width of each tile and height of the whole row. The row's height is fixed to the tile
        /// height, so tiles never wrap onto a second line.
        /// </summary>
        protected const double GROUP_BOX_WIDTH = 90;
        protected const double GROUP_BOX_HEIGHT = 110;

        public GroupsGridControl()
        {
            InitializeComponent();

            // Tiles are laid out side by side. Clipping cuts off tiles that run past the control's
            // width instead of letting them draw outside it.
            this.Orientation = StackOrientation.Horizontal;
            this.HeightRequest = GROUP_BOX_HEIGHT;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.IsClippedToBounds = true;
        }

        /// <summary>
        /// One-way bindable collection of groups. OnGroupsChanged rebuilds the children whenever a
        /// different collection is assigned.
        /// </summary>
        public static BindableProperty GroupsProperty = BindableProperty.Create(
            propertyName: "Groups",
            returnType: typeof(Collection<CommonGroupResponse>),
            declaringType: typeof(GroupsGridControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnGroupsChanged);

        public Collection<CommonGroupResponse> Groups
        {
            get => (Collection<CommonGroupResponse>)GetValue(GroupsProperty);
            set
            {
                // Assigning the same collection again returns early, so the tiles are not rebuilt
                // and no change notice is raised.
                if (Equals(Groups, value))
                {
                    return;
                }
                SetValue(GroupsProperty, value);
                OnPropertyChanged();
            }
        }

        public static void ClearChildren(GroupsGridControl control)
        {
            // clear
            control.Children.Clear();
        }

        /// <summary>
        /// Rebuilds all tiles from the new collection; nothing is updated in place, and changes
        /// made inside the same collection are not seen.
        /// </summary>
        static void OnGroupsChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (!(bindable is GroupsGridControl control)) return;

            // A null value, or a value of another type, leaves the current tiles untouched. An
            // empty collection clears them and adds nothing.
            if (newvalue is Collection<CommonGroupResponse> groups)
            {
                //out with the old
                if (control.Children.Count > 0) ClearChildren(control);

                // Measure and layout are invalidated only when tiles were added, so the row
                // resizes to fit the new children.
                if (groups.Count > 0)
                {
                    // in with the new
                    foreach (var member in Render(groups))
                        control.Children.Add(member);

                    // re-render
                    control.InvalidateMeasure();
                    control.InvalidateLayout();
                }
            }
        }

        /// <summary>
        /// Returns one StackLayout per group, in collection order. The tiles are not attached to
        /// any parent, so the caller must add them.
        /// </summary>
        public static List<StackLayout> Render(Collection<CommonGroupResponse> groups)
        {
            List<StackLayout> _list = new List<StackLayout>();

            foreach (var item in groups.Select((value, i) => new { i, value }))
            {
                var group = item.value;

                #region Dynamic Styles
                
                // The indexer needs this key in the application resources; a missing key throws
                // instead of falling back to a default colour.
                var label_txt_color = (Color) Application.Current.Resources["DashboardTextColorLight"];

                #endregion

                #region Left inner cell

                var lbl = new Label
                {
                    TextColor = label_txt_color,
                    Text = group.Name,
                    FontSize = 11,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                #endregion

                #region Right inner cell

                string _path; 

                // Uses the bundled generic image when the group's avatar is null or an empty
                // string.
                if (!string.IsNullOrEmpty(group.Styles.Avatar))
                    _path = group.Styles.Avatar;
                else
                    _path = "personGeneric.jpg";

                // Crops the avatar to a circle with a border before it is shown at 80 by 80.
                var _trans = new List<ITransformation> { new CircleTransformation(25, "#EEEEEE") };

                // CacheType.All keeps the image in both the memory cache and the disk cache, for
                // the number of seconds set in LocalSettings.
                var image = new FFImageLoading.Forms.CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    CacheDuration = TimeSpan.FromSeconds(LocalSettings.ImageCachingDuration),
                    CacheType = CacheType.All,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    Transformations = _trans,
                    Source = _path
                };

                #endregion

                #region left side Stack

                var image_grid = new StackLayout
                {
                    Children = { image },
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };
            

                #endregion               

                var innerStack = new StackLayout
                {
                    Children = { image_grid, lbl },
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = GROUP_BOX_WIDTH
                };

                // iOS gets less left and right padding than other platforms. Android, for example,
                // gets 5 on the left and 15 on the right.
                if (Device.RuntimePlatform == "iOS")
                {
                    innerStack.Padding = new Thickness(2, 5, 5, 5);
                }
                else
                {
                    innerStack.Padding = new Thickness(5, 5, 15, 5);
                }

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The command binding has no source of its own. It resolves once the tile inherits
                // a binding context, normally the page model bound to this control.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "GroupSelectedCommand");
                // Passes the tapped group to the command so the handler knows which tile was
                // chosen.
                tapGestureRecognizer.CommandParameter = group;
                innerStack.GestureRecognizers.Add(tapGestureRecognizer);

                _list.Add(innerStack);
            }

            return _list;
        }
    }
}
