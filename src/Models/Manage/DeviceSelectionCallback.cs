/*
 * Carries an action that receives the chosen device, plus a confirmation flag.
 */
using System;
using IO.Swagger.Model;

namespace BrivoNex.Models.Manage
{
    public class DeviceSelectionCallback
    {
        public bool AddConfirmation { get; set; }
        public Action<CommonGroupResponseDevices> Callback { get; set; }

    }
}
