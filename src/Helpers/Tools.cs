using System;
using System.Globalization;
using System.IO;
using System.Text;
using FreshMvvm;
using Newtonsoft.Json;
using BrivoNex.Services;

namespace BrivoNex.Helpers
{
    /// <summary>
    /// Conversion and formatting helpers shared by the page models, controls and services. Speeds
    /// follow PerformanceTestUtilities: 125000 bytes per second is 1 Mbps. Sizes use decimal units.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Bytes per second in one megabit per second.
        /// </summary>
        const double BytesPerMegaBit = 125000d;

        /// <summary>
        /// Base64 of the UTF-8 bytes of the text, as sent in a Basic Authorization header.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText ?? ""));
        }

        /// <summary>
        /// Script injected into the portal's /auth page: it stores the signed-in user's API key
        /// under "apiKey" in the page's local storage, which signs the portal in before the web
        /// view moves on to its redirect URL.
        /// </summary>
        public static string CreateAutoAuth()
        {
            var apiKey = FreshIOC.Container.Resolve<ISessionService>().GetValueByKey(StorageKeys.UserAPIKey);
            // Serialized as a JSON string so the key is quoted and escaped as a script literal.
            return "window.localStorage.setItem(\"apiKey\", " + JsonConvert.SerializeObject(apiKey ?? "") + ");";
        }

        public static double BytesToGigaBytes(double bytes)
        {
            return bytes / 1000000000d;
        }

        public static double BytesToMegaBytes(int bytes)
        {
            return bytes / 1000000d;
        }

        public static double BytesToKiloBytes(int bytes)
        {
            return bytes / 1000d;
        }

        /// <summary>
        /// Bytes per second to megabits per second; for example 2500000 gives 20.
        /// </summary>
        public static double BytesToMegaBits(double bytesPerSecond)
        {
            return bytesPerSecond / BytesPerMegaBit;
        }

        /// <summary>
        /// Megabits per second to bytes per second; for example 20 gives 2500000.
        /// </summary>
        public static double MegaBitsToBytes(double megaBits)
        {
            return megaBits * BytesPerMegaBit;
        }

        /// <summary>
        /// The rate of a number of bytes moved over a number of seconds, in megabits per second
        /// (the unit of the dashboard's "Network Activity (Mbps)" chart); for example 1875000 bytes
        /// over 15 seconds gives 1.
        /// </summary>
        public static double BytesToBitsPerSecond(double bytes, int seconds)
        {
            return BytesToMegaBits(bytes / seconds);
        }

        /// <summary>
        /// A missing value counts as false.
        /// </summary>
        public static bool ParseBool(bool? value)
        {
            return value ?? false;
        }

        /// <summary>
        /// Formats an ISO-8601 time in local time. A time without a zone is read as UTC. A null
        /// or empty value gives an empty string.
        /// </summary>
        public static string FormatISO(this string iso8601, string format)
        {
            if (string.IsNullOrEmpty(iso8601))
                return "";

            var utc = DateTime.Parse(iso8601, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            return utc.ToLocalTime().ToString(format);
        }

        /// <summary>
        /// True when the visit time (Unix seconds as text) lies more than the given number of
        /// minutes away from the reference time, in either direction; a history list then starts
        /// a new date header at that visit.
        /// </summary>
        public static bool DateTimeIsBefore(DateTime reference, string unixSecondsCreatedAt, int minutes)
        {
            var visitTime = EpochTools.FromUnixTime(long.Parse(unixSecondsCreatedAt));
            return Math.Abs((visitTime - reference).TotalMinutes) > minutes;
        }

        /// <summary>
        /// The same colour as a System.Drawing.Color, for the toast configuration.
        /// </summary>
        public static System.Drawing.Color ConvertXamarinColorToSystemColor(this Xamarin.Forms.Color color)
        {
            return System.Drawing.Color.FromArgb(
                _ToByte(color.A), _ToByte(color.R), _ToByte(color.G), _ToByte(color.B));
        }

        /// <summary>
        /// Reads the stream from its current position to its end.
        /// </summary>
        public static byte[] StreamToByteArray(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// A colour component from 0..1 to 0..255; Color.Default's -1 gives 0.
        /// </summary>
        static int _ToByte(double component)
        {
            return (int)Math.Round(Math.Max(0d, Math.Min(1d, component)) * 255d);
        }
    }
}
