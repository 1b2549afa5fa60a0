/*
 * Builds the app's navigation roots with FreshMvvm: separate ingress and protect stacks, and a
 * three-tab container whose tabs can be switched by number.
 */
using System.Threading.Tasks;
using BrivoNex.Models;
using BrivoNex.PageModels.Ingress;
using BrivoNex.PageModels.Manage;
using BrivoNex.PageModels.Protect;
using Xamarin.Forms;

namespace BrivoNex.Navigation
{
    public static class RLNavigation
    {
        /// <summary>
        /// The reset flag goes to the page model as its init data. The stack name identifies this
        /// navigation container.
        /// </summary>
        public static FreshMvvm.FreshNavigationContainer Ingress(bool reset)
        {
            // create page
            var page = FreshMvvm.FreshPageModelResolver.ResolvePageModel<IngressEmailPageModel>(reset);
            // wrap it
            return new FreshMvvm.FreshNavigationContainer(page, "IngressStack");
        }

        public static FreshMvvm.FreshNavigationContainer Protect(bool reset)
        {
            // create page
            var page = FreshMvvm.FreshPageModelResolver.ResolvePageModel<ProtectPageModel>(reset);
            // wrap it
            return new FreshMvvm.FreshNavigationContainer(page, "ProtectStack");
        }

        /// <summary>
        /// Only works while MainPage is an RLTabbedNavigationContainer; otherwise the cast throws.
        /// </summary>
        public static async Task<RLTabbedNavigationContainer> SwitchSelectedTab(int? selectedTabNumber)
        {
            var _manageStack = (RLTabbedNavigationContainer)Application.Current.MainPage;

            if(selectedTabNumber.HasValue)
            {
                // 2 opens Devices and 3 opens More. Any other number, such as 1 or 7, opens the
                // dashboard, and so does null.
                switch (selectedTabNumber.Value)
                {
                    case 1:
                    default:
                        // open the dashboard
                        await _manageStack.SwitchSelectedRootPageModel<DashboardPageModel>();
                        break;
                    case 2:
                        // open devices page
                        await _manageStack.SwitchSelectedRootPageModel<AllDevicesPageModel>();
                        break;
                    case 3:
                        // open the settings page
                        await _manageStack.SwitchSelectedRootPageModel<MenuPageModel>();
                        break;
                }
            }
            else
            {
                // open the dashboard
                await _manageStack.SwitchSelectedRootPageModel<DashboardPageModel>();
            }
            
            return _manageStack;
        }

        public static RLTabbedNavigationContainer ManageDashboard()
        {
            // Tabs are added in this order, so tab numbers 1 to 3 in SwitchSelectedTab match Home,
            // Devices and More.
            var _manageStack = new RLTabbedNavigationContainer("RLNavigationStack");
            _manageStack.AddTab<DashboardPageModel>("Home", "homeIcon.png");
            _manageStack.AddTab<AllDevicesPageModel>("Devices", "devicesIcon.png");
            _manageStack.AddTab<MenuPageModel>("More", "moreIcon.png");

            _manageStack.SwitchSelectedRootPageModel<DashboardPageModel>();

            return _manageStack;
        }
    }
}
