/*
 * Small modal dialog that asks for a new tag name. It focuses the text box when loaded. On OK it
 * shows a message and stays open if the name is empty or begins with an ASCII or full-width space.
 * Otherwise it stores the name in _NewTagName and closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    /// <summary>
    /// AddVocaloidPartToMediaFilesAddNewTagDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class AddVocaloidPartToMediaAddNewTagDlg : DialogBase
    {
        //メンバ変数
        #region --Publicメンバ--
        public string _NewTagName;
        #endregion

        //コンストラクタ
        public AddVocaloidPartToMediaAddNewTagDlg()
        {
            InitializeComponent();

            //アイコン設定
            Icon = new BitmapImage(new Uri("pack://application:,,,/" + "VOCALOID5" + ";component/Assets/Icon.ico", UriKind.Absolute));
        }

        private void OnLoadedAddVocaloidPartToMediaAddNewTagDlg(object sender, RoutedEventArgs args)
        {
            //フォーカス設定
            xNewTagTextBox.Focus();
        }

        private void OnClickedAddNewTagOKButton(object sender, RoutedEventArgs e)
        {
            string newTagName = xNewTagTextBox.Text;

            // Returns without any message, leaving the dialog open.
            if (newTagName == null)
            {
                return;
            }
            if (newTagName == string.Empty)
            {
                MessageBoxDeliverer.GeneralInformation(Application.Current.MainWindow, Properties.Resources.MsgBox_Name_Null);
                return;
            }
            // Only the first character is checked, so a name with a trailing or inner space is
            // accepted. The second literal is the full-width space.
            if (newTagName.StartsWith(" ") || newTagName.StartsWith("　"))
            {
                MessageBoxDeliverer.GeneralInformation(Application.Current.MainWindow, Properties.Resources.MsgBox_Name_Invalid);
                return;
            }
            _NewTagName = newTagName;

            // Setting DialogResult closes the dialog and makes ShowDialog return true, which the
            // caller checks before it reads _NewTagName.
            DialogResult = true;
        }
    }
}
