// Stands in for DLToolkit's ImageCropView with no screen to pan or zoom on: the crop region is the
// whole image. GetImageAsJpegAsync reads the current Source (a stream or file source), scales it
// down to fit the given maximum size (0 = no limit) and encodes it as JPEG, through ImageSharp.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Processing;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class ImageCropView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageCropView), null);

        /// <summary>
        /// The image to crop.
        /// </summary>
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Returns the cropped image as a JPEG of the given quality (1-100), positioned at its
        /// start. A maximum width or height above 0 scales the image down, keeping its shape, to
        /// fit within it.
        /// </summary>
        public async Task<Stream> GetImageAsJpegAsync(int quality = 90, int maxWidth = 0, int maxHeight = 0)
        {
            var source = Source;
            if (source == null)
            {
                throw new InvalidOperationException("No image to crop.");
            }
            using (var input = await OpenAsync(source).ConfigureAwait(false))
            using (var image = SixLabors.ImageSharp.Image.Load(input))
            {
                var scale = 1d;
                if (maxWidth > 0)
                {
                    scale = Math.Min(scale, (double)maxWidth / image.Width);
                }
                if (maxHeight > 0)
                {
                    scale = Math.Min(scale, (double)maxHeight / image.Height);
                }
                if (scale < 1d)
                {
                    var width = Math.Max(1, (int)Math.Round(image.Width * scale));
                    var height = Math.Max(1, (int)Math.Round(image.Height * scale));
                    image.Mutate(x => x.Resize(width, height));
                }
                var output = new MemoryStream();
                SixLabors.ImageSharp.ImageExtensions.SaveAsJpeg(image, output, new JpegEncoder { Quality = quality });
                output.Position = 0;
                return output;
            }
        }

        private static async Task<Stream> OpenAsync(ImageSource source)
        {
            var streamSource = source as StreamImageSource;
            if (streamSource != null && streamSource.Stream != null)
            {
                return await streamSource.Stream(CancellationToken.None).ConfigureAwait(false);
            }
            var fileSource = source as FileImageSource;
            if (fileSource != null && File.Exists(fileSource.File))
            {
                return File.OpenRead(fileSource.File);
            }
            throw new NotSupportedException("The crop view reads stream and file images only.");
        }
    }
}
