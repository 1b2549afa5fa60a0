using BrivoNex.Droid.Services;
using BrivoNex.Services;
using Android.Webkit;

[assembly: Xamarin.Forms.Dependency(typeof(ClearCookies))]
namespace BrivoNex.Droid.Services
{
    public class ClearCookies : IClearCookies
    {
        public void ClearAllCookies()
        {
            // Deletes WebStorage data for all origins, and every cookie.
            WebStorage.Instance.DeleteAllData();
            CookieManager.Instance.RemoveAllCookies(null);
        }
    }
}
