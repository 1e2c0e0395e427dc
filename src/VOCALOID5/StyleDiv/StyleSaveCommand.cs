/*
 * Command that opens the style save dialog for the part currently active in the style panel. Both
 * the enable check and the execute body look up the StyleViewModel from the main window's style
 * panel each time, and both require a non-null ActivePart. The execute body then throws
 * ApplicationException when OpenStyleSaveDialog returns false.
 */
namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    using System;
    using System.Windows;

    /// <summary>
    /// スタイルセーブコマンド
    /// </summary>
    public class StyleSaveCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StyleSaveCommand()
        {
            this.Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// 実行許可を返す
        /// </summary>
        /// <param name="parameter">実行パラメータ</param>
        /// <returns>実行を許可する場合はtrue。そうでない場合はfalse</returns>
        private bool CanExecuteBody(object parameter)
        {
            // The command stays disabled while no main window, style panel or StyleViewModel is
            // available, and also while no part is active.
            var vm = (Application.Current?.MainWindow as MainWindow)?.xStyleDiv?.DataContext as StyleViewModel;
            if (vm?.ActivePart == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 実行する
        /// </summary>
        /// <param name="parameter">実行パラメータ</param>
        private void ExecuteBody(object parameter)
        {
            // スタイル設定ビューモデルを取得
            var vm = (Application.Current?.MainWindow as MainWindow)?.xStyleDiv?.DataContext as StyleViewModel;

            if (vm?.ActivePart == null)
            {
                return;
            }

            // A false result from the dialog call becomes an exception rather than a silent
            // return.
            if (!vm.OpenStyleSaveDialog())
            {
                throw new ApplicationException("保存ダイアログを表示して保存処理を実行に失敗");
            }
        }
    }
}
