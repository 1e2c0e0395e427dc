/*
 * Dialog that asks for a new tag name. Pressing OK rejects an empty name or one that starts with a
 * half-width or full-width space, showing an informational message box over the main window.
 * Otherwise it stores the text in _newTagName and sets DialogResult to true, which closes a modal
 * WPF dialog. The caller can then read _newTagName.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VOCALOID5.Controls;
using Resources = Ralleria.VOCALOID.VOCALOID5.Properties.Resources;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
	/// <summary>
	/// StyleSaveAsAddNewTagDlg.xaml の相互作用ロジック
	/// </summary>
	public partial class StyleSaveAsAddNewTagDlg : DialogBase
	{
		private StyleViewModel _vm;
		/// <summary>
		/// Stays null unless OK accepts a name, so a cancelled dialog leaves it null.
		/// </summary>
		public string _newTagName = null;

		#region コンストラクタ

		public StyleSaveAsAddNewTagDlg()
		{
			InitializeComponent();
			this.Icon = new BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico")) as ImageSource;
		}
		#endregion

		#region イベントハンドル

		private void OnLoadedStyleSaveAsAddNewTagDlg(object sender, RoutedEventArgs args)
		{
			_vm = this.DataContext as StyleViewModel;
			this.xNewTagTextBox.Focus();
		}

		private void OnClickedAddNewTagOKButton(object sender, RoutedEventArgs e)
		{
			if( this.xNewTagTextBox?.Text == null )
				return;
			
			if (this.xNewTagTextBox.Text == "")
			{
				MessageBoxDeliverer.GeneralInformation(System.Windows.Application.Current.MainWindow, Properties.Resources.MsgBox_Name_Null);
				return;
			}

			// Only a leading space is rejected, so names with trailing or internal spaces are
			// accepted.
			if (this.xNewTagTextBox.Text.StartsWith(" ") || this.xNewTagTextBox.Text.StartsWith("　"))
			{
				MessageBoxDeliverer.GeneralInformation( System.Windows.Application.Current.MainWindow, Properties.Resources.MsgBox_Name_Invalid);
				return;
			}
			_newTagName = this.xNewTagTextBox.Text;

			this.DialogResult = true;
		}

		#endregion

	}
}
