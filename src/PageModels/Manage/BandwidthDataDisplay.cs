/*
 * Holds the two series of per-device bandwidth points, download and upload, along with their two
 * totals, for a page to bind to. Each setter raises PropertyChanged only when the new value
 * differs from the stored one, so bindings refresh once per real change. The constructor starts
 * both series as empty collections and both totals at zero.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using FreshMvvm;
using BrivoNex.Models.Manage;

namespace BrivoNex.PageModels.Manage
{
    public class BandwidthDataDisplay : INotifyPropertyChanged
        {
            private ObservableCollection<BandwidthDisplayDataPoint> deviceDownloadData;
            private ObservableCollection<BandwidthDisplayDataPoint> deviceUploadData;
            private double totalDeviceDownloadData;
            private double totalDeviceUploadData;

            public ObservableCollection<BandwidthDisplayDataPoint> DeviceDownloadData
            {
                get { return deviceDownloadData; }
                set
                {
                    // Equals here is reference equality, because ObservableCollection does not
                    // override it. Assigning a different collection with the same items still
                    // notifies, while adding to the current collection raises only that
                    // collection's own CollectionChanged.
                    if (Equals(deviceDownloadData, value))
                        return;
                    deviceDownloadData = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeviceDownloadData)));
                }
            }

            public ObservableCollection<BandwidthDisplayDataPoint> DeviceUploadData
            {
                get { return deviceUploadData; }
                set
                {
                    if (Equals(deviceUploadData, value))
                        return;
                    deviceUploadData = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeviceUploadData)));
                }
            }

            public double TotalDeviceDownloadData
            {
                get { return totalDeviceDownloadData; }
                set
                {
                    // The comparison is exact: assigning 1.5 over 1.5 is skipped, but NaN never
                    // equals itself, so assigning NaN again raises the event each time.
                    if (totalDeviceDownloadData == value)
                        return;
                    totalDeviceDownloadData = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDeviceDownloadData)));
                }
            }

            public double TotalDeviceUploadData
            {
                get { return totalDeviceUploadData; }
                set
                {
                    if (totalDeviceUploadData == value)
                        return;
                    totalDeviceUploadData = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalDeviceUploadData)));
                }
            }

            public BandwidthDataDisplay()
            {
                DeviceDownloadData = new ObservableCollection<BandwidthDisplayDataPoint>();
                DeviceUploadData = new ObservableCollection<BandwidthDisplayDataPoint>();
                // Both totals already default to 0, so these assignments take the early return and
                // raise nothing.
                TotalDeviceUploadData = 0;
                TotalDeviceDownloadData = 0;       
            }

            #region INotifyPropertyChanged implementation
            public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
            {
                // The handler list is copied to a local first, so a subscriber removed between the
                // null check and the call cannot leave a null delegate to invoke.
                var changed = PropertyChanged;

                if (changed != null)
                    changed(this, eventArgs);
            }
            #endregion

        }

    }
