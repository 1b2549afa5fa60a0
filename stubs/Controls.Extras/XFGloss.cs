// Stands in for XFGloss' page background gradient: SetBackgroundGradient keeps the gradient on the
// page (an attached bindable property), where GetBackgroundGradient reads it back. Nothing draws
// on this host.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace XFGloss
{
    public static class ContentPageGloss
    {
        public static readonly BindableProperty BackgroundGradientProperty =
            BindableProperty.CreateAttached("BackgroundGradient", typeof(Gradient), typeof(ContentPageGloss), null);

        public static Gradient GetBackgroundGradient(BindableObject bindable)
        {
            return (Gradient)bindable.GetValue(BackgroundGradientProperty);
        }

        public static void SetBackgroundGradient(BindableObject bindable, Gradient value)
        {
            bindable.SetValue(BackgroundGradientProperty, value);
        }
    }

    /// <summary>
    /// A linear gradient: its steps, laid out along the direction that Rotation gives in degrees.
    /// </summary>
    public class Gradient
    {
        private GradientStepCollection _steps = new GradientStepCollection();

        public int Rotation { get; set; }

        public GradientStepCollection Steps
        {
            get { return _steps; }
            set { _steps = value ?? new GradientStepCollection(); }
        }
    }

    public class GradientStepCollection : ObservableCollection<GradientStep>
    {
    }

    public class GradientStep
    {
        public GradientStep(Color stepColor, double stepPercentage)
        {
            StepColor = stepColor;
            StepPercentage = stepPercentage;
        }

        public Color StepColor { get; set; }

        /// <summary>
        /// Where the colour sits along the gradient, from 0 to 1.
        /// </summary>
        public double StepPercentage { get; set; }
    }
}
