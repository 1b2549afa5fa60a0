// Stands in for FFImageLoading's ImageService and the pieces around it: loading an image from a
// stream and re-encoding it (AsPNGStreamAsync decodes whatever image the stream holds and writes
// it as PNG, through ImageSharp), and the cache that CachedImage.InvalidateCache clears.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading
{
    public class ImageService
    {
        private static readonly ImageService _instance = new ImageService();

        private readonly List<WeakReference<CachedImage>> _views = new List<WeakReference<CachedImage>>();
        private int _pruneAt = 64;

        private ImageService()
        {
        }

        public static ImageService Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Starts a load whose image comes from the stream that the function returns.
        /// </summary>
        public TaskParameter LoadStream(Func<CancellationToken, Task<Stream>> stream)
        {
            return new TaskParameter(stream);
        }

        internal static string KeyOf(ImageSource source)
        {
            var uri = source as UriImageSource;
            if (uri != null)
            {
                return uri.Uri?.ToString();
            }
            var file = source as FileImageSource;
            return file?.File;
        }

        internal void Track(CachedImage view)
        {
            lock (_views)
            {
                // Views that are gone are dropped whenever the list doubles.
                if (_views.Count >= _pruneAt)
                {
                    _views.RemoveAll(r => !r.TryGetTarget(out _));
                    _pruneAt = Math.Max(64, _views.Count * 2);
                }
                _views.Add(new WeakReference<CachedImage>(view));
            }
        }

        internal void Invalidate(string key, bool removeSimilar)
        {
            if (key == null)
            {
                return;
            }
            var hits = new List<CachedImage>();
            lock (_views)
            {
                for (int i = _views.Count - 1; i >= 0; i--)
                {
                    CachedImage view;
                    if (!_views[i].TryGetTarget(out view))
                    {
                        _views.RemoveAt(i);
                        continue;
                    }
                    var viewKey = KeyOf(view.Source);
                    if (viewKey != null && (viewKey == key || (removeSimilar && viewKey.StartsWith(key, StringComparison.Ordinal))))
                    {
                        hits.Add(view);
                    }
                }
            }
            foreach (var view in hits)
            {
                view.Load();
            }
        }
    }

    public static class TaskParameterExtensions
    {
        /// <summary>
        /// Reads the image from the load's stream and returns it encoded as PNG, positioned at
        /// its start. The caller's stream is read from where it stands and is not closed.
        /// </summary>
        public static async Task<Stream> AsPNGStreamAsync(this TaskParameter parameters)
        {
            var source = await parameters.Stream(CancellationToken.None).ConfigureAwait(false);
            using (var image = SixLabors.ImageSharp.Image.Load(source))
            {
                var output = new MemoryStream();
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, output);
                output.Position = 0;
                return output;
            }
        }
    }
}

namespace FFImageLoading.Work
{
    /// <summary>
    /// What an image load starts from.
    /// </summary>
    public class TaskParameter
    {
        internal TaskParameter(Func<CancellationToken, Task<Stream>> stream)
        {
            Stream = stream;
        }

        public Func<CancellationToken, Task<Stream>> Stream { get; }
    }

    /// <summary>
    /// A change applied to a loaded image (the transformations in FFImageLoading.Transformations).
    /// </summary>
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        All,
        Disk
    }
}
