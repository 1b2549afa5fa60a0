using Xamarin.Forms;

namespace BrivoNex.Models.Manage
{
    /// <summary>
    /// Carries a speed test progress step: the percentage to reach, over how many milliseconds,
    /// and with which easing.
    /// </summary>
    public class SpeedTestProgressValues
    {
        public int Progress { get; set; }
        public int AnimationDuration { get; set; }
        public Easing EasingEffect { get; set; }

        public SpeedTestProgressValues(int progress, int animationDuration, Easing easingEffect)
        {
            this.Progress = progress;
            this.AnimationDuration = animationDuration;
            this.EasingEffect = easingEffect;
        }
    }
}
