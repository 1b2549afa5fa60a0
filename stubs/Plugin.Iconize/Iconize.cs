// Stands in for Iconize's start-up part: the icon font modules that the Android activity
// registers (kept in Modules, in order) and the toolbar and tab layout it names. Plain types
// only: nothing here needs the Android stand-in.
using System.Collections.Generic;

namespace Plugin.Iconize
{
    /// <summary>
    /// An icon font.
    /// </summary>
    public interface IIconModule
    {
        /// <summary>
        /// File name of the font.
        /// </summary>
        string FontPath { get; }
    }

    public static class Iconize
    {
        private static readonly List<IIconModule> _modules = new List<IIconModule>();

        /// <summary>
        /// The registered icon fonts, in the order they were added.
        /// </summary>
        public static IReadOnlyList<IIconModule> Modules
        {
            get { return _modules; }
        }

        public static int ToolbarId { get; private set; }

        public static int TabLayoutId { get; private set; }

        /// <summary>
        /// Registers an icon font; the result registers more.
        /// </summary>
        public static IconizeInitializer With(IIconModule module)
        {
            return new IconizeInitializer().With(module);
        }

        /// <summary>
        /// Names the resources of the toolbar and the tab layout whose icons are drawn.
        /// </summary>
        public static void Init(int toolbarId = 0, int tabLayoutId = 0)
        {
            ToolbarId = toolbarId;
            TabLayoutId = tabLayoutId;
        }

        public sealed class IconizeInitializer
        {
            internal IconizeInitializer()
            {
            }

            public IconizeInitializer With(IIconModule module)
            {
                if (module != null && !_modules.Contains(module))
                {
                    _modules.Add(module);
                }
                return this;
            }
        }
    }
}
