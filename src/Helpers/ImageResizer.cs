using System.IO;
using System.Threading.Tasks;
using Android.Graphics;

namespace BrivoNex.Helpers
{

    /// <summary>
    /// Class for dynamically resizing images in PCL profile on a specific platform
    /// </summary>
    public static class ImageResizer
    {
        static ImageResizer() { }

        /// <summary>
        /// Resizes the image to a desired width and height
        /// </summary>
        /// <param name="imageData">Within the app project, you'd want to use the method like this to load Byte[] imageData from resource file besides uploaded from the camera
        /// var file = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("IconTest.Images.IMG_0546-small.jpg");Byte[] bytes; using (BinaryReader br = new BinaryReader(file)) bytes = br.ReadBytes((int)file.Length);</param>
        /// <returns>Resized image based on the desired width and height specified</returns>
        public static async Task<byte[]> ResizeImage(byte[] imageData, float width, float height)
        {
            // The resize runs synchronously; the async signature only wraps the result in a
            // completed task.
            return ResizeImageAndroid(imageData, width, height);
        }

        /// <summary>
        /// Resize the image Android implementation
        /// </summary>
        public static byte[] ResizeImageAndroid(byte[] imageData, float width, float height)
        {
            // Load the bitmap
            using Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // Scales to exactly the given size without keeping the aspect ratio. The int casts
            // truncate fractional sizes, and false turns off filtering.
            using Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);

            using (MemoryStream ms = new MemoryStream())
            {
                // PNG is lossless, so the quality value 100 does not change the output.
                resizedImage.Compress(Bitmap.CompressFormat.Png, 100, ms);

                return ms.ToArray();
            }
        }

      

    }


}
