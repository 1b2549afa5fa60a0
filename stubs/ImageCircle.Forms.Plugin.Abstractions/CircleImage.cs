// Stands in for the ImageCircle plug-in's CircleImage: an image shown in a circle. A page declares
// this namespace without using it; the type makes the namespace exist.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
