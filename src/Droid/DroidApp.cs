using Android.App;

namespace BrivoNex.Droid
{
    /// <summary>
    /// The app's Android Application. Android creates it before any activity, service or receiver
    /// of the app, so settings and the tunnel reach a context even when no activity is running.
    /// </summary>
    [Application]
    public class DroidApp : Application
    {
        /// <summary>
        /// The application context is this app's Application.
        /// </summary>
        public static DroidApp GetInstance()
        {
            return (DroidApp)Application.Context;
        }
    }
}
