/*
 * Wraps an API device together with its group and derives a display status from it. Assigning Data
 * immediately recomputes Status from the device's connected, mobile-connected and enabled flags.
 * The colors come from the application resources, so Application.Current must hold OfflineColor,
 * OnlineColor and DeviceStatusAlertColor. ConnectionStatus is the resulting text and color pair.
 */
using System;
using IO.Swagger.Model;
using Xamarin.Forms;

namespace BrivoNex.Models.Manage
{
    public class DeviceWithGroup
    {
        private CommonGroupResponseDevices _device;
        public DeviceWithGroup()
        {
            // Until Data is assigned, the device shows as offline.
            this.Status = new ConnectionStatus
            {
                Text = "offline",
                Color = (Color) Application.Current.Resources["OfflineColor"]
            };
        }
        public CommonGroupResponse Group { get; set; }
        public CommonGroupResponseDevices Data
        {
            get => _device;
            set 
            {
                this._device = value;

                // The value must not be null, because _SetStatus reads its flags at once.
                this._SetStatus(value);
            }
        }
        public Action<CommonGroupResponse> ChangeGroup { get; set; }
        public ConnectionStatus Status { get; set; }

        /// <summary>
        /// Calculate and set the status for the device 
        /// using it's two connection statuses:
        /// connection status and paused out status
        /// </summary>
        /// <param name="value"></param>
        private void _SetStatus(CommonGroupResponseDevices value) 
        {
            string statusText = "offline";
            Color statusColor = (Color) Application.Current.Resources["OfflineColor"];

            // A null or false Connected leaves the offline defaults. When the device is connected,
            // a null ConnectedMobile counts as a plain connection.
            if (value.Connected != null)
            {
                if (value.Connected.Value)
                {
                    statusColor = (Color) Application.Current.Resources["OnlineColor"];
                    if (value.ConnectedMobile != null)
                    {
                        if (value.ConnectedMobile.Value)
                        {
                            statusText = "connected via app";
                        }
                        else
                        {
                            statusText = "connected";
                        }
                    }
                    else
                    {
                        statusText = "connected";
                    }
                }
            }

            // Runs last so that a paused device overrides any connection state. For example,
            // Connected true, ConnectedMobile true and Enabled false give "internet paused
            // manually" in DeviceStatusAlertColor. A null Enabled changes nothing.
            if (value.Enabled != null)
            {
                if (!value.Enabled.Value)
                {
                    statusText = "internet paused manually";
                    statusColor = (Color) Application.Current.Resources["DeviceStatusAlertColor"];
                }
            }

            // A new ConnectionStatus replaces the old one; the earlier instance is not modified.
            this.Status = new ConnectionStatus{
                Text = statusText,
                Color = statusColor
            };
        }
    }

    public class ConnectionStatus
    {
        public string Text { get; set; }
        public Color Color { get; set; }
        public ConnectionStatus()
        {
        }
    }
}
