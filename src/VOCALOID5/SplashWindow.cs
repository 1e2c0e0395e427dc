using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Shown while the modules and engines start; Message tells which step runs. It also serves
    /// as the owner of the start-up message boxes.
    /// </summary>
    public class SplashWindow : Window
    {
        private readonly TextBlock _message = new TextBlock { Margin = new Thickness(24), MinWidth = 320 };

        public SplashWindow()
        {
            Title = Properties.Resources.Window_Title;
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = _message;
        }

        public string Message
        {
            get { return _message.Text; }
            set { _message.Text = value; }
        }
    }
}
