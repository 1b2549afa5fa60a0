using System.Net;
using System.Text.RegularExpressions;
using IO.Swagger.Model;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BrivoNex.CustomClasses
{
    /// <summary>
    /// One message of a ticket thread as a row: the message itself, whether the row is expanded,
    /// and its text as the row shows it. Only Details and IsSelected are kept when the list is
    /// copied through JSON; the rest is computed from the message body.
    /// </summary>
    public class TicketingMessageDetails
    {
        /// <summary>
        /// Length of the text a collapsed row shows before it is cut off.
        /// </summary>
        const int CollapsedLength = 100;

        public TicketMessage Details { get; set; }

        /// <summary>
        /// True when the row is expanded and shows the whole text.
        /// </summary>
        public bool IsSelected { get; set; }

        public TicketingMessageDetails(TicketMessage details) : this(details, false)
        {
        }

        [JsonConstructor]
        public TicketingMessageDetails(TicketMessage details, bool isSelected)
        {
            Details = details;
            IsSelected = isSelected;
        }

        /// <summary>
        /// The body as plain text (tags dropped, line breaks kept); a collapsed row shows only its
        /// beginning.
        /// </summary>
        [JsonIgnore]
        public string Summary
        {
            get
            {
                var text = _PlainText(_body);
                if (IsSelected || text.Length <= CollapsedLength)
                    return text;
                return text.Substring(0, CollapsedLength).TrimEnd() + "...";
            }
        }

        /// <summary>
        /// True when the body holds HTML markup.
        /// </summary>
        [JsonIgnore]
        public bool HasHTML => Regex.IsMatch(_body, "<[a-zA-Z][^>]*>");

        /// <summary>
        /// True when the body holds an image, which only the full view shows.
        /// </summary>
        [JsonIgnore]
        public bool HasImages => Regex.IsMatch(_body, "<img[\\s>/]", RegexOptions.IgnoreCase);

        /// <summary>
        /// The body for the web view of the full message.
        /// </summary>
        [JsonIgnore]
        public HtmlWebViewSource HTMLsource => new HtmlWebViewSource { Html = _body };

        string _body => Details?.Body ?? "";

        static string _PlainText(string html)
        {
            var text = Regex.Replace(html, "<br\\s*/?>|</p>|</div>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
