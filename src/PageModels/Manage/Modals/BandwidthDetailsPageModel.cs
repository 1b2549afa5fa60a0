/*
 * Shows bandwidth details for a chosen time interval: the total data moved, a download/upload
 * figure and a ranked list of devices. The interval is edited through two five-part pickers (year,
 * abbreviated month, day, hour, minute); their setters parse the parts into StartDate and EndDate,
 * while OldStartDate and OldEndDate hold the last committed interval. ShowUpdateButtons compares
 * the two pairs, OnUpdateInterval commits the picked dates and OnUpdateIntervalCanceled rebuilds
 * the pickers from the committed ones. Init must receive a BandwidthChartDataPoint and seeds both
 * pairs from its times.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Acr.UserDialogs;
using FormsToolkit;
using FreshMvvm;
using BrivoNex.CustomClasses;
using BrivoNex.Models.Manage;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class BandwidthDetailsPageModel : FreshBasePageModel
    {
        #region PROPERTIES
        /// <summary>
        /// A plain List, so Add calls made after assignment raise no change notification of their
        /// own.
        /// </summary>
        private List<BandwidthDevice> topDataDevices;
        public List<BandwidthDevice> TopDataDevices
        {
            get { return topDataDevices; }
            private set
            {
                if (Equals(topDataDevices, value))
                    return;

                topDataDevices = value;
                RaisePropertyChanged(nameof(TopDataDevices));
            }
        }

        private bool isLoaded;
        public bool IsLoaded
        {
            get { return isLoaded; }
            private set
            {
                if (isLoaded == value)
                    return;
                isLoaded = value;
                RaisePropertyChanged(nameof(IsLoaded));
            }
        }

        private bool isDownload;
        public bool IsDownload
        {
            get { return isDownload; }
            private set
            {
                if (isDownload == value)
                    return;
                isDownload = value;
                RaisePropertyChanged(nameof(IsDownload));
            }
        }

        /// <summary>
        /// Computed rather than stored: it is true as soon as either picked date differs from its
        /// committed counterpart. That is why every date setter raises this name.
        /// </summary>
        public bool ShowUpdateButtons
        {
            get
            {
                var startChange = !OldStartDate.Equals(StartDate);
                var endChange = !OldEndDate.Equals(EndDate);
                return (endChange || startChange);
            }
        }

        private DateTime startDate;
        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                if (DateTime.Equals(startDate, value))
                    return;

                startDate = value;

                // The command properties build a new Command on every read, so raising their names
                // makes bindings fetch fresh instances whenever a date changes.
                RaisePropertyChanged(nameof(ShowUpdateButtons));
                RaisePropertyChanged(nameof(OnUpdateIntervalCanceled));
                RaisePropertyChanged(nameof(OnUpdateInterval));

                RaisePropertyChanged(nameof(StartDate));
            }
        }

        private DateTime endDate;
        public DateTime EndDate
        {
            get { return endDate; }
            set
            {
                if (DateTime.Equals(endDate, value))
                    return;

                endDate = value;

                RaisePropertyChanged(nameof(ShowUpdateButtons));
                RaisePropertyChanged(nameof(OnUpdateIntervalCanceled));
                RaisePropertyChanged(nameof(OnUpdateInterval));

                RaisePropertyChanged(nameof(EndDate));
            }
        }

        /// <summary>
        /// Last committed start. Only Init and OnUpdateInterval set it, and cancelling restores the
        /// picker to it.
        /// </summary>
        private DateTime oldStartDate;
        public DateTime OldStartDate
        {
            get { return oldStartDate; }
            private set
            {
                if (DateTime.Equals(oldStartDate, value))
                    return;

                oldStartDate = value;

                RaisePropertyChanged(nameof(ShowUpdateButtons));
                RaisePropertyChanged(nameof(OnUpdateIntervalCanceled));

                RaisePropertyChanged(nameof(OldStartDate));
            }
        }

        private DateTime oldEndDate;
        public DateTime OldEndDate
        {
            get { return oldEndDate; }
            private set
            {
                if (DateTime.Equals(oldEndDate, value))
                    return;

                oldEndDate = value;

                RaisePropertyChanged(nameof(ShowUpdateButtons));
                RaisePropertyChanged(nameof(OnUpdateIntervalCanceled));

                RaisePropertyChanged(nameof(OldEndDate));
            }
        }

        private int totalDownload;
        public int TotalDownload
        {
            get { return totalDownload; }
            private set
            {
                if (totalDownload == value)
                    return;
                totalDownload = value;
                RaisePropertyChanged(nameof(TotalDownload));
            }
        }

        private int totalUpload;
        public int TotalUpload
        {
            get { return totalUpload; }
            private set
            {
                if (totalUpload == value)
                    return;
                totalUpload = value;
                RaisePropertyChanged(nameof(TotalUpload));
            }
        }

        /// <summary>
        /// Holds either TotalDownload or TotalUpload, depending on the toggle index received
        /// through the messaging service.
        /// </summary>
        private int totalDataUsed;
        public int TotalDataUsed
        {
            get { return totalDataUsed; }
            private set
            {
                if (totalDataUsed == value)
                    return;
                totalDataUsed = value;
                RaisePropertyChanged(nameof(TotalDataUsed));
            }
        }

        private ObservableCollection<object> startDatePickerFormat;
        private ObservableCollection<object> endDatePickerFormat;

        /// <summary>
        /// Stores a collection without parsing it. The public StartDatePickerFormat setter is the
        /// one that checks and converts the value.
        /// </summary>
        private ObservableCollection<object> _startDatePickerFormat
        {
            get { return startDatePickerFormat; }
            set
            {
                if (Equals(startDatePickerFormat, value))
                    return;

                startDatePickerFormat = value;
                RaisePropertyChanged(nameof(StartDatePickerFormat));
                RaisePropertyChanged(nameof(_startDatePickerFormat));
            }
        }

        private ObservableCollection<object> _endDatePickerFormat
        {
            get { return endDatePickerFormat; }
            set
            {
                if (Equals(endDatePickerFormat, value))
                    return;

                endDatePickerFormat = value;
                RaisePropertyChanged(nameof(EndDatePickerFormat));
                RaisePropertyChanged(nameof(_endDatePickerFormat));
            }
        }
        #region ACCESSORS
        public ObservableCollection<object> StartDatePickerFormat
        {
            get
            {
                return _startDatePickerFormat;
            }
            set
            {
                if (Equals(StartDatePickerFormat, value))
                    return;

                // Only a full five-part value is converted and stored. Any other count leaves both
                // the stored collection and StartDate unchanged but still raises the change, so
                // bindings re-read the last valid value. The equality check above compares
                // references, so a new collection holding the same parts still gets through.
                if (value.Count == 5)
                {
                    // StartDate is set before the collection is stored. Its setter does nothing
                    // when the parsed value equals the current one.
                    StartDate = _GetDateTimeFromPicker(value);
                    _startDatePickerFormat = value;

                    RaisePropertyChanged(nameof(ShowUpdateButtons));
                }
                RaisePropertyChanged(nameof(StartDatePickerFormat));
            }
        }

        public ObservableCollection<object> EndDatePickerFormat
        {
            get
            {
                return _endDatePickerFormat;
            }
            set
            {
                if (Equals(EndDatePickerFormat, value))
                    return;

                // Same rule as the start picker: a five-part value becomes EndDate, and any other
                // value is refused but still notified.
                if (value.Count == 5)
                {
                    EndDate = _GetDateTimeFromPicker(value);
                    _endDatePickerFormat = value;

                    RaisePropertyChanged(nameof(ShowUpdateButtons));
                }
                RaisePropertyChanged(nameof(EndDatePickerFormat));
            }
        }
        #endregion
        #endregion

        #region FIELDS

        private IUserDialogs _userDialogs;
        #endregion

        #region CONSTRUCTOR
        public BandwidthDetailsPageModel(IUserDialogs userDialogs)
        {
            _userDialogs = userDialogs;
            // Starts with an empty list and unloaded, so the view has something to bind to before
            // Init runs.
            TopDataDevices = new List<BandwidthDevice>();
            IsLoaded = false;
        }
        #endregion

        #region NAVIGATION
        public override void Init(object initData)
        {
            base.Init(initData);
            // The init data must be a non-null BandwidthChartDataPoint. Any other value throws,
            // either here or when its times are read below.
            var data = (BandwidthChartDataPoint)initData;
            // Five fixed rows, ordered by descending DataAmount, each with its own color. They are
            // appended to the list created in the constructor.
            TopDataDevices.Add(new BandwidthDevice()
            {
                DeviceName = "Galaxy S9+",
                DataAmount = 945.32,
                DataPercentage = 47.2,
                DeviceId = "SQ8LT31",
                CoordinatedColor = Color.FromHex("#289183")
            });
            TopDataDevices.Add(new BandwidthDevice()
            {
                DeviceName = "SmartThings",
                DataAmount = 932.02,
                DataPercentage = 30.1,
                DeviceId = "SQ8LT32",
                CoordinatedColor = Color.FromHex("#286091")
            });
            TopDataDevices.Add(new BandwidthDevice()
            {
                DeviceName = "Frogger",
                DataAmount = 320.99,
                DataPercentage = 20.3,
                DeviceId = "SQ8LT33",
                CoordinatedColor = Color.FromHex("#EF476F")
            });
            TopDataDevices.Add(new BandwidthDevice()
            {
                DeviceName = "SmartSwing",
                DataAmount = 100.62,
                DataPercentage = 5.7,
                DeviceId = "SQ8LT34",
                CoordinatedColor = Color.FromHex("#212626")
            });
            TopDataDevices.Add(new BandwidthDevice()
            {
                DeviceName = "Galaxy S5",
                DataAmount = 63.56,
                DataPercentage = 3.2,
                DeviceId = "SQ8LT35",
                CoordinatedColor = Color.FromHex("#FCDE9C")
            });

            TotalDownload = 200;
            TotalUpload = 5;

            // The view starts on the download figure, which matches toggle index 0 in the message
            // handler.
            TotalDataUsed = TotalDownload;

            StartDatePickerFormat = _SetDateTimePicker(data.StartTime);
            EndDatePickerFormat = _SetDateTimePicker(data.EndTime);
            // The committed dates are parsed back from the pickers rather than copied from data,
            // so both pairs lose the same seconds and compare equal. For example, a start of
            // 10:15:42 becomes 10:15:00 in both StartDate and OldStartDate, so ShowUpdateButtons
            // starts false.
            OldStartDate = _GetDateTimeFromPicker(StartDatePickerFormat);
            OldEndDate = _GetDateTimeFromPicker(EndDatePickerFormat);
            IsLoaded = true;

            // Raised once more because the date setters above fired this name while the committed
            // dates were still at their defaults, when it could read true.
            RaisePropertyChanged(nameof(ShowUpdateButtons));
        }
        #endregion

        #region EVENT HANDLERS
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Index 0 selects the download total and any other index selects upload. This
            // subscription is paired with the Unsubscribe in ViewIsDisappearing.
            MessagingService.Current.Subscribe<int>("BandwidthDetailsToggledUpDown", (service, index) =>
            {
                if (index == 0)
                {
                    TotalDataUsed = TotalDownload;
                }
                else
                {
                    TotalDataUsed = TotalUpload;
                }
            });
        }
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            MessagingService.Current.Unsubscribe<int>("BandwidthDetailsToggledUpDown");
        }
        #endregion

        #region COMMAND PROPERTIES
        public Command OnStartDateClicked => new Command(() =>
        {
        });
        public Command OnEndDateClicked => new Command(() =>
        {
            IsDownload = true;
        });

        public Command OnToggleDownloadUpload => new Command(async () =>
        {
            IsDownload = true;
        });

        public Command OnDoneClicked => new Command(async () =>
        {
            await CoreMethods.PopPageModel(false, true);
        });

        public Command OnDeviceSelected => new Command(async (obj) =>
        {

        });

        /// <summary>
        /// Rebuilding a picker from its committed date goes through the public setter, which parses
        /// the value back and so also resets StartDate or EndDate. A side whose date did not change
        /// is left alone.
        /// </summary>
        public Command OnUpdateIntervalCanceled => new Command(() =>
        {
            if (!OldStartDate.Equals(StartDate))
            {
                StartDatePickerFormat = _SetDateTimePicker(OldStartDate);
            }

            if (!OldEndDate.Equals(EndDate))
            {
                EndDatePickerFormat = _SetDateTimePicker(OldEndDate);
            }

            RaisePropertyChanged(nameof(ShowUpdateButtons));
        });

        public Command OnUpdateInterval => new Command(() =>
        {
            // Save current values for compairison later
            OldStartDate = StartDate;
            OldEndDate = EndDate;

            // Force a reload
            IsLoaded = false;
            RaisePropertyChanged(nameof(ShowUpdateButtons));
            // IsLoaded is true on entry, so dropping it to false and back produces two change
            // events for bound views. A single assignment of true would raise nothing.
            IsLoaded = true;
        });

        #endregion

        #region HELPERS
        /// <summary>
        /// Builds the five picker parts from a DateTime, dropping seconds. Day, hour and minute are
        /// padded to two digits, so day 3, hour 7 and minute 5 give "03", "07" and "05". The year
        /// is written unpadded.
        /// </summary>
        private ObservableCollection<object> _SetDateTimePicker(DateTime time)
        {
            var col = new ObservableCollection<object>();
            col.Add(time.Date.Year.ToString());
            // Uses the current culture's abbreviated month name, which _GetDateTimeFromPicker
            // parses back with the "MMM" format in the same culture.
            col.Add(DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(time.Date.Month));
            if (time.Date.Day < 10)
            {
                col.Add("0" + time.Date.Day.ToString());
            }
            else
            {
                col.Add(time.Date.Day.ToString());
            }
            if (time.Hour < 10)
            {
                col.Add("0" + time.Hour.ToString());
            }
            else
            {
                col.Add(time.Hour.ToString());
            }
            if (time.Minute < 10)
            {
                col.Add("0" + time.Minute.ToString());
            }
            else
            {
                col.Add(time.Minute.ToString());
            }
            return col;
        }

        /// <summary>
        /// Reverses _SetDateTimePicker. A collection without exactly five parts yields the current
        /// local time to the minute. Otherwise each part must be a string, the numbers must parse,
        /// and the month must match one of the current culture's abbreviated names, or this throws.
        /// Seconds are always zero.
        /// </summary>
        private DateTime _GetDateTimeFromPicker(ObservableCollection<object> currentCollection)
        {
            // Defaults
            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            int day = DateTime.Now.Day;
            int hour = DateTime.Now.Hour;
            int min = DateTime.Now.Minute;

            if (currentCollection.Count != 5) { return new DateTime(year, month, day, hour, min, 0); }

            year = Int32.Parse((string)currentCollection[0]);
            month = DateTime.ParseExact((string)currentCollection[1], "MMM", CultureInfo.CurrentCulture).Month;
            day = Int32.Parse((string)currentCollection[2]);
            hour = Int32.Parse((string)currentCollection[3]);
            min = Int32.Parse((string)currentCollection[4]);

            return new DateTime(year, month, day, hour, min, 0);
        }

        #endregion
    }
}
