/*
 * Checks where the app lands on start, for a new install and for a signed-in session, and that
 * signing in with email and password stores the fixture's user key.
 */
using System.Linq;
using BrivoNex.Navigation;
using BrivoNex.PageModels.Ingress;
using BrivoNex.Pages.Ingress;
using BrivoNex.Pages.Manage;
using Xamarin.Forms;
using Xunit;

namespace BrivoNex.Tests
{
    /// <summary>
    /// Jobs 1 and 2: the app lands on the right screen, and a household signs in.
    /// </summary>
    public class StartAndSignInTests : AppTest
    {
        public StartAndSignInTests(AppFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void Job01_FirstStartShowsEmailPageAndSignedInStartShowsManageTabs()
        {
            // With no stored session, the app opens on the email page.
            Start();
            Assert.IsType<IngressEmailPage>(Shown);

            // Starting again with a signed-in session gives the Home, Devices and More tabs, in
            // that order, and then the Dashboard.
            StartSignedIn();
            var tabs = Assert.IsType<RLTabbedNavigationContainer>(Application.Current.MainPage);
            Assert.Equal(new[] { "Home", "Devices", "More" }, tabs.Children.Select(c => c.Title));
            WaitFor(() => Shown is DashboardPage, "the dashboard");
        }

        [Fact]
        public void Job02_SignInWithEmailAndPasswordStoresTheUserKey()
        {
            Start();
            var (_, email) = WaitForPage<IngressEmailPage, IngressEmailPageModel>();
            email.Email = AppFixture.Email;
            email.OnEmailSubmitted.Execute(null);

            var (_, password) = WaitForPage<IngressPasswordPage, IngressPasswordPageModel>();
            password.Password = AppFixture.Password;
            password.OnPasswordSubmitted.Execute(null);

            // The key is written asynchronously, so the test polls the session for it.
            WaitFor(() => Session.GetValueByKey("UserAPIKey") == AppFixture.UserKey, "the user key");
        }
    }
}
