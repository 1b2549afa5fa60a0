/*
 * Web view settings: source, JavaScript to inject and redirect URL.
 */
namespace BrivoNex.Models.Manage
{
    public class WebSettings
    {
        public string Source { get; set; }
        public string InjectionJS { get; set; }
        public string RedirectUrl { get; set; }
    }
}
