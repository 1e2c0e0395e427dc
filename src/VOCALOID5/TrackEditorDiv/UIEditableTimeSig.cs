/*
 * Text box laid over a bar's time signature so it can be typed in place. It selects all of its
 * text on focus, and hides itself when it loses keyboard focus or gets Escape. On Return it parses
 * text such as "3/4" into two integers and inserts a new time-signature event at the bar of
 * TimeSig, inside a Transaction on its Sequence. TimeSig, with a Sequence, must be set before any
 * key has an effect.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Ralleria.VOCALOID.VSM;

   
    /// <summary>
    /// 編集可能な小節テキストボクス
    /// </summary>
    public class UIEditableTimeSig : TextBox
    {
        /// <summary>
        /// 前部の拍子記号
        /// </summary>
        public WIVSMTimeSig TimeSig { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UIEditableTimeSig()
        {
            // Handlers are attached once in the constructor and stay for the lifetime of the
            // control.
            GotFocus += new RoutedEventHandler(OnUIEditableTimeSigGotFocus);
            LostKeyboardFocus += new KeyboardFocusChangedEventHandler(OnUIEditableTimeSigLostKeyboardFocus);
            KeyDown += new KeyEventHandler(OnUIEditableTimeSigKeyDown);
        }

        /// <summary>
        /// フォーカス獲得
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void OnUIEditableTimeSigGotFocus(object sender, RoutedEventArgs args)
        {
            // Selection is queued on the dispatcher so it runs after the current focus handling
            // finishes; selecting inside GotFocus itself can be undone when focus arrives by a
            // mouse click that places the caret.
            this.Dispatcher.InvokeAsync(() =>
            {
                Task.Delay(0);
                (sender as TextBox).SelectAll();
            });
        }

        /// <summary>
        /// フォーカスを失う
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void OnUIEditableTimeSigLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
        {
            // Any loss of focus, including a click elsewhere, closes the editor without applying
            // the text; only Return applies it.
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// キーが押された
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void OnUIEditableTimeSigKeyDown(object sender, KeyEventArgs args)
        {
            // Without a sequence there is nowhere to insert, so every key, Escape included, falls
            // through to the text box's normal handling.
            if (TimeSig?.Sequence == null)
                return;

            Key key = args.Key;

            if (key == Key.Return || key == Key.Return)
            { //Enter押したら
                using (var trans = new Transaction(this.TimeSig.Sequence, true))
                {
                    // 拍子記号テキストボックスの文字を区切り文字で分割
                    char[] separators = { '/', ',', ' ', '\t' };
                    // Splits into at most two parts on slash, comma, space or tab. "3/4" and "6 8"
                    // each give two numbers. "3" gives one part and changes nothing. "3/4/4" gives
                    // "3" and "4/4"; the second part fails to parse, so nothing changes either.
                    string[] result = this.Text.Split(separators, 2);

                    if (result.Length == 2)
                    {
                        if (int.TryParse(result[0], out int num1) && int.TryParse(result[1], out int num2))
                        {   // 数値に変換できたら、拍子記号を変更する。
                            var timeSigEvent = new VSMTimeSigEvent(num1, num2);
                            // The event is inserted at the bar position of TimeSig; a null return
                            // is recorded by setting the transaction's Result to false.
                            var t = this.TimeSig.Sequence.InsertTimeSig(this.TimeSig.PosBar, timeSigEvent);
                            if (t == null)
                                trans.Result = false;
                        }
                    }
                }

                // The editor closes and the key is marked handled whether or not the text was
                // valid.
                this.Visibility = Visibility.Hidden;
                args.Handled = true;
                return;
            }
            else if (key == Key.Escape)
            {
                this.Visibility = Visibility.Hidden;
                args.Handled = true;
                return;
            }
        }
    }
}
