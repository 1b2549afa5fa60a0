// Stands in for the part of FreshMvvm's navigation that goes through the app's screen: the app's
// modal stack and the main page. The pages that these show and hide get Appearing and Disappearing
// from the phone's platform, as after any other navigation.
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    internal static class FreshNavigation
    {
        public const string DefaultNavigationServiceName = "DefaultNavigationService";

        /// <summary>
        /// Pushes a page onto the app's modal stack (through the main page), or, while the app has
        /// no main page, onto the owner's own navigation, which Xamarin.Forms hands on once shown.
        /// </summary>
        public static Task PushModal(Page owner, Page modal, bool animate)
        {
            return ModalNavigation(owner).PushModalAsync(modal, animate);
        }

        public static async Task<Page> PopModal(Page owner, bool animate)
        {
            var popped = await ModalNavigation(owner).PopModalAsync(animate);
            (popped as FreshNavigationContainer)?.ForgetModalContainer();
            return popped;
        }

        /// <summary>
        /// Makes the page the app's main page. The modal pages over the old main page go with it
        /// (the phone takes them off the screen).
        /// </summary>
        public static void SwitchMainPage(Page page)
        {
            var application = Application.Current;
            var oldMainPage = application.MainPage;
            if (oldMainPage == page)
            {
                return;
            }

            var modals = oldMainPage?.Navigation.ModalStack.ToList();
            application.MainPage = page;
            foreach (var modal in modals ?? Enumerable.Empty<Page>())
            {
                (modal as FreshNavigationContainer)?.ForgetModalContainer();
            }
        }

        private static INavigation ModalNavigation(Page owner)
        {
            var mainPage = Application.Current?.MainPage;
            return mainPage != null ? mainPage.Navigation : owner.Navigation;
        }
    }
}
