// Stands in for Plugin.Media.Abstractions: the media interface and the picked file.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsPickPhotoSupported { get; }

        /// <summary>
        /// The photo the user picked from the gallery, or null when the user cancelled.
        /// </summary>
        Task<MediaFile> PickPhotoAsync();
    }

    /// <summary>
    /// A picked photo: its path, and a new stream over it on each GetStream.
    /// </summary>
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }
}
