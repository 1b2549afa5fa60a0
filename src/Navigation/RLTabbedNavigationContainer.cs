using FreshMvvm;

namespace BrivoNex.Navigation
{
    /// <summary>
    /// The tabbed navigation container of Manage mode (Home, Devices, More), registered under its
    /// name so that SwitchOutRootNavigation can show it. App compares the type name as text, so the
    /// name of this class must stay as it is.
    /// </summary>
    public class RLTabbedNavigationContainer : FreshTabbedNavigationContainer
    {
        public RLTabbedNavigationContainer(string navigationServiceName)
            : base(navigationServiceName)
        {
        }
    }
}
