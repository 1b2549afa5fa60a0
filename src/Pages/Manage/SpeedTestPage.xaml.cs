/*
 * Code-behind for a speed test page that gives the page an iOS safe area and a light vertical
 * gradient, then listens for three FormsToolkit messages that drive its chart and progress bar.
 * Download strip-line messages replace the chart's marker line and may raise the y-axis ceiling,
 * graph-value messages reset that ceiling, and progress messages animate the linear bar. Once a
 * progress animation completes, the bar switches to indeterminate mode.
 */
using FormsToolkit;
using BrivoNex.CustomClasses;
using BrivoNex.Models.Manage;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using MessagingCenter = Xamarin.Forms.MessagingCenter;

namespace BrivoNex.Pages.Manage {
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public partial class SpeedTestPage : ContentPage {
        // Constructor
        public SpeedTestPage() {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            // Set background color of content pages
            XFGloss.ContentPageGloss.SetBackgroundGradient(this, new XFGloss.Gradient {
            Rotation = 0,
             Steps = new XFGloss.GradientStepCollection {
               new XFGloss.GradientStep(Color.FromHex("#F3F5F8"),0f),
               new XFGloss.GradientStep(Color.FromHex("#FAFAFA"),1f),
             }
            });

            // Update chart max y-axis
            FormsToolkit.MessagingService.Current.Subscribe<Syncfusion.SfChart.XForms.NumericalStripLine>("UpdateDownloadStripLine", (e, sfStripLine) => {
                try
                {
                    var stripLineCollection = StripNumericalAxis.StripLines;
                    if (stripLineCollection.Count > 0)
                    {
                        // Keeps the last strip line whose text contains "Download" and removes
                        // only that one, so a new download marker replaces the old one instead of
                        // stacking beside it.
                        int index = -1;
                        for (int i = 0; i < stripLineCollection.Count; i++)
                        {
                            if (stripLineCollection[i].Text.Contains("Download"))
                                index = i;
                        }
                        if (index > -1)
                            stripLineCollection.RemoveAt(index);
                    }

                    // Adds Strip Lines
                    stripLineCollection.Add(sfStripLine);

                    // The axis only grows here, when unset or when the new line's start comes
                    // within one unit of the top; for example, a start of 42 gives (42 + 7) / 10 =
                    // 4.9, rounded up to 5, so the maximum becomes 50.
                    if (StripNumericalAxis.Maximum == null || StripNumericalAxis.Maximum < (sfStripLine.Start + 1))
                        StripNumericalAxis.Maximum = Math.Ceiling((sfStripLine.Start + 7) / 10) * 10;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });

            FormsToolkit.MessagingService.Current.Subscribe<SpeedTestGraphValues>("UpdateSpeedTestGraphValues", (e, values) => {
                try
                {
                    // Unlike the strip-line handler, this sets the maximum unconditionally with
                    // the same add-7-and-round-up-to-ten rule, so the axis can also shrink.
                    StripNumericalAxis.Maximum = Math.Ceiling((values.MaxHeight + 7) / 10) * 10;
                }

                catch (Exception ex)
                {
                    throw ex;
                }
            });
            FormsToolkit.MessagingService.Current.Subscribe<SpeedTestProgressValues>("SetSpeedTestProgress", (e, values) => {
                try
                {
                    // The message's progress is converted to a double and applied with the
                    // animation duration and easing that the message carries.
                    double progress = Convert.ToDouble(values.Progress);
                    LinearProgressBar.SetProgress(progress, values.AnimationDuration, values.EasingEffect);

                }


                catch (Exception ex)
                {
                    throw ex;
                }
            });
        }

        void Handle_ProgressCompleted(object sender, Syncfusion.XForms.ProgressBar.ProgressValueEventArgs e) {
            // Switching to indeterminate after completion keeps the bar animating instead of
            // sitting at a fixed value.
            LinearProgressBar.IsIndeterminate = true;
        }
    }
}
