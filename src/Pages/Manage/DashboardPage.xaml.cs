/*
 * Builds the dashboard page and drives a live bandwidth chart from a one-second timer. While the
 * page is shown, it listens for a "StartTheBandwidthChart" message, which swaps in a fresh Timer
 * registered in the FreshIOC container. Each tick hops to the UI thread and slides the chart's
 * date-time axis, and every sixteenth tick asks for a bandwidth summary refresh instead. Hiding
 * the page stops and disposes the timer and drops the subscription.
 */
using FormsToolkit;
using FreshMvvm;
using Newtonsoft.Json;
using System;
using System.Threading;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfGauge.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using XFGloss;

namespace BrivoNex.Pages.Manage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : ContentPage, IDisposable
    {
        /// <summary>
        /// Counts UI-thread ticks since the last summary refresh, ranging from 0 to 15.
        /// </summary>
        int _ticks;
        int ticks
        {
            get { return _ticks; }
            set { if (_ticks == value) return; _ticks = value; OnPropertyChanged(); }
        }

        ChartZoomPanBehavior _zoomPan;
        ChartZoomPanBehavior zoomPan
        {
            get { return _zoomPan; }
            set { if (Equals(_zoomPan, value)) return; _zoomPan = value; OnPropertyChanged(); }
        }

        Timer _timer;
        Timer timer
        {
            get { return _timer; }
            set { if (Equals(_timer, value)) return; _timer = value; OnPropertyChanged(); }
        }

        Thread _myThread;
        Thread myThread
        {
            get { return _myThread; }
            set { if (Equals(_myThread, value)) return; _myThread = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Delay before the first tick and between later ticks, in milliseconds.
        /// </summary>
        private int TIME_INTERVAL_IN_MILLISECONDS = 1000;

        public DashboardPage()
        {
            InitializeComponent();
            HomeGroupsListView.ItemTemplate = new DataTemplate(LoadGroupTemplate);
            HomeGroupsListView.FooterTemplate = AddGroupTemplate;

            ticks = 0;
            // Restricts chart zooming to the horizontal axis.
            zoomPan = new ChartZoomPanBehavior()
            {
                ZoomMode = ZoomMode.X
            };

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            On<iOS>().SetUseSafeArea(true);

            ContentPageGloss.SetBackgroundGradient(this, new Gradient
            {
                Rotation = 0,
                Steps = new GradientStepCollection {
                    new GradientStep(Color.FromHex("#F3F5F8"),0.0),
                    new GradientStep(Color.FromHex("#FAFAFA"),0.9),
                    new GradientStep(Color.White,0.95),
                    new GradientStep(Color.White,1.0)

                }
            });
        }

        private void TimerTick(object obj)
        {
            try
            {
                // Timer callbacks run on a thread-pool thread, so the axis and counter updates are
                // marshalled to the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // With ticks at 0 through 14, each tick slides the axis and increments the
                    // counter; at 15 it resets and refreshes instead. That gives one refresh per
                    // 16 ticks, about every 16 seconds at 1000 ms.
                    if (ticks < 15)
                    {
                        // The window shows the ten minutes before now, leaving out the latest 15
                        // seconds.
                        dateTimeUsageAxis.Maximum = DateTime.Now.AddSeconds(-15);
                        dateTimeUsageAxis.Minimum = DateTime.Now.AddMinutes(-10);

                        ticks += 1;
                    }
                    else
                    {
                        ticks = 0;

                        MessagingService.Current.SendMessage("RefreshBandwidthSummary");
                    }
                    
                    try
                    {
                        // Re-arms the timer as one-shot with period -1, so the next tick is
                        // scheduled only after this UI work runs and callbacks cannot pile up.
                        // This throws if the timer was disposed in the meantime.
                        timer.Change(TIME_INTERVAL_IN_MILLISECONDS, -1);
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine("ERROR: TIMER WAS DISPOSED OF AND TRIED TO BE ACCESSED.");
                    }
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Error ticking off of timer thread.");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingService.Current.Subscribe("StartTheBandwidthChart", e =>
            {
                // Disposes the timer the container currently holds before registering a
                // replacement, so a repeated start message stops the previous timer first.
                FreshIOC.Container.Resolve<Timer>().Dispose();
                FreshIOC.Container.Register(new Timer(new TimerCallback(TimerTick), null, TIME_INTERVAL_IN_MILLISECONDS, TIME_INTERVAL_IN_MILLISECONDS));

                // Kept in the property so TimerTick and OnDisappearing act on this same instance.
                timer = FreshIOC.Container.Resolve<Timer>();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                if (timer != null)
                {
                    // Stops further callbacks before the timer is disposed.
                    timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    timer.Dispose();
                    timer = null;
                }
            } catch(Exception e)
            {
                Console.WriteLine("Error disposing of timer thread.");
            }

            // Without this, a later start message could restart the timer while the page is
            // hidden.
            MessagingService.Current.Unsubscribe("StartTheBandwidthChart");
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Follows the standard dispose pattern; disposedValue makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    timer?.Dispose();
                }

                disposedValue = true;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
