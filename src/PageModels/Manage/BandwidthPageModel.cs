using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrivoNex.Models.Manage;
using FormsToolkit;
using MvvmHelpers;
using Syncfusion.SfChart.XForms;
using BrivoNex.Services;
using FreshMvvm;
using IO.Swagger.Model;
using BrivoNex.Helpers;
using System.IO;
using Xamarin.Forms.Internals;

namespace BrivoNex.PageModels.Manage
{
    public class BandwidthPageModel : FreshBasePageModel
    {
        #region Boring Variables

        private List<string> selectedColorOptions;
        private List<BandwidthDevice> topDataDevices;
        private double totalRoundDisplayNumber;
        private string totalRoundDisplayMetric;
        private bool isLoading;
        private DateTime latestBandwidthReportTime;
        private BandwidthDataDisplay bandwidthDisplay;
        private ObservableCollection<BandwidthDisplayDataPoint> currentDisplayList;
        private bool hasData;
        private bool isShowingDownload;
        private CommonUserReturn currentUser;
        private RouterSettings currentRouterSettings;
        private Collection<CommonGroupResponse> groupList;
        private Dictionary<string, DeviceWithGroup> deviceMap;
        private DateTime beforeTime;
        private DateTime afterTime;
        private List<List<BandwidthChartDataPoint>> bandwidthData;
        private Random random;
        private bool allowDetailedView;
        private IDataFactory dataFactoryService;
        private ISessionService sessionService;

        /// <summary>
        /// A new color list also raises change notifications for the four chart commands.
        /// </summary>
        private List<string> _selectedColorOptions { 
            get => selectedColorOptions;
            set
            {
                if (Equals(selectedColorOptions, value))
                {
                    return;
                }
                selectedColorOptions = value;
                RaisePropertyChanged(nameof(OnArrowForwardClicked));
                RaisePropertyChanged(nameof(OnArrowBackwardClicked));
                RaisePropertyChanged(nameof(OnZoomInClicked));
                RaisePropertyChanged(nameof(OnZoomOutClicked));
                RaisePropertyChanged(nameof(_selectedColorOptions));
            }
        }
        public List<BandwidthDevice> TopDataDevices
        {
            get => topDataDevices;
            set
            {
                if (Equals(topDataDevices, value))
                {
                    return;
                }
                topDataDevices = value;
                RaisePropertyChanged(nameof(TopDataDevices));
            }
        }

        public List<List<BandwidthChartDataPoint>> BandwidthData
        {
            get => _bandwidthData;
            set
            {
                if (Equals(BandwidthData, value))
                {
                    return;
                }
                _bandwidthData = value;
                RaisePropertyChanged(nameof(BandwidthData));
            }
        }

        public double TotalRoundDisplayNumber
        {
            get => totalRoundDisplayNumber;
            set
            {
                if (totalRoundDisplayNumber.Equals(value))
                {
                    return;
                }
                totalRoundDisplayNumber = value;
                RaisePropertyChanged(nameof(TotalRoundDisplayNumber));
            }

        }

        public string TotalRoundDisplayMetric
        {
            get => totalRoundDisplayMetric;
            set
            {
                if (string.Equals(totalRoundDisplayMetric, value, StringComparison.Ordinal))
                {
                    return;
                }
                totalRoundDisplayMetric = value;
                RaisePropertyChanged(nameof(TotalRoundDisplayMetric));
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            private set
            {
                // A change here also notifies PageLoaded and ShowUpgradeNag, which are computed
                // from it.
                if (isLoading.Equals(value))
                {
                    return;
                }

                isLoading = value;
                RaisePropertyChanged("PageLoaded");
                RaisePropertyChanged("ShowUpgradeNag");
                RaisePropertyChanged(nameof(IsLoading));
            }
        }
        // Check to see if the page is loading then return true
        public bool PageLoaded => !IsLoading;

        // Sets checks if the time has changed
        public DateTime LatestBandwidthReportTime
        {
            get => latestBandwidthReportTime;
            set
            {
                if (Equals(latestBandwidthReportTime, value))
                {
                    return;
                }
                latestBandwidthReportTime = value;
                RaisePropertyChanged(nameof(LatestBandwidthReportTime));
            }
        }

        // Variable to get and set the item in the chart 
        public BandwidthDataDisplay BandwidthDisplay
        {
            get => bandwidthDisplay;
            set
            {
                if (Equals(bandwidthDisplay, value))
                {
                    return;
                }

                bandwidthDisplay = value;
                RaisePropertyChanged(nameof(BandwidthDisplay));
            }
        }

        // Sets and gets the Chart if it's showing or not
        public ObservableCollection<BandwidthDisplayDataPoint> CurrentDisplayList
        {
            get => currentDisplayList;
            set
            {
                if (Equals(currentDisplayList, value))
                {
                    return;
                }
                currentDisplayList = value;
                RaisePropertyChanged(nameof(CurrentDisplayList));
            }
        }
        // Sets if the upgrade button is happening 
        public bool AllowDetailedView => _allowDetailedView;

        // Shows the upgrade button
        public bool ShowUpgradeNag => !_allowDetailedView && PageLoaded;

        // Sets if the chart has data or not
        public bool HasData
        {
            get => hasData;
            // Only this class sets it, and it notifies the computed NoDataToDisplay as well.
            private set 
            { 
                if (hasData == value)
                {
                    return;
                }
                hasData = value; 
                RaisePropertyChanged("NoDataToDisplay"); 
                RaisePropertyChanged(nameof(HasData)); 
            }
        }
        
        // Checks to see if there isn't data to display
        public bool NoDataToDisplay => !HasData;

        // Check to see if the chart is showing download
        private bool _isShowingDownload
        {
            get => isShowingDownload;
            set
            {
                if (isShowingDownload == value)
                {
                    return;
                }
                isShowingDownload = value;
                RaisePropertyChanged(nameof(_isShowingDownload));
            }
        }

        #endregion

        private CommonUserReturn userInfo { get => currentUser; 
            set {
                if (Equals(currentUser, value))
                {
                    return;
                }

                currentUser = value;
                RaisePropertyChanged(nameof(userInfo));
            } 
        }

        private RouterSettings routerSettings
        {
            get => currentRouterSettings;
            set
            {
                if (Equals(currentRouterSettings, value))
                {
                    return;
                }

                currentRouterSettings = value;
                RaisePropertyChanged(nameof(routerSettings));
            }
        }

        // Sets the group response of the groups
        private Collection<CommonGroupResponse> groups
        {
            get => groupList;
            set
            {
                if (Equals(groupList, value))
                {
                    return;
                }

                groupList = value;
                RaisePropertyChanged(nameof(groups));
            }
        }

        // Has the device id for the key and the device value for our stored devices
        private Dictionary<string, DeviceWithGroup> devices
        {
            get => deviceMap;
            set
            {
                if (Equals(deviceMap, value))
                {
                    return;
                }

                deviceMap = value;
                RaisePropertyChanged(nameof(devices));
            }
        }

        // Sets the time of when the chart ends
        private DateTime BeforeTime
        {
            get => beforeTime;
            set
            {
                if (beforeTime.Equals(value))
                {
                    return;
                }

                beforeTime = value;
                RaisePropertyChanged(nameof(BeforeTime));
            }
        }

        // Sets the time when the chart begins or the after point
        private DateTime AfterTime
        {
            get => afterTime;
            set
            {
                if (afterTime.Equals(value))
                {
                    return;
                }

                afterTime = value;
                RaisePropertyChanged(nameof(AfterTime));
            }
        }

        // Sets the bandwidthData for the chart input
        private List<List<BandwidthChartDataPoint>> _bandwidthData
        {
            get => bandwidthData;
            set
            {
                if (Equals(bandwidthData, value))
                {
                    return;
                }
                bandwidthData = value;
                RaisePropertyChanged(nameof(BandwidthData));
                RaisePropertyChanged(nameof(OnArrowForwardClicked));
                RaisePropertyChanged(nameof(OnArrowBackwardClicked));
                RaisePropertyChanged(nameof(OnZoomInClicked));
                RaisePropertyChanged(nameof(OnZoomOutClicked));
                RaisePropertyChanged(nameof(_bandwidthData));
            }
        }

        // Get a random number
        private Random _random
        {
            get => random;
            set
            {
                if (Equals(random, value))
                {
                    return;
                }
                random = value;
                RaisePropertyChanged(nameof(OnArrowForwardClicked));
                RaisePropertyChanged(nameof(OnArrowBackwardClicked));
                RaisePropertyChanged(nameof(OnZoomInClicked));
                RaisePropertyChanged(nameof(OnZoomOutClicked));
                RaisePropertyChanged(nameof(_random));
            }
        }
        
        // Set if the page has detailed view or not
        private bool _allowDetailedView
        {
            get
            {
                return allowDetailedView;
            }
            set
            {
                if (allowDetailedView == value)
                {
                    return;
                }
                allowDetailedView = value;
                RaisePropertyChanged(nameof(AllowDetailedView));
                RaisePropertyChanged("ShowUpgradeNag");
                RaisePropertyChanged(nameof(_allowDetailedView));
            }
        }

        // Holds the data factory interface
        private IDataFactory _dataFactory
        {
            get => dataFactoryService;
            set
            {
                if (Equals(dataFactoryService, value))
                {
                    return;
                }

                dataFactoryService = value;
                RaisePropertyChanged(nameof(_dataFactory));
            }
        }

        // Holds the session interface
        private ISessionService _session
        {
            get => sessionService;
            set
            {
                if (Equals(sessionService, value))
                {
                    return;
                }

                sessionService = value;
                RaisePropertyChanged(nameof(_session));
            }
        }

        private List<string> _colorOptions =
            new List<string>{"#85b5d3","#d6b5d3", "#88c592", "#deb0e2", "#8733D3", "#e6d986", "#69e0ba", "#e09869", "#a3e053" };
        
        /// <summary>
        /// The starting state is loading, no data, download view, no detailed access and a window
        /// of just under 10 minutes ending now. The display, its list and the device map start empty
        /// rather than null, so bindings, lookups and the download/upload switch work before the
        /// first load.
        /// </summary>
        public BandwidthPageModel(IDataFactory dataFactory, ISessionService session)
        {
            _dataFactory = dataFactory;
            _session = session;

            // Sets the datapoint chart to not relevant
            HasData = false;
            // Makes sure it knows the page is loading
            IsLoading = true;
            // Primes the data to be pulled initially for download data
            _isShowingDownload = true;
            // Sets the advanced features flag to false as it defaults to this
            _allowDetailedView = false;
            RaisePropertyChanged("ShowUpgradeNag");
            // sets the before and after time
            BeforeTime = DateTime.Now;
            // 599 seconds gives a window just under ten minutes, the same as interval index 0.
            AfterTime = DateTime.Now.AddSeconds(-599);
            // The display totals are set, this is the total amount of download/upload being displayed.
            TotalRoundDisplayNumber = 0.0;
            TotalRoundDisplayMetric = "Bytes";
            // We get the new observable collection to fill up the display
            CurrentDisplayList = new ObservableCollection<BandwidthDisplayDataPoint>();
            BandwidthDisplay = new BandwidthDataDisplay();
            // This is the stuff we need to hold onto until we get the bandwidth stuff running
            devices = new Dictionary<string, DeviceWithGroup>();
            TopDataDevices = new List<BandwidthDevice>();
            BandwidthData = new List<List<BandwidthChartDataPoint>>();
            _selectedColorOptions = new List<string>();
            // Seeds from the current millisecond, so the color picks differ from run to run.
            _random = new Random(DateTime.UtcNow.Millisecond);


        }

        /// <summary>
        /// Fills the top-devices list with fixed entries before the async setup starts. Each entry
        /// takes a color that no other entry uses.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            // This is where you put the data if you had a top chart
            TopDataDevices.Add(new BandwidthDevice
            {
                DeviceName = "Galaxy S9+",
                DataAmount = 945.32,
                DataPercentage = 47.2,
                DeviceId = "SQ8LT31",
                CoordinatedColor = _getNewColor(),
            }
            );
            TopDataDevices.Add(new BandwidthDevice
            {
                DeviceName = "SmartThings",
                DataAmount = 932.02,
                DataPercentage = 30.1,
                DeviceId = "SQ8LT32",
                CoordinatedColor = _getNewColor(),
            }
            );
            TopDataDevices.Add(new BandwidthDevice
            {
                DeviceName = "Frogger",
                DataAmount = 320.99,
                DataPercentage = 20.3,
                DeviceId = "SQ8LT33",
                CoordinatedColor = _getNewColor(),
            }
            );
            TopDataDevices.Add(new BandwidthDevice
            {
                DeviceName = "SmartSwing",
                DataAmount = 100.62,
                DataPercentage = 5.7,
                DeviceId = "SQ8LT34",
                CoordinatedColor = _getNewColor(),
            }
            );
            TopDataDevices.Add(new BandwidthDevice
            {
                DeviceName = "Galaxy S5",
                DataAmount = 63.56,
                DataPercentage = 3.2,
                DeviceId = "SQ8LT35",
                CoordinatedColor = _getNewColor(),
            }
            );

            _asyncSetUp();

        }

        /// <summary>
        /// Runs without being awaited from Init. The entitlement check comes first so the upgrade
        /// prompt can update even if the loads below fail.
        /// </summary>
        private async void _asyncSetUp()
        {
            if (await Entitlements.AllowBandwidthDetailedAsync()) _UpdateAllowDetailedView(true);

            try
            {
                // Groups need the AccountId from the user, so the user must load first.
                // RouterSettings is cached with a 60 argument, while user and groups pass null.
                userInfo = await _session.GetCachedAsync<CommonUserReturn>("User", _dataFactory.GetAuthenticatedUser(CredType.USER), null, false);

                groups = await _session.GetCachedAsync<Collection<CommonGroupResponse>>("Groups", _dataFactory.GetGroups(userInfo.AccountId, CredType.USER), null, false);

                routerSettings = await _session.GetCachedAsync<RouterSettings>("RouterSettings", _dataFactory.GetRouterSettingsAsync(), 60, false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                await CoreMethods.DisplayAlert("Bandwidth Page Load Failed", "Error 6336", "OK");
                // Shows the alert and then returns, so the device map is not built after a failed
                // load.
                return;
            }

            // Fills the device-by-Id map that the bandwidth scan uses for names and group lookups.
            foreach (var group in groups)
            {
                // Check to see if the avatar is empty loop through to get the groups 
                if (string.IsNullOrEmpty(group.Styles.Avatar))
                {
                    group.Styles.Avatar = "personGeneric.jpg";
                }
                foreach (var device in group.Devices)
                {
                    // Each entry gets a ChangeGroup handler that returns immediately.
                    Action<CommonGroupResponse> changer = async handler => { return; };
                    devices[device.Id] = new DeviceWithGroup
                    {
                        Group = group,
                        Data = device,
                        ChangeGroup = changer,
                    };
                }
            }

        }

        //This is a helper function to get a new device color every time in a way since this is just mock data
        private Color _getNewColor()
        {
            int index = _random.Next(0, _colorOptions.Count);
            Color color = Color.FromHex(_colorOptions[index]);
            _selectedColorOptions.Add(_colorOptions[index]);
            _colorOptions.RemoveAt(index);
            return color;
        }
        // A getter for Device Selected
        public Command OnDeviceSelected => new Command(async (obj) =>
        {
            // This is what we use for navigation when a device is selected then we pass that to the device page model
            BandwidthDisplayDataPoint _device = (BandwidthDisplayDataPoint)obj;
            // An "Unknown Device" row has no device to show.
            if (_device.Device == null)
                return;
            await CoreMethods.PushPageModel<DevicePageModel>(_device.Device);
        });
        // Opens the bandwidth details modal
        public Command OnSelected => new Command(async (obj) =>
        {
            // at the moment we do not need to pass anything to our modal
            await CoreMethods.PushPageModel<Modals.BandwidthDetailsPageModel>(null, false, true);
        });
        // Sets the data forward
        public Command OnArrowForwardClicked => new Command(() =>
        {
            _setDataSegments();
        });
        // Sets the data backwards
        public Command OnArrowBackwardClicked => new Command(() =>
        {
            _setDataSegments();
        });
        // Sets the data zoom
        public Command OnZoomInClicked => new Command(() =>
        {
            _setDataSegments();
        });
        // Sets the data zoom
        public Command OnZoomOutClicked => new Command(() =>
        {
            _setDataSegments();
        });
        //Randomly scales a mock data amount
        private double _getDataAmount(double seedAmount)
        {
            // Scales the seed by a factor from 0.8 up to just under 2.0; a seed of 10 gives
            // between 8 and 19.99.
            double factor = _random.Next(800, 2000) / 1000.0;
            return seedAmount * factor;
        }
    
        //Builds the mock chart segments for the BandwidthData
        private void _setDataSegments()
        {
            //BandwidthData - 0th block will always be the combined data, 1st block will always be the download data
            // 2nd block will always be the upload data.
            _bandwidthData = new List<List<BandwidthChartDataPoint>>();
            /// This is the Upload Chart
            //This fills the Upload chart up
            List<BandwidthChartDataPoint> uploadPoints = new List<BandwidthChartDataPoint>();

            // Upload points use the first chosen color, around a base of 50.6.
            double _block1Len = 50.64525;
            Color _block1Col = Color.FromHex(_selectedColorOptions[0]);
            uploadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 10, 24, 12, 34, 0),
                EndTime = new DateTime(2018, 10, 25, 12, 34, 0)
            });
            uploadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 10, 27, 15, 34, 0),
                EndTime = new DateTime(2018, 10, 28, 15, 34, 0)
            });
            uploadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 10, 30, 01, 30, 0),
                EndTime = new DateTime(2018, 10, 31, 01, 30, 0)
            });
            uploadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 01, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 02, 01, 30, 0)
            });
            uploadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 06, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 07, 01, 30, 0)
            });
            uploadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 10, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 11, 01, 30, 0)
            });
            uploadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 12, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 13, 01, 30, 0)
            });
            uploadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 20, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 21, 01, 30, 0)
            });
            uploadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 29, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 30, 01, 30, 0)
            });

            /// This is the Download Chart
            List<BandwidthChartDataPoint> downloadPoints = new List<BandwidthChartDataPoint>();

            // Download points use the second chosen color, around a base of 10. The zero point
            // below shows an empty period.
            _block1Len = 10.0f;
            _block1Col = Color.FromHex(_selectedColorOptions[1]);
            downloadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 10, 24, 12, 34, 0),
                EndTime = new DateTime(2018, 10, 25, 12, 34, 0)
            });
            downloadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 10, 27, 15, 34, 0),
                EndTime = new DateTime(2018, 10, 28, 15, 34, 0)
            });
            downloadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 10, 30, 01, 30, 0),
                EndTime = new DateTime(2018, 10, 31, 01, 30, 0)
            });
            downloadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 01, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 02, 01, 30, 0)
            });
            //just creating a … situation in the chart to ensure that it looks okay with no data.
            downloadPoints.Add(
                new BandwidthChartDataPoint
                {
                    DataAmount = 0,
                    Color = _block1Col,
                    StartTime = new DateTime(2018, 11, 06, 01, 30, 0),
                    EndTime = new DateTime(2018, 11, 07, 01, 30, 0)
                });
            downloadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 10, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 11, 01, 30, 0)
            });
            downloadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 12, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 13, 01, 30, 0)
            });
            downloadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 20, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 21, 01, 30, 0)
            });
            downloadPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 29, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 30, 01, 30, 0)
            });
            /// This is the Combined Chart
            List<BandwidthChartDataPoint> combinedPoints = new List<BandwidthChartDataPoint>();
            // Combined points are drawn in light gray around a base of 200.
            _block1Len = 200.0f;
            _block1Col = Color.FromRgb(220, 220, 220);
            combinedPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 10, 24, 12, 34, 0),
                EndTime = new DateTime(2018, 10, 25, 12, 34, 0)
            });
            combinedPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 10, 27, 15, 34, 0),
                EndTime = new DateTime(2018, 10, 28, 15, 34, 0)
            });
            combinedPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 10, 30, 01, 30, 0),
                EndTime = new DateTime(2018, 10, 31, 01, 30, 0)
            });
            combinedPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 01, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 02, 01, 30, 0)
            });
            combinedPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 06, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 07, 01, 30, 0)
            });
            combinedPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 10, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 11, 01, 30, 0)
            });
            combinedPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 12, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 13, 01, 30, 0)
            });
            combinedPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 20, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 21, 01, 30, 0)
            });
            combinedPoints.Add(new BandwidthChartDataPoint
            {
                DataAmount = _getDataAmount(_block1Len),
                Color = _block1Col,
                StartTime = new DateTime(2018, 11, 29, 01, 30, 0),
                EndTime = new DateTime(2018, 11, 30, 01, 30, 0)
            });
            /// Inputs these into the bandwidth data which is set to the chart
            /// The order is important here as it will change the way it functions 
            _bandwidthData.Add(combinedPoints);
            _bandwidthData.Add(downloadPoints);
            _bandwidthData.Add(uploadPoints);
        }
        /// <summary>
        /// Checks the plan entitlement again on every load, so a change of plan is picked up.
        /// Without detailed access it stops before any network call, clears loading and leaves the
        /// upgrade prompt visible.
        /// </summary>
        private async Task _LoadBandwidth()
        {
            // To check if they are on the free plan or not
            if (await Entitlements.AllowBandwidthDetailedAsync())
            {
                _UpdateAllowDetailedView(true);
            }
            else
            {
                _UpdateAllowDetailedView(false);
            }
            // If they are not get out of there
            if (!_allowDetailedView)
            {
                IsLoading = false;
                _updateUI();
                return;
            }

            // Resets the newest report time to a fixed early date so that the scan over the
            // periods can only move it forward.
            LatestBandwidthReportTime = new DateTime(1989,7,25);

            BandwidthDataDisplay display;
            try
            {
                userInfo = await _session.GetCachedAsync<CommonUserReturn>("User", _dataFactory.GetAuthenticatedUser(CredType.USER), null, false);
                /// Puts the data we fetched into the BandwidthDisplay
                display = await _GetAllTheBandwidthDataWeNeed(//Account UserGroup Data 
                    userInfo.AccountId, "detailed",
                    //Before time//After Time/Device/group
                    (double)EpochTools.ToUnixTime(BeforeTime, false).Value, (double)EpochTools.ToUnixTime(AfterTime, false).Value, null, null);
            }
            catch (Exception exception)
            {
                // A failed load shows the alert and leaves the loading state, keeping the last
                // totals.
                Console.WriteLine(exception);
                await CoreMethods.DisplayAlert("Bandwidth failed to update", "Error 6336", "OK");
                IsLoading = false;
                _updateUI();
                return;
            }
            // Sets the display for the chart
            BandwidthDisplay = display;
            // Checks to see wether we need to display the download data or not
            if (_isShowingDownload)
            {
                CurrentDisplayList = BandwidthDisplay.DeviceDownloadData;
                _SetDisplayTotals(BandwidthDisplay.TotalDeviceDownloadData);
            }
            else
            {
                CurrentDisplayList = BandwidthDisplay.DeviceUploadData;
                _SetDisplayTotals(BandwidthDisplay.TotalDeviceUploadData);
            }
            // If we have no data say we have no data lol
            HasData = CurrentDisplayList.Count > 0;
            // If we have data we are loaded
            IsLoading = false;
            
            _updateUI();
        }
        // Updates the page 
        private void _updateUI()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                RaisePropertyChanged(nameof(TotalRoundDisplayNumber));
                RaisePropertyChanged(nameof(TotalRoundDisplayMetric));
                RaisePropertyChanged(nameof(CurrentDisplayList));
                RaisePropertyChanged("PageLoaded");
                RaisePropertyChanged("ShowUpgradeNag");
                RaisePropertyChanged("IsLoading");
            });

        }

        //Handles pagination. Gets all the data we need over the time specified 
        private async Task<BandwidthDataDisplay> _GetAllTheBandwidthDataWeNeed(string accountId, string channel,
            double before, double after, object deviceId, object groupId)
        {

            var done = false;
            // Initializes the bandwidthResponse aka our data
            var responses = new List<InlineResponse2001>();
            // Path to last key value for pagination
            string LastEvaluatedKey = null;
            // Gets more data as needed
            BandwidthDataDisplay data = new BandwidthDataDisplay();
            var devicesByUpload = new Dictionary<string, BandwidthDisplayDataPoint>();
            var devicesByDownload = new Dictionary<string, BandwidthDisplayDataPoint>();
            while (!done)
            {
                //Here is where we fetch the data from the getter and store it until we pull it all in
                var response = await _dataFactory.ListBandwidthAsync(accountId, channel, before,
                    after, deviceId, groupId, LastEvaluatedKey, CredType.USER);
                responses.Add(response);
                // If we have an evaulated key we put it here
                LastEvaluatedKey = response.LastEvaluatedKey;
                // Loops till we are good
                if (!response.HasMore.HasValue || !response.HasMore.Value)
                {
                    done = true;
                }
            }

            // loops through all the returns to get the bandwidth data we need
            foreach (var bandwidthResponse in responses)
            {
                for (int i = 0; i < bandwidthResponse.Data.Count; i++)
                {
                    // Keeps the newest PeriodEnd seen across all pages. This only works because
                    // _LoadBandwidth first resets LatestBandwidthReportTime to an early fixed
                    // date.
                    var reportTime = EpochTools.FromUnixTime(bandwidthResponse.Data[i].PeriodEnd.Value);
                    if (reportTime > LatestBandwidthReportTime)
                    {
                        LatestBandwidthReportTime = reportTime;
                    }
                    var point = bandwidthResponse.Data[i];
                    // Puts a randomly ordered list of all devices in their respective bandwidth category
                    var allDevicesInDataPoint = point.Devices;
                    // The page totals come from each period's own consumed values, not from adding
                    // up the devices. The per-device percentages below are shares of these period
                    // totals.
                    data.TotalDeviceDownloadData += point.DownloadConsumed.Value;
                    data.TotalDeviceUploadData += point.UploadConsumed.Value;

                    foreach (var device in allDevicesInDataPoint)
                    {
                        // Devices missing from the group map keep the "Unknown Device" label and no
                        // device.
                        string deviceName = "Unknown Device";
                        DeviceWithGroup knownDevice;
                        if (devices.TryGetValue(device.DeviceId, out knownDevice))
                            deviceName = knownDevice.Data.Name;
                        // Total upload
                        if (devicesByUpload.ContainsKey(device.DeviceId) && device.UploadConsumed.HasValue)
                        {
                            devicesByUpload[device.DeviceId].Amount += device.UploadConsumed.Value;
                        }
                        else if (!devicesByUpload.ContainsKey(device.DeviceId) && device.UploadConsumed.HasValue)
                        {
                            devicesByUpload.Add(device.DeviceId, new BandwidthDisplayDataPoint(device.UploadConsumed.Value,
                                device.DeviceId, knownDevice, deviceName, BandwidthDisplayType.Device,
                                BandwidthDisplayMetric.Bytes));
                        }
                        // Total download
                        if (devicesByDownload.ContainsKey(device.DeviceId) && device.DownloadConsumed.HasValue)
                        {
                            devicesByDownload[device.DeviceId].Amount += device.DownloadConsumed.Value;
                        }
                        else if (!devicesByDownload.ContainsKey(device.DeviceId) && device.DownloadConsumed.HasValue)
                        {
                            devicesByDownload.Add(device.DeviceId, new BandwidthDisplayDataPoint(device.DownloadConsumed.Value,
                                device.DeviceId, knownDevice, deviceName, BandwidthDisplayType.Device,
                                BandwidthDisplayMetric.Bytes));
                        }
                    }
                }
            }

            // Converts our devices from bytes to standard metrics and their percentages
            foreach (KeyValuePair<string, BandwidthDisplayDataPoint> pair in devicesByUpload)
            {
                BandwidthDisplayDataPoint _point = _AdjustAmounts(pair.Value);
                pair.Value.DisplayAmount = _point.DisplayAmount;
                pair.Value.Metric = _point.GetMetricEnum();
                // Percentage is a fraction of the total, not a value from 0 to 100.
                // RoundPercentage rounds up, so a share of 0.123 becomes 13 and any nonzero share
                // shows at least 1.
                pair.Value.Percentage = _point.Amount / data.TotalDeviceUploadData;
                pair.Value.RoundPercentage = (int) System.Math.Ceiling(pair.Value.Percentage * 100);
                data.DeviceUploadData.Add(pair.Value);
            }
            foreach (KeyValuePair<string, BandwidthDisplayDataPoint> pair in devicesByDownload)
            {
                BandwidthDisplayDataPoint _point = _AdjustAmounts(pair.Value);
                pair.Value.DisplayAmount = _point.DisplayAmount;
                pair.Value.Metric = _point.GetMetricEnum();
                pair.Value.Percentage = _point.Amount / data.TotalDeviceDownloadData;
                pair.Value.RoundPercentage = (int)System.Math.Ceiling(pair.Value.Percentage * 100);
                data.DeviceDownloadData.Add(pair.Value);
            }
            // This lets us sort and put all the lists in order for reorganization of data
            data.DeviceDownloadData = new ObservableCollection<BandwidthDisplayDataPoint>(
                    data.DeviceDownloadData.OrderByDescending(x => x.Amount).ToList());
            data.DeviceUploadData = new ObservableCollection<BandwidthDisplayDataPoint>(
                    data.DeviceUploadData.OrderByDescending(x => x.Amount).ToList());

            return data;
        }
        
        //This Sets the metric to where it's supposed to be
        private BandwidthDisplayDataPoint _AdjustAmounts(BandwidthDisplayDataPoint dataPoint)
        {
            if (dataPoint.Amount > 999999999)
            {
                dataPoint.DisplayAmount = Tools.BytesToGigaBytes(dataPoint.Amount);
                dataPoint.Metric = BandwidthDisplayMetric.GB;
            }
            else if (dataPoint.Amount > 999999)
            {
                // The MB and KB branches cast to int first. Amounts here stay under one billion,
                // so the cast fits in an int.
                dataPoint.DisplayAmount = Tools.BytesToMegaBytes((int)dataPoint.Amount);
                dataPoint.Metric = BandwidthDisplayMetric.MB;
            }
            else if (dataPoint.Amount > 999)
            {
                dataPoint.DisplayAmount = Tools.BytesToKiloBytes((int)dataPoint.Amount);
                dataPoint.Metric = BandwidthDisplayMetric.KB;
            }
            return dataPoint;
        }
        // Sets the total in the center in the view
        private void _SetDisplayTotals(double amount)
        {
            if (amount > 999999999)
            {
                TotalRoundDisplayNumber = Tools.BytesToGigaBytes(amount);
                TotalRoundDisplayMetric = "GB";
            }
            else if (amount > 999999)
            {
                // The amount is below one billion in this branch, so the int cast cannot overflow.
                TotalRoundDisplayNumber = Tools.BytesToMegaBytes((int)amount);
                TotalRoundDisplayMetric = "MB";
            }
            else if (amount > 999)
            {
                TotalRoundDisplayNumber = Tools.BytesToKiloBytes((int)amount);
                TotalRoundDisplayMetric = "KB";
            }
            else
            {
                TotalRoundDisplayNumber = amount;
                TotalRoundDisplayMetric = "Bytes";
            }
        }
        // Sets the page allow detailed view call then set the nag to show there's the premium upgrade
        private void _UpdateAllowDetailedView(bool isAllowed)
        {
            _allowDetailedView = isAllowed;
            RaisePropertyChanged("AllowDetailedView");
            RaisePropertyChanged("ShowUpgradeNag");
        }
       
        
        #region Overridden Methods

        /// <summary>
        /// Event handler for the page is appearing event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // The way it works, the chart labels will change from small time increments to large time increments depending on the time difference between the selected dates
            // @before is the current date time == DateTime.Now
            // Grab the bandwidth datapoints using these before and after times
            ThreadPool.QueueUserWorkItem(async o =>
            {
                try
                {
                    userInfo = await _session.GetCachedAsync<CommonUserReturn>("User", _dataFactory.GetAuthenticatedUser(CredType.USER), null, false);
                    groups = await _session.GetCachedAsync<Collection<CommonGroupResponse>>("Groups", _dataFactory.GetGroups(userInfo.AccountId, CredType.USER), null, false);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    await CoreMethods.DisplayAlert("Bandwidth failed to update", "Error 6336", "OK");
                    IsLoading = false;
                    _updateUI();
                    return;
                }
                // Existing map entries are overwritten by device Id, so a device that moved to
                // another group points at its new group.
                foreach (var group in groups)
                {
                    // Checks to see if the group does not have an avatar then it generates a generic one 
                    if (string.IsNullOrEmpty(group.Styles.Avatar))
                    {
                        group.Styles.Avatar = "personGeneric.jpg";
                    }
                    foreach (var device in group.Devices)
                    {
                        Action<CommonGroupResponse> changer = async handler => { return; };
                        devices[device.Id] = new DeviceWithGroup
                        {
                            Group = group,
                            Data = device,
                            ChangeGroup = changer,
                        };
                    }
                }
                /// Loads the bandwidth with the set before and after time
                // @before will stay at the current time
                // Chart will reload after the bandwidth load
                await _LoadBandwidth();
            });
            //Subscribes to the message returned from the modal page causing the chart labels to display correctly (weekly, monthly or yearly)
            MessagingService.Current.Subscribe<int>("BandwidthIntervalUpdated", (x, index) =>
            {
                // Changes the after time for the chart labels; the window ends now
                BeforeTime = DateTime.Now;
                if (index == 0)
                {
                    AfterTime = DateTime.Now.AddSeconds(-599);

                }
                if (index == 1)
                {
                    AfterTime = DateTime.Now.AddSeconds(-3899);
                }
                else if (index == 2)
                {
                    AfterTime = DateTime.Now.AddSeconds(-86699);
                }
                else if (index == 3)
                {
                    AfterTime = DateTime.Now.AddSeconds(-259499);
                }
                // Sets loading and refreshes the upgrade prompt before the reload starts, so old
                // totals are not shown as current.
                IsLoading = true;
                RaisePropertyChanged("ShowUpgradeNag");
                ThreadPool.QueueUserWorkItem(o => {
                    _LoadBandwidth();
                });

            });
            // Helps subscribe us to the upload and download values
            MessagingService.Current.Subscribe<int>("BandwidthDownUpChanged", (x, index) =>
            {
                if (index == 0)
                {
                    _isShowingDownload = true;
                    CurrentDisplayList = BandwidthDisplay.DeviceDownloadData;
                    _SetDisplayTotals(BandwidthDisplay.TotalDeviceDownloadData);
                }
                else
                {
                    _isShowingDownload = false;
                    CurrentDisplayList = BandwidthDisplay.DeviceUploadData;
                    _SetDisplayTotals(BandwidthDisplay.TotalDeviceUploadData);
                }
            });
        }
        /// <summary>
        /// Event handler for the page is disappearing event, used to unsubscribe all the message events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            MessagingService.Current.Unsubscribe<int>("BandwidthIntervalUpdated");
            MessagingService.Current.Unsubscribe<int>("BandwidthDownUpChanged");
        }

        #endregion
    }
}
