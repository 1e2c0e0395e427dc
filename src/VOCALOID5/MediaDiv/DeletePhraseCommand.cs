/*
 * Command that deletes the user clip picked in the media list. Both the can-execute and execute
 * bodies call CheckCanExecute, which walks from the application's main window to the media pane's
 * list. It yields a UserClip only when the pane is visible, exactly one row is selected, and that
 * row is a MediaInfo whose clip has the User clip type. After the user confirms with OK, the
 * folder holding the clip file is deleted and the clip is removed. If Remove succeeds the media
 * view model re-initializes its view; if it fails an error box is shown.
 */
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using System.IO;
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    /// <summary>
    /// メディア一覧で選択しているフレーズを削除するコマンドを表すクラスです。
    /// </summary>
    public class DeletePhraseCommand : DelegateCommand
    {
        public DeletePhraseCommand()
        {
            // Hands the two private bodies to the base class as the can-execute and execute
            // callbacks.
            base.Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            UserClip selectedClip = CheckCanExecute();
            if (selectedClip == null)
            {
                return false;
            }
            return true;
        }

        private void ExecuteBody(object parameter)
        {
            // Checked again because the selection or the pane's visibility may have changed since
            // the can-execute body last ran.
            UserClip selectedClip = CheckCanExecute();
            if (selectedClip == null)
            {
                return;
            }

            MessageBoxResult r = MessageBoxDeliverer.GeneralOKQuestion(
                Application.Current.MainWindow,
                Resources.MsgBox_Media_DeleteInfo);

            if (r == MessageBoxResult.OK)
            {
                // The whole directory named by ClipPath is deleted, not just the clip file, and
                // this happens before Remove is attempted.
                Common.DeleteDirectory(Path.GetDirectoryName(selectedClip.ClipPath));

                if (selectedClip.Remove())
                {
                    UpdateMediaDiv();
                }
                else
                {
                    // エラーメッセージ
                    MessageBoxDeliverer.GeneralError(
                       Application.Current.MainWindow,
                       Resources.MsgBox_Media_FailedToDeleteMedia);
                }
            }
        }

        private UserClip CheckCanExecute()
        {
            MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
            if (mainWindow?.xMediaDiv?.MediaListControl == null)
            {
                return null;
            }
            if (!mainWindow.xMediaDiv.IsVisible)
            {
                return null;
            }
            // Yields null unless exactly one row is selected, so a multiple selection disables the
            // command.
            object item = mainWindow.xMediaDiv.MediaListControl.GetMediaListSelectedItem();
            if (item == null)
            {
                return null;
            }
            MediaInfo mediaInfo = item as MediaInfo;
            if (mediaInfo?.Clip == null)
            {
                return null;
            }
            // Other clip types are turned away, so only clips typed as User reach the cast below.
            if (mediaInfo.Clip.ClipType != VMMClipType.User)
            {
                return null;
            }

            return mediaInfo.Clip as UserClip;
        }

        private void UpdateMediaDiv()
        {
            MediaViewModel vm = (Application.Current?.MainWindow as MainWindow)?.xMediaDiv?.DataContext as MediaViewModel;
            if (vm == null)
            {
                return;
            }

            // Rebuilds the media view so the deleted clip leaves the list; it is skipped without
            // notice when the media pane has no MediaViewModel as DataContext.
            vm.UpdateViewNotified(UpdateViewTypeFlag.InitializeMediaView);
        }
    }

}
