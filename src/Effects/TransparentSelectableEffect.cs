using Xamarin.Forms;

namespace BrivoNex.Effects
{
    public class TransparentSelectableEffect : RoutingEffect
    {
        /// <summary>
        /// Resolves to the platform effect registered as BrivoNex plus this class name.
        /// </summary>
        public TransparentSelectableEffect() : base("BrivoNex." + nameof(TransparentSelectableEffect))
        { }
    }
}
