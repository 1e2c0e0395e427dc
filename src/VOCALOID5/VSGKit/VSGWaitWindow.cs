using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// 待機メッセージとキャンセルボタンのウィンドウ。表示されると delegate が処理を始める
    /// </summary>
    public class VSGWaitWindow : Window
    {
        public Label messageLabel = new Label();
        VSGWaitWindowDelegate _d;

        public VSGWaitWindow(VSGWaitWindowDelegate d)
        {
            _d = d;
            var cancelButton = new Button { Content = Properties.Resources.Button_Cancel, MinWidth = 80, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            cancelButton.Click += (s, e) => _d.waitWindowDidCancelByUser(this);
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(messageLabel);
            panel.Children.Add(cancelButton);
            Content = panel;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ContentRendered += (s, e) => _d.waitWindowContentRendered(this);
        }
    }
}
