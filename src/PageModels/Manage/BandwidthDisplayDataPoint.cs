/*
 * Describes one share of bandwidth use: a raw amount, a separate display amount, a percentage with
 * its rounded form, and the device, label, type and unit it belongs to. Every setter except Metric
 * raises PropertyChanged only when the value changes. Points sort by Amount through IComparable,
 * and the unit is kept as an enum but shown to bindings as text.
 */
using System;
using System.ComponentModel;
using FreshMvvm;
using BrivoNex.Models.Manage;

namespace BrivoNex.PageModels.Manage
{

    public class BandwidthDisplayDataPoint : IComparable, INotifyPropertyChanged
    {
        private double _amount;
        private double _displayAmount;

        private double _percentage;
        private int _roundPercentage;
        private string _id;

        private DeviceWithGroup _device;
        private string _label;


        private BandwidthDisplayType _type;
        private BandwidthDisplayMetric _metric;

        public double Amount {
            get { return _amount; }
            set
            {
                if (_amount == value)
                return;
                _amount = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Amount)));
            }
        }

        public double DisplayAmount{
            get { return _displayAmount; }
            set
            {
            if (_displayAmount == value)
                return;
            _displayAmount = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayAmount)));
            }
        }

        public double Percentage
        {
            get { return _percentage; }
            set
            {
                if (_percentage == value)
                return;
                _percentage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Percentage)));      
            }
        }

        public int RoundPercentage
        {
            get { return _roundPercentage; }
            set
            {
                if (_roundPercentage == value)
                return;

                _roundPercentage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RoundPercentage))); 
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                // Case is ignored, so changing "abc" to "ABC" keeps "abc" stored and raises no
                // event. A null and a non-null value still count as different.
                if (string.Equals(_id, value, StringComparison.OrdinalIgnoreCase))
                return;
            
                _id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Id)));   
            }
        }

        public DeviceWithGroup Device
        {
            get { return _device; }
            set
            {
                if (Equals(_device, value))
                return;

                _device = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Device)));  
            }
        }

        public string Label
        {
            get { return _label; }
            set
            {
                // Same case-insensitive rule as Id: a label that differs only in letter case is
                // not stored.
                if (string.Equals(_label, value, StringComparison.OrdinalIgnoreCase))
                return;


                _label = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Label)));   
            }
        }


        public BandwidthDisplayType Type
        {
            get { return _type; }
            set
            {
                if (_type == value)
                return;

                _type = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Type)));    
            }
        }


        /// <summary>
        /// The property is typed as object so bindings read text while callers write the enum. The
        /// getter returns the unit's string, and the setter needs a boxed BandwidthDisplayMetric
        /// and casts it. With no equality check, every assignment raises the event.
        /// </summary>
        public object Metric
        {
            get { return _convertMetricToString(_metric); }
            set
            {
                _metric = (BandwidthDisplayMetric)value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Metric)));   
            }
        }

        public BandwidthDisplayDataPoint(double amount, string id, DeviceWithGroup device, string label, BandwidthDisplayType type, BandwidthDisplayMetric metric)
        {
            Amount = amount;
            // DisplayAmount starts as a copy of the raw amount; later changes to either one leave
            // the other untouched.
            DisplayAmount = amount;
            Id = id;
            Device = device;
            Label = label;
            Type = type;
            Metric = metric;
            // Both shares already default to 0, so these lines change nothing and raise no event.
            Percentage = 0;
            RoundPercentage = 0;
        }

            

        public int CompareTo(object obj)
        {
            // Points are ordered by Amount: a point of 2.5 sorts before one of 4.0, because
            // CompareTo returns a negative number.
            if (obj is BandwidthDisplayDataPoint other)
                return Amount.CompareTo(other.Amount);
            // Any other argument goes to double.CompareTo(object), which returns 1 for null and
            // throws ArgumentException for anything but a boxed double.
            return Amount.CompareTo(obj);
        }

        //Public methods
        public BandwidthDisplayMetric GetMetricEnum()
        {
            // Returns the stored enum, for code that needs the unit itself rather than the text
            // the Metric getter gives.
            return _metric;
        }
            

        private string _convertMetricToString(BandwidthDisplayMetric metric)
        {
            // Each known unit maps to its display text; any value not listed falls back to
            // "Bytes", the same text as Bytes itself.
            switch (metric)
            {
            case BandwidthDisplayMetric.GB:
                return "GB";
            case BandwidthDisplayMetric.MB:
                return "MB";
            case BandwidthDisplayMetric.KB:
                return "KB";
            case BandwidthDisplayMetric.Bytes:
                return "Bytes";
            case BandwidthDisplayMetric.Mbps:
                return "Mbps";
            case BandwidthDisplayMetric.Kbps:
                return "Kbps";
            default:
                return "Bytes";
            }
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local keeps a subscriber removed between the check and the
            // call from causing a null invoke.
            var changed = PropertyChanged;

            if (changed != null)
                changed(this, eventArgs);
        }
        #endregion
    }
}
