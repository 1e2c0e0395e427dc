/*
 * Modal dialog that collects a name for a new tag. Once loaded it focuses the name text box, and
 * its OK handler checks the typed text, showing an information message over the main window when
 * the text is empty or begins with a half-width or full-width space. Only text that passes both
 * checks is stored in _NewTagName, and setting DialogResult to true then closes the dialog, so
 * callers should read the name only after ShowDialog returns true.
 */
using Ralleria.VOCALOID.VOCALOID5.Controls;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    /// <summary>
    /// AddPartToMediaAddNewTagDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class AddPartToMediaAddNewTagDlg : DialogBase
    {
        /// <summary>
        /// Stays null until the OK handler accepts a name; the OK handler is the only place here
        /// that sets it.
        /// </summary>
        public string _NewTagName;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AddPartToMediaAddNewTagDlg()
        {
            InitializeComponent();

            //アイコンを設定
            this.Icon = new BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico"));
        }

        /// <summary>
        /// ダイアログの起点表示時、新規タグ名テキストボックスにフォーカスを合わせる
        /// </summary>
        private void OnLoadedAddPartToMediaAddNewTagDlg(object sender, RoutedEventArgs args)
        {
            xNewTagTextBox.Focus();
        }

        /// <summary>
        /// OKボタンクリック時
        /// </summary>
        private void OnClickedAddNewTagOKButton(object sender, RoutedEventArgs e)
        {
            string newName = xNewTagTextBox.Text;

            if (newName == null)
            {
                // 何もしない
                return;
            }

            if (newName == string.Empty)
            {
                // 名前を入力するように促す
                MessageBoxDeliverer.GeneralInformation(
                    Application.Current.MainWindow,
                    Properties.Resources.MsgBox_Name_Null);
                return;
            }

            if (newName.StartsWith(" ") || newName.StartsWith("　"))
            {
                // 名前に不適切な文字があることを教える
                MessageBoxDeliverer.GeneralInformation(
                    Application.Current.MainWindow,
                    Properties.Resources.MsgBox_Name_Invalid);
                return;
            }

            _NewTagName = newName;
            // Each rejected input returns before this line without setting DialogResult, so the
            // dialog stays open for another try.
            DialogResult = true;
        }
    }
}
