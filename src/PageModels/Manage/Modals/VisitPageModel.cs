/*
 * Fills a read-only detail modal for one site visit. Init takes the visit passed in and loads
 * details for its domain from the data factory. It then turns the visit's flags and timestamp into
 * display strings and a favicon address. If the domain load fails, an alert shows and none of
 * those strings are set. The show-words command joins the domain's vulgar reasons into one
 * comma-separated string and reveals it.
 */
using Acr.UserDialogs;
using FreshMvvm;
using BrivoNex.Helpers;
using BrivoNex.Services;
using System;
using IO.Swagger.Model;
using MonkeyCache.FileStore;
using MonkeyCache;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class VisitPageModel : FreshBasePageModel
    {
        private VisitsListResponseVisits visit;

        public VisitsListResponseVisits Visit
        {
            get => visit;
            set
            {
                if (Equals(visit, value)) return;
                visit = value;
                RaisePropertyChanged(nameof(Visit));
            }
        }

        private DomainGetResponse domain;

        public DomainGetResponse Domain
        {
            get => domain;
            set
            {
                if (Equals(domain, value)) return;
                domain = value;
                // A new Domain changes what the show-words command reads. The notification makes a
                // binding fetch a fresh Command from the getter.
                RaisePropertyChanged(nameof(OnShowVulgarWordsClicked));
                RaisePropertyChanged(nameof(Domain));
            }
        }

        private bool domainIsVulgar;

        public bool DomainIsVulgar
        {
            get => domainIsVulgar;
            private set
            {
                if (domainIsVulgar == value) return;
                domainIsVulgar = value;

                RaisePropertyChanged(nameof(DomainIsVulgar));
            }
        }

        private string domainVulgarWords;

        public string DomainVulgarWords
        {
            get => domainVulgarWords;
            private set
            {
                if (string.Equals(domainVulgarWords, value, StringComparison.CurrentCulture)) return;
                domainVulgarWords = value;
                RaisePropertyChanged(nameof(OnShowVulgarWordsClicked));
                RaisePropertyChanged(nameof(DomainVulgarWords));
            }
        }

        private bool _showVulgar;

        public bool ShowVulgarWords
        {
            get => _showVulgar;
            set
            {
                if (_showVulgar == value) return;
                _showVulgar = value;
                RaisePropertyChanged(nameof(DontShowVulgarWords));
                RaisePropertyChanged(nameof(ShowVulgarWords));
            }
        }

        /// <summary>
        /// A derived inverse with no field of its own; the ShowVulgarWords setter raises its
        /// change.
        /// </summary>
        public bool DontShowVulgarWords => !ShowVulgarWords;

        private string createdAt;

        public string CreatedAt
        {
            get => createdAt;
            private set
            {
                if (string.Equals(createdAt, value, StringComparison.CurrentCulture)) return;
                createdAt = value;
                RaisePropertyChanged(nameof(CreatedAt));
            }
        }

        private string deviceStatus;

        public string DeviceStatus
        {
            get => deviceStatus;
            private set
            {
                if (string.Equals(deviceStatus, value, StringComparison.CurrentCulture)) return;
                deviceStatus = value;
                RaisePropertyChanged(nameof(DeviceStatus));
            }
        }


        private string allowed;

        public string Allowed
        {
            get => allowed;
            private set
            {
                if (string.Equals(allowed, value, StringComparison.CurrentCulture)) return;
                allowed = value;
                RaisePropertyChanged(nameof(Allowed));
            }
        }

        private string noise;

        public string Noise
        {
            get => noise;
            private set
            {
                if (string.Equals(noise, value, StringComparison.CurrentCulture)) return;
                noise = value;
                RaisePropertyChanged(nameof(Noise));
            }
        }

        private string suspicious;

        public string Suspicious
        {
            get => suspicious;
            private set
            {
                if (string.Equals(suspicious, value, StringComparison.CurrentCulture)) return;
                suspicious = value;
                RaisePropertyChanged(nameof(Suspicious));
            }
        }

        private string faviconURL;

        public string FaviconURL
        {
            get => faviconURL;
            private set
            {
                if (string.Equals(faviconURL, value, StringComparison.CurrentCulture)) return;
                faviconURL = value;
                RaisePropertyChanged(nameof(FaviconURL));
            }
        }

        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;


        public VisitPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// Init is async void, so callers do not wait for it. The properties fill in after the
        /// domain request returns, and the view updates through their change notifications.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            // initData must be a VisitsListResponseVisits. Its DomainName, CreatedAt and flag
            // strings feed everything below.
            Visit = ((VisitsListResponseVisits)initData);

            try
            {
                Domain = await _dataFactory.GetDomainDetailsAsync(Visit.DomainName, CredType.USER);
            }
            catch (Exception ex)
            {
                _userDialogs.Alert("Site specific information was not loaded.",
                    "Loading Error");
                // Returning here leaves every derived field at its default, so DomainIsVulgar
                // stays false.
                return;
            }
            
            // Set through the field, so neither ShowVulgarWords nor DontShowVulgarWords raises a
            // change here.
            _showVulgar = false;
            // The show-words command appends to this string, so it has to start empty.
            DomainVulgarWords = "";
            DomainIsVulgar = Tools.ParseBool(Domain.Vulgar);


            // CreatedAt arrives as a string, and long.Parse needs it to hold an integer.
            // EpochTools.FromUnixTime turns that integer into a time, which is then shifted to the
            // device's local zone.
            DateTime visitTime = EpochTools.FromUnixTime(long.Parse(Visit.CreatedAt)).ToLocalTime();
            CreatedAt = visitTime.ToString("MM / dd / yyyy h:mm:ss tt");

            // Each flag string is read by Tools.ParseBool and mapped to a fixed label. For
            // example, a true DeviceDisabled shows Paused and a false Allowed shows Blocked.
            DeviceStatus = Tools.ParseBool(Visit.DeviceDisabled) ? "Paused" : "Unpaused";
            Allowed = Tools.ParseBool(Visit.Allowed) ? "Allowed" : "Blocked";

            

            Noise = Tools.ParseBool(Visit.Noise) ? "Yes" : "No";
            Suspicious = Tools.ParseBool(Visit.Suspicious) ? "Yes" : "No";

            string _tmpDomainName = "www.google.com";   // just in case...

            // An empty or missing domain name keeps the fallback, so the favicon address always
            // names some domain.
            if (!string.IsNullOrEmpty(Visit.DomainName))
            {
                _tmpDomainName = Visit.DomainName;
            }

            // Noisy visits use the app's own icon at LocalSettings.StaticURL plus
            // /icons/noisy.png. Other visits use Google's favicon service with the domain as the
            // query value, so a DomainName of example.com ends the address with
            // domain=example.com.
            FaviconURL = Tools.ParseBool(Visit.Noise) 
                ? LocalSettings.StaticURL + "/icons/noisy.png" 
                : "https://www.google.com/s2/favicons?domain=" + _tmpDomainName;
        }

        public Command OnShowVulgarWordsClicked => new Command(() =>
        {
            // Puts ", " between reasons but not after the last one, so reasons a, b and c become
            // "a, b, c". Each += goes through the setter, which raises change notifications for
            // every piece.
            for (var i = 0; i < Domain.VulgarReasons.Count; i++)
            {
                DomainVulgarWords += Domain.VulgarReasons[i];

                if (i < Domain.VulgarReasons.Count - 1)
                {
                    DomainVulgarWords += ", ";
                }
            }

            // Set last, so the words become visible only once the whole list is joined.
            ShowVulgarWords = true;
        });
    }
}
