using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
    /// <summary>
    /// テンポ表示テキストボックス
    /// </summary>
    public class TempoTextBox : TextBox {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TempoTextBox() {
            // The tempo is committed only on focus loss; Return commits by moving focus away.
            LostKeyboardFocus += OnTempoTextBoxLostKeyboardFocus;
            KeyDown += OnTempoTextBoxKeyDown;
        }

        /// <summary>
        /// フォーカスを失ったら変更する
        /// </summary>
        private void OnTempoTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args) {
            (DataContext as TrackEditorViewModel)?.ModifyTempoValue(Text);
            // A rejected or clamped entry leaves GlobalTempoValue unchanged and raises nothing,
            // so the box reads the current tempo back itself.
            GetBindingExpression(TextProperty)?.UpdateTarget();
        }

        /// <summary>
        /// キーダウン
        /// </summary>
        private void OnTempoTextBoxKeyDown(object sender, KeyEventArgs args) {
            switch (args.Key) {
            case Key.Return:
                // Moving focus raises LostKeyboardFocus, which applies the typed text.
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                break;

            default:
                break;
            }
        }
    }
}
