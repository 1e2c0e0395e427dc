using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// 進行中の表示とキャンセルボタンのウィンドウ
    /// </summary>
    public class VSGProgressWindow : Window
    {
        VSGProgressWindowDelegate _d;

        public VSGProgressWindow(VSGProgressWindowDelegate d)
        {
            _d = d;
            var cancelButton = new Button { Content = Properties.Resources.Button_Cancel, MinWidth = 80, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            cancelButton.Click += (s, e) => _d.canceledByUser(this);
            var panel = new StackPanel { Margin = new Thickness(8), MinWidth = 300 };
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 16 });
            panel.Children.Add(cancelButton);
            Content = panel;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
