/*
 * Holds a single string key named SplashScreenLockout.
 */
namespace BrivoNex.Helpers
{
    public class MonkeyKeys
    {
        public const string SplashScreenLockout = "SplashScreenLockout";
    }
}
