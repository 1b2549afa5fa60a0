/*
 * An Editor subclass that adds no members of its own.
 */
using BrivoNex.Renderers;
using Xamarin.Forms;

namespace BrivoNex.Renderers
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
        }
    }
}
