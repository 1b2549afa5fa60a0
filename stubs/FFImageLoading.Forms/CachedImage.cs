// Stands in for FFImageLoading's CachedImage view: keeps its source, placeholders, cache settings
// and transformations (nothing draws on this host). It (re)loads its source when the source is
// set, when ReloadImage is called and when InvalidateCache names its source; LoadCount counts
// those loads.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: OnSourceChanged);

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty CacheDurationProperty =
            BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage), null);

        public static readonly BindableProperty CacheTypeProperty =
            BindableProperty.Create(nameof(CacheType), typeof(CacheType?), typeof(CachedImage), null);

        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage), null,
                defaultValueCreator: bindable => new List<ITransformation>());

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty RetryCountProperty =
            BindableProperty.Create(nameof(RetryCount), typeof(int), typeof(CachedImage), 3);

        public static readonly BindableProperty RetryDelayProperty =
            BindableProperty.Create(nameof(RetryDelay), typeof(int), typeof(CachedImage), 250);

        private int _loadCount;

        public CachedImage()
        {
            ImageService.Instance.Track(this);
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Aspect Aspect
        {
            get { return (Aspect)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }

        /// <summary>
        /// How long a loaded image stays cached; null keeps the default.
        /// </summary>
        public TimeSpan? CacheDuration
        {
            get { return (TimeSpan?)GetValue(CacheDurationProperty); }
            set { SetValue(CacheDurationProperty, value); }
        }

        public CacheType? CacheType
        {
            get { return (CacheType?)GetValue(CacheTypeProperty); }
            set { SetValue(CacheTypeProperty, value); }
        }

        public ImageSource ErrorPlaceholder
        {
            get { return (ImageSource)GetValue(ErrorPlaceholderProperty); }
            set { SetValue(ErrorPlaceholderProperty, value); }
        }

        public ImageSource LoadingPlaceholder
        {
            get { return (ImageSource)GetValue(LoadingPlaceholderProperty); }
            set { SetValue(LoadingPlaceholderProperty, value); }
        }

        /// <summary>
        /// Applied, in order, to the loaded image.
        /// </summary>
        public List<ITransformation> Transformations
        {
            get { return (List<ITransformation>)GetValue(TransformationsProperty); }
            set { SetValue(TransformationsProperty, value); }
        }

        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }

        public int RetryCount
        {
            get { return (int)GetValue(RetryCountProperty); }
            set { SetValue(RetryCountProperty, value); }
        }

        /// <summary>
        /// Milliseconds between retries.
        /// </summary>
        public int RetryDelay
        {
            get { return (int)GetValue(RetryDelayProperty); }
            set { SetValue(RetryDelayProperty, value); }
        }

        /// <summary>
        /// How many times this view has loaded its source.
        /// </summary>
        public int LoadCount
        {
            get { return Volatile.Read(ref _loadCount); }
        }

        /// <summary>
        /// Loads the source again.
        /// </summary>
        public void ReloadImage()
        {
            Load();
        }

        /// <summary>
        /// Drops the cached copies of the source (with removeSimilar, also those of the same
        /// source under other transformations); the views that show it load it again.
        /// </summary>
        public static Task InvalidateCache(ImageSource source, CacheType cacheType, bool removeSimilar = false)
        {
            ImageService.Instance.Invalidate(ImageService.KeyOf(source), removeSimilar);
            return Task.CompletedTask;
        }

        internal void Load()
        {
            if (Source != null)
            {
                Interlocked.Increment(ref _loadCount);
            }
        }

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CachedImage)bindable).Load();
        }
    }

    /// <summary>
    /// Turns a string into an image source: an http(s) address into a URI source, anything else
    /// into a file source.
    /// </summary>
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            Uri uri;
            if (Uri.TryCreate(value, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return ImageSource.FromUri(uri);
            }
            return ImageSource.FromFile(value);
        }
    }
}
