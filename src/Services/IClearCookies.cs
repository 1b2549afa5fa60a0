/*
 * Contract for a platform service that clears all stored cookies.
 */
namespace BrivoNex.Services
{
    public interface IClearCookies
    {
        void ClearAllCookies();
    }
}
