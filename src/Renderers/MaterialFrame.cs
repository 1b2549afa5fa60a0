/*
 * Adds a bindable elevation value to a Frame and fixed normal and selected colours to a
 * TabbedPage. Both classes only store these values and raise change notices for them.
 */
using BrivoNex.Renderers;
using Xamarin.Forms;

namespace BrivoNex.Renderers
{
    public class MaterialFrame : Frame
    {
        /// <summary>
        /// The default elevation is 4 when no value is set.
        /// </summary>
        public static BindableProperty ElevationProperty =
            BindableProperty.Create(
                propertyName: "Elevation",
                returnType: typeof(float),
                declaringType: typeof(MaterialFrame),
                defaultValue: 4f);

        public float Elevation
        {
            get { return (float)GetValue(ElevationProperty); }
            set
            {
                // Setting an equal value returns early, so no change notice is raised.
                if (Elevation == value) return;
                SetValue(ElevationProperty, value);
                OnPropertyChanged();
            }
        }
    }

    public class ExtendedTabbedPage : TabbedPage
    {
        #region Properties

        private Color _selectedColor;

        /// <summary>
        /// Plain CLR property rather than a bindable one, so a XAML binding cannot target it. The
        /// setter raises PropertyChanged only when the colour really changes.
        /// </summary>
        public Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor == value) return;
                _selectedColor = value;
                OnPropertyChanged();
            }
        }

        private Color _normalColor;

        public Color NormalColor
        {
            get { return _normalColor; }
            set
            {
                if (_normalColor == value) return;
                _normalColor = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Both colours must be given when the page is created.
        /// </summary>
        public ExtendedTabbedPage(Color normal, Color selected)
        {
            NormalColor = normal;
            SelectedColor = selected;
        }
    }
}
