/*
 * Holds the filter choices for a history query: device, group, type, category, domain, a noise
 * flag and an after/before time range. It also carries a callback that hands the filters back.
 * DateAndTime keeps a date and a time of day separately. It yields a combined DateTime only once
 * HasChanged has been set.
 */
using System;
using IO.Swagger.Model;

namespace BrivoNex.Models.Manage
{
    public class HistoryFilters
    {
        CommonGroupResponseDevices _device;
        public CommonGroupResponseDevices Device
        {
            get => _device;
            set
            {
                _device = value;
            }
        }

        CommonGroupResponse _group;
        public CommonGroupResponse Group
        {
            get => _group;
            set
            {
                _group = value;
            }
        }
        string _type;
        public string Type
        {
            get => _type;
            set 
            {
                _type = value;
            }
        }

        string _category;
        public string Category
        {
            get => _category;
            set
            {
                _category = value;
            }
        }
        /// <summary>
        /// Both bounds start as new instances stamped with the current date and time. They cannot
        /// be read with GetDateTime until HasChanged is set.
        /// </summary>
        DateAndTime _after = new DateAndTime();
        public DateAndTime After
        {
            get => _after;
            set
            {
                _after = value;
            }
        }
        DateAndTime _before = new DateAndTime();
        public DateAndTime Before
        {
            get => _before;
            set
            {
                _before = value;
            }
        }

        bool _noise;
        public bool Noise
        {
            get => _noise;
            set
            {
                _noise = value;
            }
        }

        string _domain;
        public string Domain
        {
            get => _domain;
            set
            {
                _domain = value;
            }
        }

        public HistoryFiltersCallback Callback { get; set; }
    }

    public class DateAndTime
    {
        /// <summary>
        /// GetDateTime uses only the year, month and day of this value.
        /// </summary>
        DateTime _date = DateTime.Now;
        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
            }
        }

        TimeSpan _time = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
        public TimeSpan Time
        {
            get => _time;
            set
            {
                _time = value;
            }
        }

        /// <summary>
        /// Starts false; GetDateTime throws until something sets it true.
        /// </summary>
        bool _hasChanged = false;
        public bool HasChanged
        {
            get => _hasChanged;
            set
            {
                _hasChanged = value;
            }

        }

        /// <summary>
        /// Combines the calendar day of Date with the hours, minutes and seconds of Time.
        /// Milliseconds and whole days of the TimeSpan are dropped, so a Time of 1 day 2:30:00
        /// gives 02:30:00.
        /// </summary>
        public DateTime GetDateTime()
        {
            if (!_hasChanged) {
                throw new Exception("The DateAndTime never changed.");
            }

            DateTime newVal = default(DateTime);
            try {
                newVal = new DateTime(_date.Year, _date.Month, _date.Day, _time.Hours, _time.Minutes, _time.Seconds);
            }
            catch (Exception e) {
                // Any constructor failure, such as a negative TimeSpan giving negative hours, is
                // rethrown as a plain Exception without the original as its inner exception.
                throw new Exception("Parsing Error.");
            }
            
            return newVal; 
        }
    }


}
