// Stands in for Syncfusion's linear progress bar: a plain view that keeps its progress and look.
// SetProgress moves the progress at once (no animation runs here); whenever the progress reaches
// the maximum (100), ProgressCompleted is raised.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfLinearProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfLinearProgressBar), 0d, propertyChanged: OnProgressChanged);

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfLinearProgressBar), 100d);

        public static readonly BindableProperty IsIndeterminateProperty =
            BindableProperty.Create(nameof(IsIndeterminate), typeof(bool), typeof(SfLinearProgressBar), false);

        public static readonly BindableProperty TrackColorProperty =
            BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(SfLinearProgressBar), Color.Default);

        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(SfLinearProgressBar), Color.Default);

        public static readonly BindableProperty EasingEffectProperty =
            BindableProperty.Create(nameof(EasingEffect), typeof(EasingEffects), typeof(SfLinearProgressBar), EasingEffects.Linear);

        /// <summary>
        /// Raised when the progress reaches Maximum.
        /// </summary>
        public event EventHandler<ProgressValueEventArgs> ProgressCompleted;

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }

        public Color TrackColor
        {
            get { return (Color)GetValue(TrackColorProperty); }
            set { SetValue(TrackColorProperty, value); }
        }

        public Color ProgressColor
        {
            get { return (Color)GetValue(ProgressColorProperty); }
            set { SetValue(ProgressColorProperty, value); }
        }

        public EasingEffects EasingEffect
        {
            get { return (EasingEffects)GetValue(EasingEffectProperty); }
            set { SetValue(EasingEffectProperty, value); }
        }

        /// <summary>
        /// Moves the progress to the value; the animation length (ms) and easing are what a
        /// screen would use to get there.
        /// </summary>
        public void SetProgress(double progress, double animationDuration, Easing easing)
        {
            Progress = progress;
        }

        private static void OnProgressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var bar = (SfLinearProgressBar)bindable;
            if ((double)newValue >= bar.Maximum && (double)oldValue < bar.Maximum)
            {
                bar.ProgressCompleted?.Invoke(bar, new ProgressValueEventArgs((double)newValue));
            }
        }
    }

    /// <summary>
    /// Arguments of SfLinearProgressBar.ProgressCompleted.
    /// </summary>
    public class ProgressValueEventArgs : EventArgs
    {
        public ProgressValueEventArgs(double progress)
        {
            Progress = progress;
        }

        public double Progress { get; }
    }

    public enum EasingEffects
    {
        Linear,
        CubicOut
    }
}
