/*
 * Drives a network speed test page that shows needle gauges for the latest download and upload, a
 * latency value, a history chart, and a button that asks the server to run a new test. Init queues
 * _InitPage on the thread pool. It loads the cached user, the perf test settings and the account,
 * then calls _ReloadSpeedTestData on the main thread. That method alone lists the results and
 * fills the gauges, latest values and history. Starting a test turns on the running state and a
 * five-second Timer whose TimerTick advances a progress bar and, after a wait, reloads until a
 * newer download result clears the running state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FreshMvvm;
using Newtonsoft.Json;
using BrivoNex.CustomClasses;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.PageModels.Manage.Modals;
using BrivoNex.Services;
using Syncfusion.SfChart.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using IO.Swagger.Model;
using Acr.UserDialogs;
using FormsToolkit;

namespace BrivoNex.PageModels.Manage
{
    /// <summary>
    /// Holds all page state as change-notifying properties. Progress, the expected-speed strip line
    /// and the graph range also reach the view as MessagingService messages.
    /// </summary>
    public class SpeedTestPageModel : FreshBasePageModel
    {
        private int _downloadNeedleValue;

        /// <summary>
        /// Whole-number gauge position, set from LatestDownload rounded up. It is zeroed when a
        /// test starts or when no results exist.
        /// </summary>
        public int DownloadNeedleValue
        {
            get { return _downloadNeedleValue; }
            set
            {
                if (_downloadNeedleValue == value) return;
                _downloadNeedleValue = value;
                RaisePropertyChanged();
            }
        }
        private int _uploadNeedleValue;

        public int UploadNeedleValue
        {
            get { return _uploadNeedleValue; }
            set
            {
                if (_uploadNeedleValue == value) return;
                _uploadNeedleValue = value;
                RaisePropertyChanged();
            }
        }
        private bool _isRunningSpeedTest;

        /// <summary>
        /// Also raises SpeedTestButtonEnabled, because that property is computed from this one and
        /// has no setter of its own to raise it.
        /// </summary>
        public bool IsRunningSpeedTest
        {
            get { return _isRunningSpeedTest; }
            set
            {
                if (_isRunningSpeedTest == value) return;
                _isRunningSpeedTest = value;
                RaisePropertyChanged("SpeedTestButtonEnabled");
                RaisePropertyChanged();
            }
        }
        private bool _isNotRunningSpeedTest;

        /// <summary>
        /// Stored separately rather than derived; _SetIsRunningSpeedTest and the constructor set it
        /// together with IsRunningSpeedTest so the two stay opposites.
        /// </summary>
        public bool IsNotRunningSpeedTest
        {
            get { return _isNotRunningSpeedTest; }
            set
            {
                if (_isNotRunningSpeedTest == value) return;
                _isNotRunningSpeedTest = value;
                RaisePropertyChanged();
            }
        }
        public bool SpeedTestButtonEnabled
        {
            get
            {
                return !IsRunningSpeedTest;
            }
        }
        private ObservableCollection<SpeedTestDataPoint> _connectionHistoryDataUpload;

        /// <summary>
        /// Created once in the constructor and afterwards cleared and refilled in place, so
        /// bindings keep the same collection instance.
        /// </summary>
        public ObservableCollection<SpeedTestDataPoint> ConnectionHistoryDataUpload
        {
            get { return _connectionHistoryDataUpload; }
            set
            {
                if (Equals(_connectionHistoryDataUpload, value)) return;
                _connectionHistoryDataUpload = value;
                RaisePropertyChanged();
            }
        }
        private ObservableCollection<SpeedTestDataPoint> _connectionHistoryDataDownload;

        public ObservableCollection<SpeedTestDataPoint> ConnectionHistoryDataDownload
        {
            get { return _connectionHistoryDataDownload; }
            set
            {
                if (Equals(_connectionHistoryDataDownload, value)) return;
                _connectionHistoryDataDownload = value;
                RaisePropertyChanged();
            }
        }
        private AccountsPerftestListResponse _allSpeedTestData;
        /// <summary>
        /// Last result list accepted from the server. It is null until the first successful load,
        /// which picks the first-load branch of _ReloadSpeedTestData; afterwards it is the baseline
        /// for spotting a newer download result.
        /// </summary>
        public AccountsPerftestListResponse AllSpeedTestData
        {
            get { return _allSpeedTestData; }
            set
            {
                if (Equals(_allSpeedTestData, value)) return;
                _allSpeedTestData = value;
                RaisePropertyChanged();
            }
        }

        private double _stripLineStart;

        /// <summary>
        /// Left edge of the expected-download band: expected speed minus 2.5, drawn with a width of
        /// 5.
        /// </summary>
        public double StripLineStart
        {
            get { return _stripLineStart; }
            set
            {
                if (_stripLineStart == value) return;
                _stripLineStart = value;
                RaisePropertyChanged();
            }
        }
        private double _guageEndValue;

        /// <summary>
        /// Upper end of the gauge scale, recomputed on each reload from the download needle and,
        /// when present, the expected download speed.
        /// </summary>
        public double GaugeEndValue
        {
            get { return _guageEndValue; }
            set
            {
                if (_guageEndValue == value) return;
                _guageEndValue = value;
                RaisePropertyChanged();
            }
        }

        private bool _isSpeedTestAllowed;

        /// <summary>
        /// Turned true once a reload reaches its display step; nothing here sets it back to false.
        /// </summary>
        public bool IsSpeedTestAllowed
        {
            get { return _isSpeedTestAllowed; }
            set
            {
                if (_isSpeedTestAllowed == value) return;
                _isSpeedTestAllowed = value;
                RaisePropertyChanged();
            }
        }
        

        private bool _hasExpectedValues;

        /// <summary>
        /// Set by _InitPage only when the fetched settings carry both download and upload
        /// expectations; it gates the strip line, graph range and gauge scaling in
        /// _ReloadSpeedTestData.
        /// </summary>
        public bool HasExpectedValues
        {
            get { return _hasExpectedValues; }
            set
            {
                if (_hasExpectedValues == value) return;
                _hasExpectedValues = value;
                RaisePropertyChanged();
            }
        }

        private double _latestDownload;

        public double LatestDownload
        {
            get { return _latestDownload; }
            set
            {
                if (_latestDownload == value) return;
                _latestDownload = value;
                RaisePropertyChanged();
            }
        }

        private double _latestUpload;

        public double LatestUpload
        {
            get { return _latestUpload; }
            set
            {
                if (_latestUpload == value) return;
                _latestUpload = value;
                RaisePropertyChanged();
            }
        }

        private int _latestLatency;

        public int LatestLatency
        {
            get { return _latestLatency; }
            set
            {
                if (_latestLatency == value) return;
                _latestLatency = value;
                RaisePropertyChanged();
            }
        }

        private DateTime _latestTestTime;

        /// <summary>
        /// Later end time of the latest download and upload results, converted from Unix time.
        /// </summary>
        public DateTime LatestTestTime
        {
            get { return _latestTestTime; }
            set
            {
                if (DateTime.Equals(_latestTestTime, value)) return;
                _latestTestTime = value;
                RaisePropertyChanged();
            }
        }

        private bool _showSpeedTestPage;

        public bool ShowSpeedTestPage
        {
            get { return _showSpeedTestPage; }
            set
            {
                if (_showSpeedTestPage == value) return;
                _showSpeedTestPage = value;
                RaisePropertyChanged();
            }
        }

        private bool _showChart;

        public bool ShowChart
        {
            get { return _showChart; }
            set
            {
                if (_showChart == value) return;
                _showChart = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Backed by _stButton, which is false while a test runs.
        /// </summary>
        public bool ShowSTButton
        {
            get { return _stButton; }
        }

        public bool HideSTButton
        {
            get { return !_stButton; }
        }

        /// <summary>
        /// Opposite of ShowLoadingSpinner; both read _isLoading and are raised by its setter.
        /// </summary>
        public bool PageIsLoaded
        {
            get { return !_isLoading; }
        }

        private bool _hasSpeedTests;
        public bool HasSpeedTests
        {
            get { return _hasSpeedTests; }
            set
            {
                if (_hasSpeedTests == value) return;
                _hasSpeedTests = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowLoadingSpinner
        {
            get { return _isLoading; }
        }

        private ObservableCollection<Model> _data;
        /// <summary>
        /// Fixed X/Y points filled in the constructor; nothing in this class changes them later.
        /// </summary>
        public ObservableCollection<Model> Data { get { return _data; } set { if (Equals(_data, value)) return; _data = value; RaisePropertyChanged(); } }

        private int _speedTestPercentageDone;

        /// <summary>
        /// Percent of the running test. TimerTick adds 8 per tick; a resume after reload sets it
        /// from the elapsed time.
        /// </summary>
        public int SpeedTestPercentageDone
        {
            get { return _speedTestPercentageDone; }
            set
            {
                if (_speedTestPercentageDone == value) return;
                _speedTestPercentageDone = value;
                RaisePropertyChanged();
            }
        }

        private DateTime _speedTestStartTime;

        /// <summary>
        /// Time the current test was requested. It is also cached under "SpeedTestStartTime" so a
        /// later reload can rebuild progress.
        /// </summary>
        public DateTime SpeedTestStartTime
        {
            get { return _speedTestStartTime; }
            private set
            {
                if (DateTime.Equals(_speedTestStartTime, value)) return;
                _speedTestStartTime = value;
                RaisePropertyChanged();
            }
        }
        private Timer _speedTestTimer;
        /// <summary>
        /// System.Threading.Timer whose callbacks run on thread pool threads. It is disposed by
        /// TimerTick once the running state is off, when the view disappears, and before a resume
        /// replaces it.
        /// </summary>
        private Timer SpeedTestTimer
        {
            get { return _speedTestTimer; }
            set
            {
                if (Equals(_speedTestTimer, value)) return;
                _speedTestTimer = value;
                RaisePropertyChanged();
            }
        }

        private int _speedTestTicksValue;

        /// <summary>
        /// Seconds counted in steps of 5 since the test started. Reloading begins once it passes
        /// 20, it is reset to 0 when running stops, and it is set to 25 on resume.
        /// </summary>
        private int _speedTestTicks
        {
            get { return _speedTestTicksValue; }
            set
            {
                if (_speedTestTicksValue == value) return;
                _speedTestTicksValue = value;
                RaisePropertyChanged();
            }
        }

        private bool _isLoadingValue;

        /// <summary>
        /// Setter raises PageIsLoaded and ShowLoadingSpinner, since both are computed from this
        /// value.
        /// </summary>
        private bool _isLoading
        {
            get { return _isLoadingValue; }
            set
            {
                if (_isLoadingValue == value) return;
                _isLoadingValue = value;
                RaisePropertyChanged("PageIsLoaded");
                RaisePropertyChanged("ShowLoadingSpinner");
                RaisePropertyChanged();
            }
        }

        private bool _stButtonValue;

        /// <summary>
        /// Setter raises ShowSTButton and HideSTButton, which are computed from this value.
        /// </summary>
        private bool _stButton
        {
            get { return _stButtonValue; }
            set
            {
                if (_stButtonValue == value) return;
                _stButtonValue = value;
                RaisePropertyChanged("ShowSTButton");
                RaisePropertyChanged("HideSTButton");
                RaisePropertyChanged();
            }
        }

        private bool _noManualTestsValue;

        /// <summary>
        /// True when looking up the latest manual test threw during a reload, false when it
        /// succeeded.
        /// </summary>
        private bool _noManualTests
        {
            get { return _noManualTestsValue; }
            set
            {
                if (_noManualTestsValue == value) return;
                _noManualTestsValue = value;
                RaisePropertyChanged();
            }
        }

        private IDataFactory _dataFactoryValue;
        /// <summary>
        /// Injected service that requests new tests and lists results.
        /// </summary>
        private IDataFactory _dataFactory
        {
            get { return _dataFactoryValue; }
            set
            {
                if (Equals(_dataFactoryValue, value)) return;
                _dataFactoryValue = value;
                RaisePropertyChanged();
            }
        }
        private ISessionService _sessionValue;
        /// <summary>
        /// Injected service that supplies the cached user, the account and the cached test start
        /// time.
        /// </summary>
        private ISessionService _session
        {
            get { return _sessionValue; }
            set
            {
                if (Equals(_sessionValue, value)) return;
                _sessionValue = value;
                RaisePropertyChanged();
            }
        }
        private IUserDialogs _userDialogsValue;
        private IUserDialogs _userDialogs
        {
            get { return _userDialogsValue; }
            set
            {
                if (Equals(_userDialogsValue, value)) return;
                _userDialogsValue = value;
                RaisePropertyChanged();
            }
        }

        private CommonUserReturn _userInfoValue;
        /// <summary>
        /// Set on the main thread by _InitPage. Its AccountId is read by OnRunSpeedTestClicked and
        /// _ReloadSpeedTestData, so both assume initialisation has finished.
        /// </summary>
        private CommonUserReturn _userInfo
        {
            get { return _userInfoValue; }
            set
            {
                if (Equals(_userInfoValue, value)) return;
                _userInfoValue = value;
                RaisePropertyChanged();
            }
        }

        private AccountsListResponse _accountInfoValue;
        /// <summary>
        /// Its Router.Capabilities decides whether _ReloadSpeedTestData does anything at all.
        /// </summary>
        private AccountsListResponse _accountInfo
        {
            get { return _accountInfoValue; }
            set
            {
                if (Equals(_accountInfoValue, value)) return;
                _accountInfoValue = value;
                RaisePropertyChanged();
            }
        }

        private AccountsPerftestSettings _accountsPerftestSettingsValue;
        /// <summary>
        /// Expectations.Download is read for the gauge scale and strip line when HasExpectedValues
        /// is true.
        /// </summary>
        private AccountsPerftestSettings _accountsPerftestSettings
        {
            get { return _accountsPerftestSettingsValue; }
            set
            {
                if (Equals(_accountsPerftestSettingsValue, value)) return;
                _accountsPerftestSettingsValue = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Assumed length of a test. With 5-second ticks, Math.Round(5 / 60 * 100) =
        /// Math.Round(8.33) gives 8 percent per tick; it also turns elapsed seconds into a
        /// percentage on resume.
        /// </summary>
        double SPEEDTEST_DURATION_SECONDS = 60;

        /// <summary>
        /// Sets initial state only; loading starts in Init. The call to _SetSTProgress already
        /// posts a zero-progress message to the main thread.
        /// </summary>
        public SpeedTestPageModel(IDataFactory dataFactory, ISessionService session, IUserDialogs userDialogs)
        {
            ConnectionHistoryDataUpload = new ObservableCollection<SpeedTestDataPoint>();
            ConnectionHistoryDataDownload = new ObservableCollection<SpeedTestDataPoint>();
            _dataFactory = dataFactory;
            _session = session;
            _userDialogs = userDialogs;
    
            IsNotRunningSpeedTest = true;
            IsRunningSpeedTest = false;
            IsSpeedTestAllowed = false;
            HasExpectedValues = false; 
            ShowSpeedTestPage = false;
            HasSpeedTests = false;
            ShowChart = false;

            // Starting values for the strip line and gauge scale, used until a reload sets them.
            StripLineStart = 20;
            GaugeEndValue = 100;
            _SetSTProgress(0, 1);
            _speedTestTicks = 0;
            _stButton = true;
            _noManualTests = false;
            // Shows the spinner until _InitPage finishes its main-thread step or a refresh
            // completes.
            _isLoading = true;

            Data = new ObservableCollection<Model>
            {
                new Model(0,180),
                new Model(1,90),
                new Model(2,160),
                new Model(3,60),
                new Model(4,155),
                new Model(5,70),
                new Model(6,130),
                new Model(7,155),
                new Model(8,160),
                new Model(9,110),
                new Model(10,100)
            };
        }

        /// <summary>
        /// Each read returns a new Command. The spinner shows during the reload, and any exception
        /// from it becomes an alert instead of escaping; loading is cleared in both cases because
        /// the catch does not rethrow.
        /// </summary>
        public Command OnRefreshClicked
        {
            get
            {
                return new Command(async () =>
                {
                    _SetPageIsLoading(true);
                    try
                    {
                        await _ReloadSpeedTestData();
                    }
                    catch (Exception)
                    {
                        await CoreMethods.DisplayAlert("Failed to get information about your network.", "Error", "OK");
                    }
                    _SetPageIsLoading(false);
                });
            }
        }

        public Command OnSettingsClicked
        {
            get
            {
                return new Command(async () =>
                {
                    // Pushes the settings page; expectations changed there are read again only by
                    // _InitPage.
                    await CoreMethods.PushPageModel<SpeedTestSettingsPageModel>();

                });
            }
        }

        public Command OnRunSpeedTestClicked
        {
            get
            {
                // Reads _userInfo, which _InitPage sets. The timer has a due time of zero, so its
                // first tick runs at once while the request below is still being awaited.
                return new Command(async () =>
                {
                    // show the progress bar
                    _SetIsRunningSpeedTest(true);

                    // start a timer
                    SpeedTestTimer = new Timer(TimerTick, null, TimeSpan.Zero, TimeSpan.FromSeconds(5));

                    // let the user know that the speed test has started and is running...
                    SpeedTestStartTime = DateTime.Now;
                    // Cached for 5 * 60 = 300 seconds, so a reload within that window can compute
                    // how far a test still in progress has got.
                    _session.SetCache("SpeedTestStartTime", SpeedTestStartTime, 5 * 60);

                    // ask for the new speedtest; on a failure the page leaves its running state,
                    // and the timer ends at its next tick
                    try
                    {
                        await _dataFactory.RequestSpeedTestAsync(_userInfo.AccountId, Services.CredType.USER);
                    }
                    catch (Exception)
                    {
                        _SetIsRunningSpeedTest(false);
                        await CoreMethods.DisplayAlert("The speed test could not be started. Please try again.", "Error", "OK");
                        return;
                    }
                    UserDialogs.Instance.Alert("A speed test is being performed remotely on your network hardware. The results will be available on the Speed Test page after a few minutes.");
                });
            }
        }
        
        /// <summary>
        /// Runs on a thread pool thread and starts a new Thread for the work. Trace: ticks at 0, 5,
        /// 10, 15 and 20 seconds raise the counter to 25. From the tick near 25 seconds on, each
        /// tick posts a reload to the main thread until a reload sees a newer download and clears
        /// the running state. The next tick then takes the else branch, resets progress and
        /// disposes the timer.
        /// </summary>
        private void TimerTick(object obj)
        {
            // only reload the speedtest data once the waiting period has passed
            var tickThread = new System.Threading.Thread(() =>
            {
                // 21 is passed only after five increments (0, 5, 10, 15, 20 to 25), so polling
                // starts on the sixth tick; a resume sets 25 to skip the wait.
                if (_speedTestTicks < 21)
                {
                    _speedTestTicks += 5;
                }
                else if (IsRunningSpeedTest)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The reload task is not awaited, so the tick does not wait for the
                        // reload.
                        _ReloadSpeedTestData();
                    });
                }

                // update the progress bar
                if (SpeedTestPercentageDone < 100)
                {
                    // The rounded double is turned into an int through its string. Each tick adds
                    // 8 over a 5000 ms animation, so after twelve ticks 96 becomes 104 and the
                    // check stops further growth.
                    _SetSTProgress(SpeedTestPercentageDone + int.Parse(Math.Round(5 / SPEEDTEST_DURATION_SECONDS * 100).ToString()), 5 * 1000);
                }
            });

            // Read at tick time. Once a reload or a failed request clears it, this tick resets the
            // bar and ends the timer.
            if (IsRunningSpeedTest == true)
            {
                tickThread.Start();
            }
            else
            {
                _SetSTProgress(0, 1);
                SpeedTestTimer.Dispose();
            }
        }

        /// <summary>
        /// Sets the bound value at once, then posts the same percent to the view with a duration in
        /// milliseconds and linear easing; a duration of 1 is used for instant jumps.
        /// </summary>
        private void _SetSTProgress(int percent, int duration)
        {
            SpeedTestPercentageDone = percent;
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingService.Current.SendMessage("SetSpeedTestProgress", new SpeedTestProgressValues(percent, duration, Easing.Linear));
            });
        }

        /// <summary>
        /// Starting clears the gauges and latest values so old results don't show during the test.
        /// Stopping resets the tick counter so the next test waits again. The timer itself is ended
        /// by TimerTick on its next tick.
        /// </summary>
        private void _SetIsRunningSpeedTest(bool isRunning)
        {
            if (isRunning)
            {
                _SetSTButton(false);
                IsRunningSpeedTest = true;
                IsNotRunningSpeedTest = false;
                _SetSTProgress(0, 1);

                // reset display of data
                DownloadNeedleValue = 0;
                UploadNeedleValue = 0;

                LatestDownload = 0;
                LatestUpload = 0;
                LatestLatency = 0;
            }
            else
            {
                _speedTestTicks = 0;
                _SetSTButton(true);
                IsRunningSpeedTest = false;
                IsNotRunningSpeedTest = true;
            }
        }

        /// <summary>
        /// The _stButton setter already raises both names when the value changes; these raises also
        /// fire when it doesn't.
        /// </summary>
        private void _SetSTButton(Boolean status)
        {
            _stButton = status;
            RaisePropertyChanged("ShowSTButton");
            RaisePropertyChanged("HideSTButton");
        }

        /// <summary>
        /// _InitPage is async void, so the queued work item returns at its first await and Init
        /// does not wait for loading.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            // do all the new async stuff
            ThreadPool.QueueUserWorkItem(o =>
                    _InitPage()
                );
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any exception is swallowed, including the NullReferenceException when no test was ever
        /// started and the timer is null.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            try
            {
                SpeedTestTimer.Dispose();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Async void, so every failure has to be caught here. The outer catch covers the user and
        /// account lookups and shows an alert; it does not clear the loading state.
        /// </summary>
        private async void _InitPage()
        {
            try
            {
                // retrieve the username from cache
                var _user = await _session.GetCachedAsync("User", _dataFactory.GetAuthenticatedUser(CredType.USER));

                // get the expected speeds
                AccountsPerftestSettings _settings = new AccountsPerftestSettings(new AccountsPerftestSettingsExpectations(5, 25),
                    new AccountsPerftestSettingsScheduling(
                        new AccountsPerftestSettingsSchedulingUpload(AccountsPerftestSettingsInterval.Saturday),
                        new AccountsPerftestSettingsSchedulingUpload(AccountsPerftestSettingsInterval.Saturday),
                        new AccountsPerftestSettingsSchedulingLatency(AccountsPerftestSettingsInterval.Saturday)));

                // The defaults built above stay in place if this fetch throws. Because
                // HasExpectedValues is only turned true here, those defaults never enable the
                // strip line or expected scaling.
                try
                {
                    _settings = await PerfTestData.GetPerfTestSettings(_user.AccountId);

                    if (_settings.Expectations.Download != null && _settings.Expectations.Upload != null)
                    {
                        HasExpectedValues = true;
                    }
                }
                catch (Exception ex) { Device.BeginInvokeOnMainThread(async () => { await CoreMethods.DisplayAlert("Make sure to add your expected internet speeds by clicking the settings icon above.", "Error", "OK"); }); }

                // The account supplies the router capabilities checked by _ReloadSpeedTestData.
                var _account = await _session.GetAccountAsync(_user.AccountId);

                // The three fields are assigned before the reload because it reads _accountInfo
                // and _userInfo. Loading is cleared only after the awaited reload finishes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    _userInfo = _user;
                    _accountsPerftestSettings = _settings;
                    _accountInfo = _account;
                    await _ReloadSpeedTestData();
                    _SetPageIsLoading(false);
                });
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await CoreMethods.DisplayAlert("Failed to get information about your network.", "Error", "OK");
                    });
                }
                return;
            }
        }

        /// <summary>
        /// The _isLoading setter already raises both names on a change; these raises also fire when
        /// the value is unchanged.
        /// </summary>
        private void _SetPageIsLoading(Boolean loading)
        {
            _isLoading = loading;
            RaisePropertyChanged("PageIsLoaded");
            RaisePropertyChanged("ShowLoadingSpinner");
        }

        /// <summary>
        /// Does nothing unless the router lists the "perftest" capability, leaving
        /// ShowSpeedTestPage and all values as they were. Otherwise it fetches results through one
        /// of two branches, picks the newest download, upload and latency results, and fills the
        /// gauges, strip line and history. Last, it checks whether a manual test is still in
        /// progress. Most failures inside set ShowSpeedTestPage and show an alert rather than
        /// throwing.
        /// </summary>
        private async Task _ReloadSpeedTestData()
        {
            // get that data from the API for the last month
            if (_accountInfo.Router.Capabilities.Contains("perftest"))
            {
                // new perfutils
                PerformanceTestUtilities perftestUtils = new PerformanceTestUtilities();

				double upload;
				double download;

				// get all of the speed tests before assigning the OC
				List<PerftestResponse> allDown = null;
				PerftestResponse latestDown = null;

				// Records whether the preceding try block threw, so the follow-up handling, which
				// awaits alerts, runs after the try/catch.
				int _blockFailed;

				// A non-null list means this is a refresh, either by the user or by TimerTick
				// polling, and the new list is compared against it.
				if (AllSpeedTestData != null)
				{
					_blockFailed = 0;
					AccountsPerftestListResponse _allNewPerfTests = null;
					try
					{
						// if there isn't ANY test results, quit
						_allNewPerfTests = await _dataFactory.ListAllSpeedTestsAsync(_userInfo.AccountId, Services.CredType.USER);

						// if we got the tests, check the status of them
						if (perftestUtils.FilterPerfTests(_allNewPerfTests.Data, "download", true).Count < 1)
						{
							// With no download results in the new list, the display is zeroed and
							// the page shown; unlike the first-load branch, HasSpeedTests is not
							// changed here.
							DownloadNeedleValue = 0;
							UploadNeedleValue = 0;
							LatestDownload = 0;
							LatestUpload = 0;
							LatestLatency = 0;
							ShowSpeedTestPage = true;
							return;
						}
					}
					catch (Exception ex)
					{
						_blockFailed = 1;
					}

					// If the fetch failed and older results exist, they stay on screen behind an
					// alert; with none, the display is zeroed.
					if (_blockFailed == 1)
					{
						// it errored out
						if (AllSpeedTestData.Data.Count > 0)
						{
							await CoreMethods.DisplayAlert("Reloading Speed Test Data Failed to Load", "Error", "OK");
							ShowSpeedTestPage = true;
							return;
						}
						else
						{
							DownloadNeedleValue = 0;
							UploadNeedleValue = 0;
							LatestDownload = 0;
							LatestUpload = 0;
							LatestLatency = 0;
							ShowSpeedTestPage = true;
							return;
						}
					}

					// before the OC gets the update from ListAllSpeedTests, get whatever is the latest
					// from the Data Factory

					// filter the downloads that are currently shown
					List<PerftestResponse> previousDown = perftestUtils.FilterPerfTests(AllSpeedTestData.Data, "download", false).ToList();

					// filter the downloads from the newly loaded tests
					allDown = perftestUtils.FilterPerfTests(_allNewPerfTests.Data, "download", false).ToList();

					// continue using a try statement to continue to not freeze the UI
					_blockFailed = 0;
					try
					{
						// If both newest downloads share a CreationTime, nothing new has arrived.
						// The return keeps the running state on, so the timer keeps polling. A
						// different time means a new result, so running stops and the new list is
						// accepted.
						if (previousDown.Count > 0 && allDown.Count > 0)
						{
							// get the latest element from each list
							PerftestResponse previousLatestDown = perftestUtils.GetLatestTest(previousDown, "download", true);
							latestDown = perftestUtils.GetLatestTest(allDown, "download", true);

							// if the two latest are the same, just quit
							if (previousLatestDown.CreationTime.Equals(latestDown.CreationTime)) { return; }

							// stop the running timer
							_SetIsRunningSpeedTest(false);

							// update the object
							AllSpeedTestData = _allNewPerfTests;
						}
						else
						{
							// One of the lists is empty, so the newest from the new list is
							// accepted without comparing. The running state is left for the
							// manual-test check below.
							latestDown = perftestUtils.GetLatestTest(allDown, "download", true);

							// update the object
							AllSpeedTestData = _allNewPerfTests;
						}
					}
					catch (Exception ex)
					{
						_blockFailed = 1;
					}

					// A failure here hides the page rather than leaving a half-updated display.
					if (_blockFailed == 1)
					{
						// it failed - quit
						ShowSpeedTestPage = false;
						await CoreMethods.DisplayAlert("Speed Test Data Failed to Load: Try reloading the page.", "Error 9632", "OK");
						return;
					}
				}
				else
				{
					// if the OC is null, get the new data first
					_blockFailed = 0;
					// First load: the fetched list is stored before any check, so the next reload
					// takes the refresh branch.
					try
					{
						AllSpeedTestData = await _dataFactory.ListAllSpeedTestsAsync(_userInfo.AccountId, Services.CredType.USER);

						// if we got the tests, check the status of them
						if (perftestUtils.FilterPerfTests(AllSpeedTestData.Data, "download", true).Count < 1)
						{
							DownloadNeedleValue = 0;
							UploadNeedleValue = 0;
							LatestDownload = 0;
							LatestUpload = 0;
							LatestLatency = 0;
							// This branch marks the page as having no tests, which the refresh
							// branch doesn't.
							HasSpeedTests = false;
							ShowSpeedTestPage = true;
							return;
						}

						allDown = perftestUtils.FilterPerfTests(AllSpeedTestData.Data, "download", false).ToList();
						latestDown = perftestUtils.GetLatestTest(allDown, "download", true);
					}
					catch (Exception ex)
					{
						_blockFailed = 1;
					}

					if (_blockFailed == 1)
					{
						// nothing we can do - quit
						await CoreMethods.DisplayAlert("Speed Test Data Failed to Load: Try reloading the page.", "Error 5648", "OK");
						ShowSpeedTestPage = false;
						return;
					}
				}

                // Upload and latency come from the whole stored list, while download came from
                // allDown.
                _blockFailed = 0;
                // setup the latest upload and ping
                PerftestResponse latestUp = null;
                PerftestResponse latestPing = null;
                try
                { 
                    latestUp = perftestUtils.GetLatestTest(AllSpeedTestData.Data, "upload", true);
                    latestPing = perftestUtils.GetLatestTest(AllSpeedTestData.Data, "latency", true);
                }
                catch (Exception ex)
                {
                   _blockFailed = 1;
                }

                if (_blockFailed == 1)
                {
                    // not a lot we can do if we get here - quit
                    ShowSpeedTestPage = false;
                    await CoreMethods.DisplayAlert("Speed Test Data Failed to Load: Try reloading the page .", "Error 6232", "OK");
                    return;
                }

                // get the latest speeds
                download = perftestUtils.GetSpeed(latestDown);
                upload = perftestUtils.GetSpeed(latestUp);

                // update the variables
                LatestDownload = download;
                LatestUpload = upload;

                if (latestPing == null)
                {
                    LatestLatency = 0;
                }
                else
                {
                    // Result is nullable; a missing value shows as 0.
                    LatestLatency = latestPing.Result ?? 0;
                }

                if (latestDown != null && latestUp != null)
                {
                    // Takes the later of the two end times; for example, a download EndTime of
                    // 1000 and an upload EndTime of 1030 give the upload's time.
                    LatestTestTime = latestDown.EndTime > latestUp.EndTime ? EpochTools.FromUnixTime(latestDown.EndTime.Value) : EpochTools.FromUnixTime(latestUp.EndTime.Value);
                }

                // always show the latest download and upload values
                DownloadNeedleValue = (int)Math.Ceiling(LatestDownload);
                // Rounded up, so 23.2 gives a needle value of 24.
                UploadNeedleValue = (int)Math.Ceiling(LatestUpload);
                IsSpeedTestAllowed = true;

                if (HasExpectedValues)
                {
                    // For example, a needle of 24 and an expected download converting to 30 gives
                    // a scale end of 30; a needle of 40 gives 40, so the needle never passes the
                    // scale end.
                    GaugeEndValue = Math.Max(DownloadNeedleValue, Tools.BytesToMegaBits(_accountsPerftestSettings.Expectations.Download.Value));
                    // seperate value so the user can see special values on expected speed, in relation to its own speed

                    StripLineStart = Tools.BytesToMegaBits(_accountsPerftestSettings.Expectations.Download.Value) - 2.5;

                    // Band centred on the expected speed; an expected 30 gives 27.5 to 32.5.
                    NumericalStripLine sl = new NumericalStripLine()
                    {
                        Start = StripLineStart,
                        Width = 5,
                        Text = "Expected Download",
                        FillColor = Color.FromHex("#DDDDDE")
                    };
                    
                    // The strip line is sent to the view as a message. The graph range then
                    // becomes the larger of the band start and the highest stored result.
                    MessagingService.Current.SendMessage("UpdateDownloadStripLine", sl);

                    // get the max test so it can be used in the graph
                    var maxTest = perftestUtils.GetMaxSpeedTestResult(AllSpeedTestData.Data, "all", true);

                    // update the graph to show the appropriate values
                    MessagingService.Current.SendMessage("UpdateSpeedTestGraphValues", new SpeedTestGraphValues(Math.Max(StripLineStart, maxTest)));
                }
                else 
                {
                    // Without expectations, the scale ends at the download needle, so the needle
                    // reads full scale.
                    GaugeEndValue = DownloadNeedleValue;
                }

                // Raised again even when the value is unchanged, so the chart rereads it.
                RaisePropertyChanged("StripLineStart");

                // create the data points for the connection history
                var allDownloadTests = perftestUtils.FilterPerfTests(AllSpeedTestData.Data, "download", true);
                var sortedDownloads = perftestUtils.SortPerfTestsByLatest(allDownloadTests);

                // History is rebuilt from scratch on every reload. Each download point carries
                // only a download value, with null for upload, and the upload loop does the
                // reverse.
                ConnectionHistoryDataDownload.Clear();
				Console.WriteLine("Start Download printing");
				foreach (var n in sortedDownloads)
                {
                    var time = EpochTools.FromUnixTime(n.EndTime.Value);

                  ConnectionHistoryDataDownload.Add(new SpeedTestDataPoint(time, perftestUtils.GetSpeed(n), null));
					Console.WriteLine(time.ToString());
				}
				Console.WriteLine("End Download printing");
				var allUploadTests = perftestUtils.FilterPerfTests(AllSpeedTestData.Data, "upload", true);
                var sortedUploads = perftestUtils.SortPerfTestsByLatest(allUploadTests);

                ConnectionHistoryDataUpload.Clear();
				Console.WriteLine("Start Upload printing");
				foreach (var n in sortedUploads)
                {
                    var time = EpochTools.FromUnixTime(n.EndTime.Value);

                    ConnectionHistoryDataUpload.Add(new SpeedTestDataPoint(time, null, perftestUtils.GetSpeed(n)));
					Console.WriteLine(time.ToString());
				}
				Console.WriteLine("End Upload printing");
				// since the list of all tests is sorted by time descending, the first one from allDown or allUp will be the latest manual test
				try
                {
                    // Looks for the newest manual test among allDown. Any exception from this
                    // lookup or the status check marks _noManualTests and leaves the running state
                    // unchanged.
                    var latestManual = perftestUtils.GetLatestTest(allDown, "manual", false);

                    if (latestManual.Status.Equals(PerftestStatus.In_progress))
                    {
						// get the variables
						var startTime = await _session.GetCachedAsync("SpeedTestStartTime", Task.Run(() => { return DateTime.Now; }));
                        var nowTime = DateTime.Now;
                        var difference = (nowTime - startTime).TotalSeconds;

                        // This also resets progress to 0 and zeroes the needle and latest values
                        // set above, so the percentage has to be set after this call.
                        _SetIsRunningSpeedTest(true);
                        // 25 is already past the 20 threshold, so the first tick of the new timer
                        // reloads at once.
                        _speedTestTicks = 25;
                        // For example, 30 seconds since the cached start gives 30 / 60 * 100 = 50
                        // percent.
                        SpeedTestPercentageDone = int.Parse(Math.Round((difference / SPEEDTEST_DURATION_SECONDS) * 100).ToString());
                       _SetSTProgress(SpeedTestPercentageDone, 1);
                       // Any earlier timer is disposed first so only one timer polls.
                       SpeedTestTimer?.Dispose();
                       SpeedTestTimer = new Timer(TimerTick, null, TimeSpan.Zero, TimeSpan.FromSeconds(5));
                    }
                    else
                    {
                        // Without a test in progress, the running state is cleared; a timer still
                        // running ends on its next tick.
                        _SetIsRunningSpeedTest(false);
                    }

                    _noManualTests = false;
                }
                catch (Exception ex) 
                {
                    _noManualTests = true;
                }

                // plan-based entitlements

                if (await Entitlements.AllowSpeedTestChart())
                {
                    // Only ever set to true here, so the chart stays visible once it has been
                    // allowed.
                    ShowChart = true;
                }

                HasSpeedTests = true;
                ShowSpeedTestPage = true;
            }
        }

		/// <summary>
		/// Plain X/Y pair used for the fixed points in Data.
		/// </summary>
		public class Model
        {
            public double XValue { get; set; }
            public double YValue { get; set; }
            public Model(double xValue, double yValue)
            {
                XValue = xValue;
                YValue = yValue;
            }
        }
    }
}
