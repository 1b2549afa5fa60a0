/*
 * Builds a vertical list of device cards inside this stack layout, and rebuilds it from scratch
 * whenever Devices, IsGrouped or ShowHidden changes, because all three properties share the
 * OnDevicesChanged callback. The callback parses the two string flags as booleans, clears the
 * children, then adds one framed row per device that is visible. Each row shows either the group
 * avatar and group name or a tablet icon coloured by connection state, followed by the device
 * name, a status line and a chevron. Tapping a row sends the device and its row view to a
 * DeviceSelectedCommand found through data binding. The static helpers at the end build a group
 * header label and event handlers for a group picker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using IO.Swagger.Model;
using Plugin.Iconize;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.Models.Manage.Dashboard;
using BrivoNex.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using StackLayout = Xamarin.Forms.StackLayout;

namespace BrivoNex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicesGridControl : StackLayout
    {
        /// <summary>
        /// Holds the list to render; null is the default, so no rows and no "No Devices"
        /// placeholder appear until a collection is assigned.
        /// </summary>
        public static BindableProperty DevicesProperty =
            BindableProperty.Create(nameof(Devices), typeof(Collection<DeviceWithGroup>), typeof(DevicesGridControl),
                null, BindingMode.OneWay, null, OnDevicesChanged);

        /// <summary>
        /// Holds a string flag read with bool.TryParse, so only "true" in any letter case turns
        /// grouping on; null or any other text means false. With OneWayToSource, the control's own
        /// value is written to the bound source.
        /// </summary>
        public static BindableProperty IsGroupedProperty =
            BindableProperty.Create(nameof(IsGrouped), typeof(string), typeof(DevicesGridControl),
                null, BindingMode.OneWayToSource, null, OnDevicesChanged);

        /// <summary>
        /// Holds a string flag parsed like IsGrouped: when it is true, devices whose Show flag is
        /// false are listed too.
        /// </summary>
        public static BindableProperty ShowHiddenProperty =
            BindableProperty.Create(nameof(ShowHidden), typeof(string), typeof(DevicesGridControl),
                null, BindingMode.OneWayToSource, null, OnDevicesChanged);

        /// <summary>
        /// Sets the shared height for each row, its spacers, the avatar image and the chevron
        /// width.
        /// </summary>
        protected const double DEVICE_BOX_HEIGHT = 40;

        public DevicesGridControl()
        {
            InitializeComponent();
        }

        public Collection<DeviceWithGroup> Devices
        {
            get { return (Collection<DeviceWithGroup>) GetValue(DevicesProperty); }
            set
            {
                // Collection<T> does not override Equals, so this compares references: assigning
                // the same instance after changing its contents returns here and does not rebuild
                // the rows.
                if (object.Equals(Devices, value))
                    return;

                SetValue(DevicesProperty, value);
                OnPropertyChanged(nameof(Devices));
            }
        }

        public string IsGrouped
        {
            get { return (string) GetValue(IsGroupedProperty); }
            set
            {
                // The ordinal compare is case-sensitive, so changing "true" to "True" still sets
                // the value and rebuilds the rows, even though both parse to the same flag.
                if (string.Equals(IsGrouped, value, StringComparison.Ordinal))
                    return;

                SetValue(IsGroupedProperty, value);
                OnPropertyChanged(nameof(IsGrouped));
            }
        }

        public string ShowHidden
        {
            get { return (string) GetValue(ShowHiddenProperty); }
            set
            {
                if (string.Equals(ShowHidden, value, StringComparison.Ordinal))
                    return;

                SetValue(ShowHiddenProperty, value);
                OnPropertyChanged(nameof(ShowHidden));
            }
        }

        /// <summary>
        /// Serves as the change callback for all three bindable properties and ignores oldvalue and
        /// newvalue. It reads the current state from the control itself and rebuilds every child.
        /// </summary>
        protected static void OnDevicesChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is DevicesGridControl devicesGridControl)
            {
                var isGrouped = false;
                // If parsing fails, isGrouped stays false; for example "1" or "yes" count as not
                // grouped.
                bool.TryParse(devicesGridControl.IsGrouped, out isGrouped);

                var showHidden = false;
                bool.TryParse(devicesGridControl.ShowHidden, out showHidden);

                devicesGridControl.HorizontalOptions = LayoutOptions.Fill;
                // Clearing first stops each rebuild from appending a second copy of every row.
                devicesGridControl.Children.Clear();

                // The list is read from the control, as IsGrouped and ShowHidden changes pass their
                // string here as newvalue.
                if (devicesGridControl.Devices is Collection<DeviceWithGroup> devices)
                {
                    // Goes through devices in collection order; each device that passes the
                    // visibility test below becomes one card.
                    foreach (var tuple in devices.Select((value, i) => new {Value = value, Index = i}))
                    {
                        var device = tuple.Value;
                        var group = device.Group;

                        // With ShowHidden off, Tools.ParseBool on the device's Show value alone
                        // decides whether a card is built.
                        if (showHidden || Tools.ParseBool(device.Data.Show))
                        {
                            // Two 5-unit spacers frame the 60-wide indicator column, one on each
                            // side.
                            var spaceLeft = new BoxView
                            {
                                WidthRequest = 5,
                                HeightRequest = DEVICE_BOX_HEIGHT
                            };

                            var spaceRight = new BoxView
                            {
                                WidthRequest = 5,
                                HeightRequest = DEVICE_BOX_HEIGHT
                            };

                            // This FillAndExpand box takes up the leftover width and pushes the
                            // chevron, added later, to the right edge.
                            var lineBreak = new BoxView
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HeightRequest = DEVICE_BOX_HEIGHT
                            };

                            var deviceLabel = new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                TextColor = (Color) Application.Current.Resources["TextColor"],
                                FontSize = 16,
                                FontAttributes = FontAttributes.Bold,
                                VerticalTextAlignment = TextAlignment.Center,
                                Text = device.Data.Name,
                                LineBreakMode = LineBreakMode.TailTruncation
                            };

                            StackLayout indicatorLayout;

                            // In grouped mode the indicator is the group's avatar with its name
                            // below it; otherwise it is a device icon coloured by connection
                            // state.
                            if (isGrouped)
                            {
                                // The negative top margin pulls the small group name up under the
                                // avatar; on iOS it is reduced to -5 instead of -10.
                                var groupLabel = new Label()
                                {
                                    TextColor = (Color) Application.Current.Resources["TextColor"],
                                    Text = group.Name,
                                    FontSize = 8,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Start,
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    Margin = new Thickness(0, -10, 0, 0)
                                };

                                if (Device.RuntimePlatform == "iOS")
                                    groupLabel.Margin = new Thickness(0, -5, 0, 0);

                                // group and group.Styles must not be null here; an empty or null
                                // avatar falls back to the bundled generic image.
                                var avatar = !String.IsNullOrEmpty(group.Styles.Avatar)
                                    ? group.Styles.Avatar
                                    : "personGeneric.jpg";

                                // Crops the avatar to a circle with a light border, sized
                                // DEVICE_BOX_HEIGHT square.
                                var circleTransformation = new List<ITransformation>
                                {
                                    new CircleTransformation
                                    {
                                        BorderHexColor = "#EEEEEE",
                                        BorderSize = 25
                                    }
                                };

                                // categorize icon with icon above group
                                var indicator = new CachedImage
                                {
                                    HeightRequest = DEVICE_BOX_HEIGHT,
                                    WidthRequest = DEVICE_BOX_HEIGHT,
                                    CacheDuration =
                                        TimeSpan.FromSeconds(LocalSettings.ImageCachingDuration),
                                    CacheType = FFImageLoading.Cache.CacheType.Disk,
                                    Aspect = Aspect.AspectFit,
                                    HorizontalOptions = LayoutOptions.Center,
                                    Transformations = circleTransformation,
                                    Source = avatar,
                                };

                                var layout = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    VerticalOptions = LayoutOptions.Start,
                                    Children = {indicator}
                                };

                                // The fixed width of 60 keeps the name column aligned, whether the
                                // indicator is an avatar or an icon.
                                indicatorLayout = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    WidthRequest = 60,
                                    Padding = new Thickness(0, 0, 0, 0),
                                    Children = {layout, groupLabel}
                                };
                            }
                            else
                            {
                                var indicator = new IconImage
                                {
                                    WidthRequest = 30,
                                    HeightRequest = 30,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    IconColor = (Color) Application.Current.Resources["TextColor"],
                                    Icon = "fas-tablet-alt", // device icon
                                };

                                // Connected is read with .Value, so a null value throws
                                // InvalidOperationException; both the icon and the status line
                                // below depend on it.
                                if (device.Data.Connected.Value)
                                    indicator.IconColor = (Color) Application.Current.Resources["OnlineColor"];
                                else
                                    indicator.IconColor = (Color) Application.Current.Resources["OfflineColor"];

                                indicatorLayout = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    WidthRequest = 60,
                                    Padding = new Thickness(0, 0, 0, 0),
                                    Children = {indicator}
                                };
                            }

                            // Starts as "offline" in the offline colour; the checks below may
                            // overwrite the text and colour.
                            var statusLabel = new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Start,
                                TextColor = (Color) Application.Current.Resources["OfflineColor"],
                                FontSize = 11,
                                VerticalTextAlignment = TextAlignment.Center,
                                Text = "offline",
                                LineBreakMode = LineBreakMode.TailTruncation
                            };

                            // The order matters: the connection state is set first, then a
                            // disabled device overrides it. For example Connected=true,
                            // ConnectedMobile=false, Enabled=false gives "internet paused
                            // manually" in the alert colour, not "connected".
                            if (device.Data.Connected.Value)
                            {
                                statusLabel.TextColor = (Color) Application.Current.Resources["OnlineColor"];

                                // ConnectedMobile is only read when the device is connected, so a
                                // null value there matters only in that case.
                                if (device.Data.ConnectedMobile.Value)
                                    statusLabel.Text = "connected via app";
                                else
                                    statusLabel.Text = "connected";
                            }

                            // Enabled is read with .Value on every shown device, so it must not be
                            // null.
                            if (!device.Data.Enabled.Value)
                            {
                                statusLabel.Text = "internet paused manually";
                                statusLabel.TextColor = (Color) Application.Current.Resources["DeviceStatusAlertColor"];
                            }

                            var nameAndStatusLayout = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                Orientation = StackOrientation.Vertical,
                                Padding = 2,
                                Children = {deviceLabel, statusLabel}
                            };

                            // The chevron is 50 high inside a row of height 40; its top margin of
                            // 5 shifts it down.
                            var selectedIndicator = new IconImage
                            {
                                HorizontalOptions = LayoutOptions.End,
                                VerticalOptions = LayoutOptions.Center,
                                Icon = "fas-angle-right",
                                IconColor = Color.Black,
                                IconSize = 20,
                                HeightRequest = 50,
                                WidthRequest = DEVICE_BOX_HEIGHT,
                                Margin = new Thickness(0, 5, 0, 0)
                            };

                            // Children run left to right as spacer, indicator, spacer, name and
                            // status, then the expanding filler.
                            var rowGrid = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = DEVICE_BOX_HEIGHT,
                                Orientation = StackOrientation.Horizontal,
                                Padding = new Thickness(0, 5, 0, 10),
                                Children = {spaceLeft, indicatorLayout, spaceRight, nameAndStatusLayout, lineBreak}
                            };

                            // Added after the filler so the chevron sits last, at the far right of
                            // the row.
                            rowGrid.Children.Add(selectedIndicator);

                            var deviceTapGestureRecognizer = new TapGestureRecognizer();
                            // The binding has no Source, so it resolves DeviceSelectedCommand
                            // against the binding context the row inherits from this control's
                            // ancestors. Without that command on the context, taps do nothing.
                            deviceTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                                new Binding() {Path = "DeviceSelectedCommand"});

                            // Passes both the device and its row view, so the command can act on
                            // the data and on the view that was tapped.
                            deviceTapGestureRecognizer.CommandParameter =
                                new DisplayedDevice() {Device = device, DeviceView = rowGrid};

                            rowGrid.GestureRecognizers.Add(deviceTapGestureRecognizer);

                            // Wraps each row in a card, with a vertical margin of 5 between cards.
                            var innerStack = new MaterialFrame
                            {
                                Content = rowGrid,
                                Padding = 3,
                                Margin = new Thickness(0, 5)
                            };

                            devicesGridControl.Children.Add(innerStack);
                        }
                    }

                    // The placeholder appears only when the collection is empty. If every device
                    // is hidden because Show is false, Count is not zero and the list stays blank.
                    if (devices.Count == 0)
                    {
                        var rowGrid = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                            HeightRequest = DEVICE_BOX_HEIGHT,
                            Padding = 10
                        };

                        var label = new Label
                        {
                            TextColor = (Color) Application.Current.Resources["TextColor"],
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            Text = "No Devices"
                        };

                        rowGrid.Children.Add(label);
                        devicesGridControl.Children.Add(rowGrid);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a left-aligned, size 18 label with the device's group name; device.Group must
        /// not be null.
        /// </summary>
        static View _CreateGroupHeader(DeviceWithGroup device)
        {
            return new Label
            {
                TextColor = (Color) Application.Current.Resources["TextColor"],
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = device.Group.Name
            };
        }

        /// <summary>
        /// Gives back a handler that focuses the given picker, which opens its list of choices; the
        /// sender and arguments are ignored.
        /// </summary>
        static EventHandler HandleGroupTapped(Picker groupPicker)
        {
            return (sender, e) => { groupPicker.Focus(); };
        }

        /// <summary>
        /// Gives back a handler that moves the captured device to the chosen group. A null
        /// selection is ignored, and a selected item that is not a CommonGroupResponse throws
        /// InvalidCastException when it is cast.
        /// </summary>
        static EventHandler<SelectedItemChangedEventArgs> HandleNewGroupSelected(DeviceWithGroup device)
        {
            return (sender, e) =>
            {
                if (e.SelectedItem != null)
                {
                    device.ChangeGroup((CommonGroupResponse) e.SelectedItem);
                }
            };
        }
    }
}
