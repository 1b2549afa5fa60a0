/*
 * Configures a devices page with no navigation bar, an iOS safe area and a light gradient
 * background, and links its segmented status control to the rest of the app through messaging. An
 * incoming "SetAllDevicesFilter" string can change the selected segment, and each selection change
 * is broadcast as "DevicesFilterChanged" carrying the segment index.
 */
using FreshMvvm;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using XFGloss;
using FormsToolkit;
using BrivoNex.Renderers;

namespace BrivoNex.Pages.Manage
{
    public partial class AllDevicesPage : ContentPage
    {
        public AllDevicesPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            On<iOS>().SetUseSafeArea(true);

            // Gradient stops run from light grey at 0 through near-white at 0.9 to white from 0.95
            // to 1, with rotation 0.
            ContentPageGloss.SetBackgroundGradient(this, new Gradient
            {
                Steps = new GradientStepCollection
                {
                    new GradientStep(Color.FromHex("#E0E0E0"), 0f),
                    new GradientStep(Color.FromHex("#FAFAFA"), 0.9),
                    new GradientStep(Color.White, 0.95),
                    new GradientStep(Color.White, 1f),
                },
                Rotation = 0
            });

            // Only "online" is handled: it selects index 0 of the segmented control, which by the
            // XAML items list is "Connected". Any other filter string is ignored.
            MessagingService.Current.Subscribe<string>("SetAllDevicesFilter", (x, filter) =>
             {
                 if (filter != null)
                     switch (filter)
                     {
                         case "online":
                             OnlineStatusButtons.SelectedIndex = 0;
                             break;
                     }
             });
        }

        private void Handle_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // Only the numeric index is sent, so receivers must map it to a filter using the
            // control's item order.
            MessagingService.Current.SendMessage<int>("DevicesFilterChanged", e.Index);
        }
    }
}
