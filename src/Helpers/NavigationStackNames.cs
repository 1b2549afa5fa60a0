/*
 * String names for the app's navigation stacks: Ingress, Manage, Protect and RLNavigationStack.
 */
namespace BrivoNex.Helpers
{
    public class NavigationStackNames
    {
        public const string IngressStack = "IngressStack";
        public const string ManageStack = "ManageStack";
        public const string ProtectStack = "ProtectStack";
        public const string RLNavigationStack = "RLNavigationStack";
    }
}
