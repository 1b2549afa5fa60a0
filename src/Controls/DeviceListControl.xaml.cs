/*
 * Rebuilds this control's child views from a collection of collapsible device groups each time the
 * Groups bindable property gets a new value. Each group that has devices becomes a rounded Frame
 * holding a tappable header and, when the group is expanded, one tappable row per device. Taps go
 * to the CollapseGroupCommand and GroupedDeviceSelectedCommand bindings, which are resolved
 * against the inherited BindingContext. The control itself only reads IsCollapsed when it
 * rebuilds.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using IO.Swagger.Model;
using BrivoNex.Models.Manage;
using BrivoNex.Models.Manage.Dashboard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace BrivoNex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceListControl
    {
        protected const double DEVICE_BOX_HEIGHT = 50;

        /// <summary>
        /// The change callback fires only when a different value is assigned, so adding items to
        /// the same collection or flipping IsCollapsed in place does not redraw the list.
        /// </summary>
        public static BindableProperty GroupsProperty =
            BindableProperty.Create("Groups", typeof(Collection<CollapsableGroup>), typeof(DeviceListControl),
                propertyChanged: OnDevicesListChanged);

        public DeviceListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// All existing children are removed first, so a null or non-matching new value leaves the
        /// control empty.
        /// </summary>
        protected static void OnDevicesListChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is DeviceListControl listControl)
            {
                // The ToList snapshot is needed because removing items from Children while
                // enumerating it directly would modify the collection during iteration.
                foreach (View child in listControl.Children.ToList())
                {
                    listControl.Children.Remove(child);
                }

                listControl.HorizontalOptions = LayoutOptions.Fill;

                if (!(newvalue is Collection<CollapsableGroup> groups))
                {
                    return;
                }

                foreach (var entry in groups.Select((value, i) => new {value, i}))
                {
                    CollapsableGroup group = entry.value;
                    Color  walkingColor = Color.White;
                    // A group with zero devices gets no frame at all, not even its header.
                    if (group.Data.Devices.Count == 0)
                    {
                        continue;
                    }

                    // The TextColorDark, HeaderBackground, GroupBackgroundColor and TextColor keys
                    // must exist in the application resources and hold Color values, or the lookup
                    // or cast fails.
                    Label heading  = new Label {HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, TextColor = (Color) Application.Current.Resources["TextColorDark"], FontSize = 10, Text = group.Data.Name};
                    var groupHeader = new StackLayout {HorizontalOptions = LayoutOptions.Fill, BackgroundColor = (Color) Application.Current.Resources["HeaderBackground"], Orientation = StackOrientation.Horizontal, Padding = 5, Children = {heading}};
                    var collapseGesture = new TapGestureRecognizer();
                    collapseGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                        new Binding("CollapseGroupCommand"));
                    // The parameter is the group's Id, so the command handler must work out which
                    // group to toggle from that Id alone.
                    collapseGesture.CommandParameter = group.Data.Id;
                    groupHeader.GestureRecognizers.Add(collapseGesture);
                    StackLayout grouping = new StackLayout {BackgroundColor = (Color) Application.Current.Resources["GroupBackgroundColor"], Children = {groupHeader}};
                    // A collapsed group shows only its header row.
                    if (!group.IsCollapsed)
                    {
                        for (int j = 0; j < group.Data.Devices.Count; j++)
                        {
                            CommonGroupResponseDevices item = group.Data.Devices.ElementAt(j);
                            Label      text = new Label {HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, TextColor = (Color) Application.Current.Resources["TextColor"], FontSize = 10, Text = item.Name};
                            var deviceView = new StackLayout {HorizontalOptions = LayoutOptions.Fill, Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 5, 10, 5), Margin = new Thickness(15, 2), Children = {text}};
                            // The last row gets a bottom margin of 7 instead of 2. For example,
                            // with 3 devices the row where j == 2 gets the extra space above the
                            // frame's rounded bottom edge.
                            if (j == @group.Data.Devices.Count - 1)
                            {
                                deviceView.Margin = new Thickness(15, 2, 15, 7);
                            }

                            var tapGesture = new TapGestureRecognizer();
                            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                                new Binding("GroupedDeviceSelectedCommand"));
                            // The parameter carries both the device paired with its group and the
                            // row view itself, so the selection handler can reach the StackLayout
                            // that was tapped.
                            tapGesture.CommandParameter = new DisplayedDevice
                            {
                                Device = new DeviceWithGroup
                                {
                                    Group = group.Data,
                                    Data  = item
                                },
                                DeviceView = deviceView
                            };
                            deviceView.GestureRecognizers.Add(tapGesture);
                            deviceView.BackgroundColor = walkingColor;
                            grouping.Children.Add(deviceView);
                        }
                    }

                    // Padding 0 lets the header background reach the frame edges, and the vertical
                    // margin of 10 spaces the frames apart.
                    var frame = new Frame {Content = grouping, CornerRadius = 15, HasShadow = true, Margin = new Thickness(0, 10), Padding = 0};
                    try
                    {
                        listControl.Children.Add(frame);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public Collection<CollapsableGroup> Groups
        {
            get => (Collection<CollapsableGroup>) GetValue(GroupsProperty);
            set
            {
                // Assigning the same collection instance returns early, so no rebuild happens and
                // no change notification is raised.
                if (Equals(Groups, value))
                {
                    return;
                }
                SetValue(GroupsProperty, value);

                // With no argument, OnPropertyChanged reports the caller's name, Groups.
                OnPropertyChanged();
            }
        }
    }
}
