// Stands in for the ButtonCircle plug-in's CircleButton: a Xamarin.Forms Button (Command and the
// rest are the Button's own) that shows an icon from an icon font instead of text.
using Xamarin.Forms;

namespace ButtonCircle.FormsPlugin.Abstractions
{
    public class CircleButton : Button
    {
        public static readonly BindableProperty FontIconProperty =
            BindableProperty.Create(nameof(FontIcon), typeof(string), typeof(CircleButton), null);

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(CircleButton), null);

        /// <summary>
        /// The icon font, such as "FontAwesome".
        /// </summary>
        public string FontIcon
        {
            get { return (string)GetValue(FontIconProperty); }
            set { SetValue(FontIconProperty, value); }
        }

        /// <summary>
        /// Key of the icon, such as "fa-pause".
        /// </summary>
        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }
}
