/*
 * String names of the three app modes: Manage, Protect and Ingress.
 */
namespace BrivoNex.Helpers
{
    public class AppModes
    {
        public const string Manage = "Manage";
        public const string Protect = "Protect";
        public const string Ingress = "Ingress";
    }
}
