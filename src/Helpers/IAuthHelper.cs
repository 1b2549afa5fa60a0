using System.Threading.Tasks;
using FreshMvvm;

namespace BrivoNex.Helpers
{
    /// <summary>
    /// Decides which screen a signed-in, new or reset user lands on, and manages sign-out.
    /// </summary>
    public interface IAuthHelper
    {
        /// <summary>
        /// Shared flag so routing does not open a second splash screen over one already showing.
        /// </summary>
        bool IsSplashScreenShowing { get; set; }
        
        bool CanLockScreen { get; set; }

        /// <summary>
        /// Uses the caller's page navigation methods rather than owning navigation itself.
        /// </summary>
        Task Route(IPageModelCoreMethods coreMethods);

        /// <summary>
        /// True also discards the Manage token, which brings the splash screen back.
        /// </summary>
        void Logout(bool forceResetManage);

        //The splash screen will show when there is a new user or a forced reset of Manage Token
        Task SplashScreen(IPageModelCoreMethods coreMethods, BrivoNex.Models.Manage.SplashScreenCallback splashScreenCallback);

        //checks to see if device user is authorized for Manage (Protect does not need a user) 
        Task<bool> IsAuthorizedForManageAsync();

        //same as IsAuthorizedForManageAsync(), but synchronously return the value
        bool IsAuthorizedForManage();

        //returns if the current api key is a device or user and can display settings
        Task<bool> IsAuthorizedForProtect();

        /// <summary>
        /// Takes the page methods of the caller that is closing the splash.
        /// </summary>
        Task CloseSplashScreen(IPageModelCoreMethods coreMethod);

    }
}
