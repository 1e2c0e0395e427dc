// Small replacement of the MetroRadiance library, written from its callers in the editor: only the
// members they use. It carries no theme dictionaries and applies no theme.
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

        public void Register(Application app, Theme theme, Accent accent)
        {
        }

        public void ChangeTheme(Theme theme)
        {
        }
    }
}
