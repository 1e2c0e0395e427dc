/*
 * Command that deletes the user style preset chosen in the style search list. CanExecute and
 * Execute both go through CheckCanExecute, which walks from the main window to the style panel and
 * its search view. It succeeds only when both are visible and exactly one list entry is selected,
 * and that entry is a user-type UserStyle. Execute repeats the check and asks for OK/cancel
 * confirmation before removing the style. It throws ApplicationException if removal reports
 * anything other than VSStyleError.None, and otherwise asks the style view model to refresh the
 * selection and customize views.
 */
namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Ralleria.VOCALOID.VSStyle;

    /// <summary>
    /// ユーザプリセットの削除コマンド
    /// </summary>
    public class DeleteUserStylePresetCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DeleteUserStylePresetCommand()
        {
            // Registers the two private bodies with the DelegateCommand base; the execute body
            // re-checks the state itself.
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// 実行許可を返す
        /// </summary>
        /// <param name="parameter">実行パラメータ</param>
        /// <returns>実行を許可する場合はtrue。そうでない場合はfalse</returns>
        private bool CanExecuteBody(object parameter)
        {
            // The out value is tested apart from the returned flag, and both must show a user
            // style for the command to be enabled.
            bool ret = CheckCanExecute(parameter, out UserStyle us);

            if (us == null)
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// 実行する
        /// </summary>
        /// <param name="parameter">実行パラメータ</param>
        private void ExecuteBody(object parameter)
        {
            // Selection and visibility can change between the enable check and the click, so the
            // state is read again here.
            if (!CheckCanExecute(parameter, out UserStyle userStyle))
            {
                return;
            }

            if (userStyle == null)
            {
                return;
            }

            // Nothing is removed unless the user answers OK; any other result leaves the style
            // untouched.
            var ret = MessageBoxDeliverer.GeneralOKQuestion(Application.Current.MainWindow, Properties.Resources.StyleSearch_MsgBox_DeleteInfo);
            if (ret == MessageBoxResult.OK)
            {
                // A failed removal throws before the views are refreshed.
                if (userStyle.Remove() != VSStyleError.None)
                {
                    throw new ApplicationException("ユーザクリップの削除に失敗");
                }

                UpdateStyleDiv();
            }
        }

        /// <summary>
        /// 実行出来るかのチェックと必要な情報を取得する
        /// </summary>
        /// <param name="parameter">実行パラメータ</param>
        /// <param name="userStyle">ユーザスタイル</param>
        /// <returns>true:実行出来る</returns>
        private bool CheckCanExecute(object parameter, out UserStyle userStyle)
        {
            // Cleared first, so every early false return leaves the out value null.
            userStyle = null;

            MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
            if (mainWindow?.xStyleDiv?.xStyleSearch == null)
            {
                return false;
            }

            // スタイル設定ビューが非表示の場合は何もしない
            if (!mainWindow.xStyleDiv.IsVisible)
            {
                return false;
            }

            // スタイルプリセットビューが非表示の場合は何もしない
            if (!mainWindow.xStyleDiv.xStyleSearch.IsVisible)
            {
                return false;
            }

            ListBox styleListBox = mainWindow.xStyleDiv.xStyleSearch.StyleListBox;
            if (styleListBox?.SelectedItems == null)
            {
                return false;
            }
            // Multi-selection is refused: zero entries and several selected entries both disable
            // deletion.
            if (styleListBox.SelectedItems.Count != 1)
            {
                return false;
            }

            // 選択されたスタイル
            VSStyle.Style style = styleListBox?.SelectedItem as VSStyle.Style;
            if (style == null)
            {
                return false;
            }

            // スタイルが USER ではない場合は何もしない
            if (style.Type != VSStyleType.User)
            {
                return false;
            }

            // Only entries whose Type is VSStyleType.User and that are UserStyle instances pass;
            // this command cannot delete a style of any other type.
            userStyle = style as UserStyle;
            if (userStyle == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// スタイルボタンとスタイル検索ビューの表示を更新する
        /// </summary>
        /// <returns>更新に成功したら true </returns>
        private bool UpdateStyleDiv()
        {
            MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
            StyleViewModel vm = mainWindow?.xStyleDiv?.xStyleSearch?.DataContext as StyleViewModel;
            if (vm == null)
            {
                return false;
            }

            // スタイル設定ビューが非表示の場合は何もしない
            if (!mainWindow.xStyleDiv.IsVisible)
            {
                return false;
            }

            // Both views get a delete notification, with this command as sender and no further
            // arguments. If the style panel is hidden, or no StyleViewModel is attached, no
            // refresh is sent and false is returned.
            vm.DoUpdateView(this, UpdateViewTypeFlag.DeleteStylePresetStyleSelectView, null, null);
            vm.DoUpdateView(this, UpdateViewTypeFlag.DeleteStylePresetStyleCustomizeView, null, null);
            return true;
        }
    }
}
