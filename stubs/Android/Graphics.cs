// Stands in for Android.Graphics of Mono.Android: colours, and bitmaps whose decoding, scaling
// and compression are handed on to SixLabors.ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Android.Graphics
{
    /// <summary>
    /// An ARGB colour.
    /// </summary>
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Transparent
        {
            get { return new Color(0); }
        }

        public static Color Gray
        {
            get { return new Color(unchecked((int)0xFF888888)); }
        }

        public int ToArgb()
        {
            return _argb;
        }

        public static implicit operator int(Color color)
        {
            return color._argb;
        }

        public override string ToString()
        {
            return "#" + _argb.ToString("X8");
        }
    }

    /// <summary>
    /// A decoded image.
    /// </summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private readonly Image<Rgba32> _image;

        internal Bitmap(Image<Rgba32> image)
        {
            _image = image;
        }

        public int Width
        {
            get { return _image.Width; }
        }

        public int Height
        {
            get { return _image.Height; }
        }

        /// <summary>
        /// Scales to exactly dstWidth x dstHeight; filter picks bilinear over nearest-neighbour.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }
            if (dstWidth <= 0 || dstHeight <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }
            var sampler = filter ? KnownResamplers.Triangle : KnownResamplers.NearestNeighbor;
            return new Bitmap(src._image.Clone(context => context.Resize(dstWidth, dstHeight, sampler)));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (format == CompressFormat.Png)
            {
                _image.SaveAsPng(stream);
            }
            else if (format == CompressFormat.Jpeg)
            {
                // A quality outside 0 to 100 is clamped into 1 to 100 in this stub, unlike
                // Android, whose compress throws IllegalArgumentException for it. A quality of 0,
                // which Android accepts, is encoded here as 1.
                _image.SaveAsJpeg(stream, new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder { Quality = Math.Max(1, Math.Min(100, quality)) });
            }
            else
            {
                return false;
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _image.Dispose();
            }
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat()
            {
            }

            public static CompressFormat Png { get; } = new CompressFormat();

            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Null when the bytes are no image that can be decoded.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            try
            {
                return new Bitmap(Image.Load<Rgba32>(new ReadOnlySpan<byte>(data, offset, length)));
            }
            catch (ImageFormatException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class GradientDrawable : Drawable
    {
        /// <summary>
        /// The fill colour (ARGB) last set.
        /// </summary>
        public int Color { get; private set; }

        public void SetColor(int argb)
        {
            Color = argb;
        }
    }
}
