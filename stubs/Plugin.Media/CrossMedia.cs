// Stands in for Plugin.Media's CrossMedia: the gallery returns the file a test set in
// PickedPhotoPath, else the user cancels (null).
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static readonly IMedia _current = new MediaImpl();

        public static IMedia Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Set by a test: the path of the photo the user picks from the gallery; null (the
        /// default) means the user backs out of the gallery.
        /// </summary>
        public static string PickedPhotoPath { get; set; }

        private class MediaImpl : IMedia
        {
            public Task<bool> Initialize()
            {
                return Task.FromResult(true);
            }

            public bool IsPickPhotoSupported
            {
                get { return true; }
            }

            public Task<MediaFile> PickPhotoAsync()
            {
                var path = PickedPhotoPath;
                return Task.FromResult(path == null ? null : new MediaFile(path));
            }
        }
    }
}
