// Small replacement of the MetroRadiance library, written from its callers in the editor: only the
// members they use. It carries no theme dictionaries; it records the application and its choice.
using System.Windows;

namespace MetroRadiance.UI
{
    public enum Theme
    {
        Windows,
        Dark,
        Light,
    }

    public enum Accent
    {
        Windows,
    }

    public class ThemeService
    {
        public static ThemeService Current { get; } = new ThemeService();

        private Application _app;
        private Theme _theme;
        private Accent _accent;

        public void Register(Application app, Theme theme, Accent accent)
        {
            _app = app;
            _theme = theme;
            _accent = accent;
        }

        public void ChangeTheme(Theme theme)
        {
            _theme = theme;
        }
    }
}
