using System;

using Acr.UserDialogs;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using XFGloss;
using FormsToolkit;
using BrivoNex.Helpers;
using ButtonCircle.FormsPlugin.Abstractions;
using FFImageLoading.Forms;

namespace BrivoNex.Pages.Manage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupPage : ContentPage
    {
        public GroupPage()
        {
            InitializeComponent();

            var bkgrndGradient = new Gradient()
            {
                Rotation = 0,
                Steps = new GradientStepCollection()
                {
                    new GradientStep(Color.FromHex("#F3F5F8"), 0),
                    new GradientStep(Color.FromHex("#FAFAFA"), 0.9),
                    new GradientStep(Color.White, 0.95),
                    new GradientStep(Color.White, 1)
                }
            };
            // Gradient shows only where controls are transparent; steps run near-white to white.
            ContentPageGloss.SetBackgroundGradient(this, bkgrndGradient);

            // Setting is in seconds; disk-cached avatars expire after it.
            AvatarImage.CacheDuration = TimeSpan.FromSeconds(LocalSettings.ImageCachingDuration);
        }

        protected override void OnAppearing()
        {
            // Subscribed on each appearance and dropped on disappearance, so only a visible page
            // reloads its avatar and repeated visits leave no stacked handlers. The message has no
            // payload; the bound source is reloaded.
            MessagingService.Current.Subscribe("ReloadAvatar", (s) => 
            {
                AvatarImage.ReloadImage();
            });
        }

        protected override void OnDisappearing()
        {
            MessagingService.Current.Unsubscribe("ReloadAvatar");
        }
    }
}
