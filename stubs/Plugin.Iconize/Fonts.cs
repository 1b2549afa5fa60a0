// Stands in for Iconize's font modules (FontAwesome regular and solid, Material), registered by
// the Android activity with Iconize.With.
namespace Plugin.Iconize.Fonts
{
    public sealed class FontAwesomeRegularModule : IIconModule
    {
        public string FontPath
        {
            get { return "iconize-fontawesome-regular.ttf"; }
        }
    }

    public sealed class FontAwesomeSolidModule : IIconModule
    {
        public string FontPath
        {
            get { return "iconize-fontawesome-solid.ttf"; }
        }
    }

    public sealed class MaterialModule : IIconModule
    {
        public string FontPath
        {
            get { return "iconize-material.ttf"; }
        }
    }
}
