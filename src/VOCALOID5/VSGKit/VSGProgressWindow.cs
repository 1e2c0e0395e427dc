using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// 進行中の表示とキャンセルボタンのウィンドウ（VSGProgressWindowDelegate が受け取る型。生成する呼び出し元はまだない）
    /// </summary>
    public class VSGProgressWindow : Window
    {
    }
}
