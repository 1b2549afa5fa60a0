// Stands in for FFImageLoading's circle and tint transformations: they keep their settings for
// the CachedImage that lists them (nothing draws on this host).
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>
    /// Crops the image to a circle with a border.
    /// </summary>
    public class CircleTransformation : ITransformation
    {
        public CircleTransformation()
        {
        }

        public CircleTransformation(double borderSize, string borderHexColor)
        {
            BorderSize = borderSize;
            BorderHexColor = borderHexColor;
        }

        public double BorderSize { get; set; }

        /// <summary>
        /// Border colour as "#RRGGBB".
        /// </summary>
        public string BorderHexColor { get; set; }
    }

    /// <summary>
    /// Tints the image with a colour; with EnableSolidColor every visible pixel takes it.
    /// </summary>
    public class TintTransformation : ITransformation
    {
        public bool EnableSolidColor { get; set; }

        /// <summary>
        /// Tint colour as "#RRGGBB".
        /// </summary>
        public string HexColor { get; set; }
    }
}
