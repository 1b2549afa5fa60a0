/*
 * Holds bindable values for two displays: a speed test result with a derived bar width and colors,
 * and a single bandwidth measurement. Each setter stores a new value and raises PropertyChanged
 * only when it differs from the stored one, so bound views refresh without redundant events. The
 * speed test class derives its percentage, bar basis and colors once, in its constructor; later
 * changes to ActualSpeed or SpeedPaidFor do not recompute them.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrivoNex.PageModels.Manage
{
    /// <summary>
    /// Speed test values, with the percentage and colors worked out from measured speed against
    /// paid-for speed.
    /// </summary>
    public class SpeedTestWidgetData : INotifyPropertyChanged
    {
        private double _actualSpeed;
        private double _speedPaidFor;
        private Color _speedColor;
        private Color _uploadSpeedColor;
        /// <summary>
        /// Relative bar width, kept within 0 to 1 so the bar never overflows its container.
        /// </summary>
        private FlexBasis _speedPercentageBasis;
        /// <summary>
        /// Rounded whole percentage used to pick colors; unlike the basis it is not clamped, so it
        /// can exceed 100.
        /// </summary>
        private int _speedPercentageInt;

        public double ActualSpeed
        {
            get { return _actualSpeed; }
            set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (_actualSpeed == value)
                    return;

                _actualSpeed = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActualSpeed)));
            }
        }
        public double SpeedPaidFor
        {
            get { return _speedPaidFor; }
            set
            {
                if (_speedPaidFor == value)
                    return;

                _speedPaidFor = value;
                
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SpeedPaidFor)));
            }
        }
        public Color SpeedColor
        {
            get { return _speedColor; }
            set
            {
                if (_speedColor == value)
                    return;

                _speedColor = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SpeedColor)));
            }
        }

        public Color UploadSpeedColor
        {
            get { return _uploadSpeedColor; }
            set
            {
                if (_uploadSpeedColor == value)
                    return;

                _uploadSpeedColor = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UploadSpeedColor)));
            }
        }

        public FlexBasis SpeedPercentage
        {
            get { return _speedPercentageBasis; }
            set
            {
                if (EqualityComparer<FlexBasis>.Default.Equals(_speedPercentageBasis, value))
                    return;

                _speedPercentageBasis = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SpeedPercentage)));
            }
        }

        public int _speedPercentage
        {
            get { return _speedPercentageInt; }
            set
            {
                if (_speedPercentageInt == value)
                    return;

                _speedPercentageInt = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(_speedPercentage)));
            }
        }

        /// <summary>
        /// Application.Current must already hold Color resources keyed "Primary", "CautionColor"
        /// and "ErrorColor", or the lookups and casts below fail.
        /// </summary>
        public SpeedTestWidgetData(double actualSpeed, double speedPaidFor)
        {
            ActualSpeed = actualSpeed;
            SpeedPaidFor = speedPaidFor;

            // Example: 80 measured against 100 paid gives 0.8, an 80 percent integer and a basis
            // of 0.8.
            var decimalPercentage = ActualSpeed / SpeedPaidFor;

            // Computed before clamping, so 120 against 100 gives 120 here while the basis below
            // becomes 1.
            _speedPercentage = (int)Math.Round((ActualSpeed / SpeedPaidFor) * 100);

            // Clamping keeps the relative FlexBasis between empty and full width.
            if (decimalPercentage < 0)
            {
                decimalPercentage = 0;
            }
            else if (decimalPercentage > 1)
            {
                decimalPercentage = 1;
            }

            SpeedPercentage = new FlexBasis((float)decimalPercentage, isRelative: true);

            // Thresholds checked from highest down: 75 and above uses Primary, 45 to 74 uses
            // CautionColor, anything lower uses ErrorColor.
            if (_speedPercentage >= 75)
            {
                SpeedColor = (Color)Application.Current.Resources["Primary"];
                // Only the top band gives the upload color its own fixed grey; the other bands
                // reuse the speed color.
                UploadSpeedColor = Color.FromHex("#D8D9DA");
            }
            else if (_speedPercentage >= 45)
            {
                SpeedColor = (Color)Application.Current.Resources["CautionColor"];
                UploadSpeedColor = (Color)Application.Current.Resources["CautionColor"];
            }
            else
            {
                SpeedColor = (Color)Application.Current.Resources["ErrorColor"];
                UploadSpeedColor = (Color)Application.Current.Resources["ErrorColor"];
            }
        }

        /// <summary>
        /// Marks the event's backing field non-serialized so subscribers are left out when the
        /// object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate first means a handler removed after the null check cannot make
            // the call hit null.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, eventArgs);
            }
        }
    }

    /// <summary>
    /// One bandwidth reading: an amount consumed and the time it was measured, with the same change
    /// notification as above.
    /// </summary>
    public class BandwidthWidgetDataObject : INotifyPropertyChanged
    {
        private double _amountConsumed;
        private DateTime _measurementTime;

        public double AmountConsumed
        {
            get { return _amountConsumed; }
            set
            {
                if (_amountConsumed == value)
                    return;

                _amountConsumed = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AmountConsumed)));
            }
        }

        public DateTime MeasurementTime
        {
            get { return _measurementTime; }
            set
            {
                // DateTime equality compares ticks only, so the same instant in a different Kind
                // counts as unchanged.
                if (DateTime.Equals(_measurementTime, value))
                    return;

                _measurementTime = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MeasurementTime)));
            }
        }

        /// <summary>
        /// Going through the setters raises PropertyChanged, but no handler can be attached yet
        /// during construction.
        /// </summary>
        public BandwidthWidgetDataObject(double amountConsumed, DateTime measurementTime)
        {
            AmountConsumed = amountConsumed;
            MeasurementTime = measurementTime; 
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
