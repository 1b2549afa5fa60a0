// Stands in for the view side of Mono.Android (Android.Views, Android.Widget, Android.Text,
// Android.Util, Android.Animation), Android.Webkit's WebStorage and CookieManager, the framework ids of
// Android.Resource, Android.Runtime, and the Android support library parts the app calls.
// Views draw nothing: they keep what the app sets on them.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
        }

        /// <summary>
        /// The background resource id last set, or 0.
        /// </summary>
        public int BackgroundResource { get; private set; }

        public global::Android.Graphics.Drawables.Drawable Background { get; private set; }

        public global::Android.Animation.StateListAnimator StateListAnimator { get; set; }

        public float Elevation { get; set; }

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
            Background = null;
        }

        public void SetBackgroundDrawable(global::Android.Graphics.Drawables.Drawable background)
        {
            Background = background;
            BackgroundResource = 0;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context)
            : base(context)
        {
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
    }
}

namespace Android.Widget
{
    public class TextView : global::Android.Views.View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// The raw input type last set.
        /// </summary>
        public global::Android.Text.InputTypes RawInputType { get; private set; }

        public void SetRawInputType(global::Android.Text.InputTypes type)
        {
            RawInputType = type;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }
    }

    public class ListView : global::Android.Views.ViewGroup
    {
        public ListView(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// The selector resource id last set, or 0.
        /// </summary>
        public int Selector { get; private set; }

        public global::Android.Graphics.Color CacheColorHint { get; set; }

        public void SetSelector(int resID)
        {
            Selector = resID;
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 0x1,
        TextFlagMultiLine = 0x20000
    }
}

namespace Android.Util
{
    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }
    }
}

namespace Android.Animation
{
    public class StateListAnimator : Java.Lang.Object
    {
    }
}

namespace Android.Webkit
{
    /// <summary>
    /// The web storage of the app's web views, by origin (each origin's key/value data). A web
    /// view, or the host, fills it; DeleteAllData empties it.
    /// </summary>
    public class WebStorage : Java.Lang.Object
    {
        private static readonly WebStorage _instance = new WebStorage();

        private WebStorage()
        {
        }

        public static WebStorage Instance
        {
            get { return _instance; }
        }

        public IDictionary<string, IDictionary<string, string>> Origins { get; } = new Dictionary<string, IDictionary<string, string>>();

        /// <summary>
        /// How many times all data was deleted.
        /// </summary>
        public int DeleteAllDataCount { get; private set; }

        public void DeleteAllData()
        {
            lock (Origins)
            {
                Origins.Clear();
                DeleteAllDataCount++;
            }
        }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    /// <summary>
    /// The cookies of the app's web views, by URL. The stand-in's web views set none, so only a
    /// test fills it; RemoveAllCookies empties it.
    /// </summary>
    public class CookieManager : Java.Lang.Object
    {
        private static readonly CookieManager _instance = new CookieManager();

        private CookieManager()
        {
        }

        public static CookieManager Instance
        {
            get { return _instance; }
        }

        public IDictionary<string, string> Cookies { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The app passes no callback, so none is called.
        /// </summary>
        public void RemoveAllCookies(IValueCallback callback)
        {
            lock (Cookies)
            {
                Cookies.Clear();
            }
        }
    }
}

namespace Android
{
    /// <summary>
    /// The framework's resource ids that the app names.
    /// </summary>
    public sealed class Resource
    {
        public static class Attribute
        {
            public const int SelectableItemBackground = 16843534;
        }

        public static class Color
        {
            public const int Transparent = 17170445;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// Library resource ids need no update on this phone: the app's ids are its own constants.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Nfc
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly global::Android.App.Notification _notification = new global::Android.App.Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.ContentText = text;
                return this;
            }

            public Builder SetContentIntent(global::Android.App.PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetOngoing(bool ongoing)
            {
                _notification.Ongoing = ongoing;
                return this;
            }

            public global::Android.App.Notification Build()
            {
                return new global::Android.App.Notification
                {
                    ChannelId = _notification.ChannelId,
                    SmallIcon = _notification.SmallIcon,
                    ContentTitle = _notification.ContentTitle,
                    ContentText = _notification.ContentText,
                    ContentIntent = _notification.ContentIntent,
                    AutoCancel = _notification.AutoCancel,
                    Ongoing = _notification.Ongoing
                };
            }
        }
    }
}

namespace Android.Support.V4.View
{
    public static class ViewCompat
    {
        public static void SetElevation(global::Android.Views.View view, float elevation)
        {
            view.Elevation = elevation;
        }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}

namespace Android.Support.Design.Button
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}
