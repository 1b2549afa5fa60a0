/*
 * String names for the Manage area's Dashboard and Protect pages.
 */
namespace BrivoNex.Helpers
{
    public class ManagePages
    {
        public const string Dashboard = "Dashboard";
        public const string Protect = "Protect";
    }
}
