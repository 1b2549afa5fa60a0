using System;
using IO.Swagger.Model;
using BrivoNex.Helpers;
using Xamarin.Forms;

namespace BrivoNex.CustomClasses
{
    /// <summary>
    /// One visit as a row of the browsing history: its local date and time, favicon and colours.
    /// The colours are read from the application resources when a row asks for them.
    /// </summary>
    public class HistoryVisit
    {
        /// <summary>
        /// The visit as the server sent it.
        /// </summary>
        public VisitsListResponseVisits Item { get; set; }

        /// <summary>
        /// CreatedAt (Unix seconds as text) in local time.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// True when the row starts with a date header.
        /// </summary>
        public bool ShowDate { get; set; }

        public HistoryVisit(VisitsListResponseVisits visit)
        {
            Item = visit;
            // long.Parse throws if CreatedAt is null or not numeric.
            Date = EpochTools.FromUnixTime(long.Parse(visit.CreatedAt));
        }

        /// <summary>
        /// Full weekday and month names, two-digit day; the names follow the current culture.
        /// </summary>
        public string DateString => Date.ToString("dddd, MMMM dd, yyyy");

        /// <summary>
        /// A 12-hour clock with an AM/PM designator.
        /// </summary>
        public string TimeString => Date.ToString("h:mm tt");

        /// <summary>
        /// Noise visits get a fixed icon instead of the site's favicon; a visit with no domain name
        /// asks for the favicon of www.google.com.
        /// </summary>
        public string FavIcon
        {
            get
            {
                var favIcon = "www.google.com";
                if (!string.IsNullOrEmpty(Item.DomainName))
                {
                    favIcon = Item.DomainName;
                }
                return Tools.ParseBool(Item.Noise) ? $"{LocalSettings.StaticURL}/icons/noisy.png" : $"https://www.google.com/s2/favicons?domain={favIcon}";
            }
        }

        /// <summary>
        /// Only one style applies, checked in this order: blocked, then noise. Other visits,
        /// suspicious ones included, stay white.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                if (!Tools.ParseBool(Item.Allowed))
                    return (Color)Application.Current.Resources["BlockedVisitBackgroundColor"];
                if (Tools.ParseBool(Item.Noise))
                    return (Color)Application.Current.Resources["NoiseVisitBackgroundColor"];
                return Color.White;
            }
        }

        /// <summary>
        /// Blocked overrides noise, and noise overrides suspicious, even when a visit has several
        /// flags.
        /// </summary>
        public Color TextColor
        {
            get
            {
                if (!Tools.ParseBool(Item.Allowed))
                    return (Color)Application.Current.Resources["BlockedVisitTextColor"];
                if (Tools.ParseBool(Item.Noise))
                    return (Color)Application.Current.Resources["NoiseVisitTextColor"];
                if (Tools.ParseBool(Item.Suspicious))
                    return (Color)Application.Current.Resources["SuspiciousVisitTextColor"];
                return (Color)Application.Current.Resources["TextColor"];
            }
        }
    }
}
