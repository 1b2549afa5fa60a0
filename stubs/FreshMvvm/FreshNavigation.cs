// Stands in for the part of FreshMvvm's navigation that the phone's screen takes part in: the app's
// modal stack, the main page, and the Appearing/Disappearing of the pages that a push, a pop or a
// switch shows and hides. A page appears or disappears here only once the containers have been
// shown (their own Appearing has run), as on the phone; Xamarin.Forms ignores a second Appearing
// of a page already shown, so a platform that sends them too does no harm.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    internal interface IShownPage
    {
        bool IsShown { get; }
    }

    internal static class FreshNavigation
    {
        public const string DefaultNavigationServiceName = "DefaultNavigationService";

        public static bool IsShown(Page page)
        {
            var shownPage = page as IShownPage;
            return shownPage != null && shownPage.IsShown;
        }

        /// <summary>
        /// Pushes a page onto the app's modal stack (through the main page), or, while the app has
        /// no main page, onto the owner's own navigation, which Xamarin.Forms hands on once shown.
        /// </summary>
        public static async Task PushModal(Page owner, Page modal, bool animate)
        {
            var below = TopPage(owner);
            var shown = IsShown(below);
            if (shown)
            {
                below.SendDisappearing();
            }

            await ModalNavigation(owner).PushModalAsync(modal, animate);

            if (shown)
            {
                modal.SendAppearing();
            }
        }

        public static async Task<Page> PopModal(Page owner, bool animate)
        {
            var popped = await ModalNavigation(owner).PopModalAsync(animate);
            (popped as FreshNavigationContainer)?.ForgetModalContainer();
            if (popped != null && IsShown(popped))
            {
                popped.SendDisappearing();
                TopPage(owner)?.SendAppearing();
            }

            return popped;
        }

        /// <summary>
        /// Makes the page the app's main page. As on the phone, the modal pages over the old main
        /// page go with it.
        /// </summary>
        public static void SwitchMainPage(Page page)
        {
            var application = Application.Current;
            var oldMainPage = application.MainPage;
            if (oldMainPage == page)
            {
                return;
            }

            var top = TopPage(page);
            var shown = IsShown(top);
            if (shown)
            {
                top.SendDisappearing();
            }

            if (oldMainPage != null)
            {
                var navigation = oldMainPage.Navigation;
                while (navigation.ModalStack.Count > 0)
                {
                    var pop = navigation.PopModalAsync(false);
                    if (!pop.IsCompleted)
                    {
                        break;
                    }

                    (pop.Result as FreshNavigationContainer)?.ForgetModalContainer();
                }
            }

            application.MainPage = page;

            if (shown)
            {
                page.SendAppearing();
            }
        }

        private static INavigation ModalNavigation(Page owner)
        {
            var mainPage = Application.Current?.MainPage;
            return mainPage != null ? mainPage.Navigation : owner.Navigation;
        }

        /// <summary>
        /// The page on top of the screen: the last modal page, else the main page.
        /// </summary>
        private static Page TopPage(Page owner)
        {
            var modalStack = ModalNavigation(owner).ModalStack;
            if (modalStack.Count > 0)
            {
                return modalStack[modalStack.Count - 1];
            }

            return Application.Current?.MainPage;
        }
    }
}
