/*
 * Shows a read-only detail view for one device. Init receives the DeviceWithGroup to display and
 * derives two date strings from it for the view to bind. FirstSeen and LastSeen have private
 * setters, so they change only in Init.
 */
using Acr.UserDialogs;
using FFImageLoading;
using FreshMvvm;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.Services;
using System;
using Xamarin.Forms;
using IO.Swagger.Model;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class DeviceDetailsModalPageModel : FreshBasePageModel
    {
        private DeviceWithGroup device; 
        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;

        public DeviceWithGroup Device
        {
            get => device;
            set
            {
                if (Equals(device, value)) return;
                device = value;
                RaisePropertyChanged(nameof(Device));
            }
        }


        private string firstSeen;

        public string FirstSeen
        {
            get => firstSeen;
            private set
            {
                if (string.Equals(firstSeen, value, StringComparison.CurrentCulture)) return;
                firstSeen = value;
                RaisePropertyChanged(nameof(FirstSeen));
            }
        }

        private string lastSeen;

        public string LastSeen
        {
            get => lastSeen;
            private set
            {
                if (string.Equals(lastSeen, value, StringComparison.CurrentCulture)) return;
                lastSeen = value;
                RaisePropertyChanged(nameof(LastSeen));
            }
        }


        public DeviceDetailsModalPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
        }


        public override void Init(object initData)
        {
            base.Init(initData);
            // initData must be a DeviceWithGroup whose Data is set, because the next lines read it
            // without a null check.
            Device = (DeviceWithGroup)initData;

            // Both timestamps go through the FormatISO helper with the same month/day/year,
            // 12-hour pattern, so the two fields share one display style.
            FirstSeen = Device.Data.CreatedAt.FormatISO("MM / dd / yyyy h: mm tt");
            LastSeen = Device.Data.LastHeartbeat.FormatISO("MM / dd / yyyy h: mm tt");

        }
    }
}
