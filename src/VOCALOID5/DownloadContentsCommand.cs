/*
 * Menu command that checks for downloadable contents for the activated products. It shows an error
 * and stops when none are activated. Otherwise it clears temporary state and runs the contents
 * check. The callback saves any new contents list and, when a re-setup is needed, reloads styles,
 * singing skills and clips and refreshes the views that show them.
 */
using System.Windows;

using Ralleria.VOCALOID.VOCALOID5.StyleDiv;
using Ralleria.VOCALOID.VOCALOID5.MediaDiv;
using Ralleria.VOCALOID.VOCALOID5.VSGKit;
using VCSL = Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class DownloadContentsCommand : DelegateCommand
    {
        public DownloadContentsCommand() {
            Set((parameter) => {
                return true;
            }, ExecuteBody);
        }

        private void ExecuteBody(object parameter) {

            // Checked before the view model, so the error appears even without a main view model.
            if (App.DRPs.Count == 0) {
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Activate_Products);
                return;
            }
            MainWindow mainwin = Application.Current?.MainWindow as MainWindow;
            MainViewModel vm = mainwin?.DataContext as MainViewModel;
            if (vm == null) {
                return;
            }

            //一時的状態のクリア
            vm.ClearTemporarySettings();

            var contentsList = UserFileContents.shared().contentsList;
            VCSL.VCSLang uiLang = App.GetVCSLangFromCurrentCulture();
            var contentsManager = new VSGContentsManager(contentsList, uiLang, App.DeviceID, App.DictComponent);
            // The callback runs with the main window captured.
            contentsManager.executeContentsCheck(VSGContentsManager.CheckType.menu, App.DRPs, mainwin, delegate (bool needResetup, System.Collections.Generic.Dictionary<string, bool> list) {
                // A null list leaves the stored contents list and file unchanged.
                if (list != null) {
                    UserFileContents.shared().contentsList = list;
                    UserFileContents.shared().save();
                }

                // Each reload comes before the view refresh that depends on it. Styles load before
                // the preset views are rebuilt, skill files are read before the skill list
                // updates, and clip files before the media view is re-initialised.
                if (needResetup) {
                    //スタイルの再ロード
                    App.Shared()?.LoadStyle();

                    //スタイルPreset加工の再セットアップ
                    StyleViewModel svm = mainwin.xStyleDiv?.xStyleSearch?.DataContext as StyleViewModel;
                    // A missing style search view skips both preset view updates.
                    svm?.DoUpdateView(this, StyleDiv.UpdateViewTypeFlag.SaveStylePresetStyleSelectView, null, null);
                    svm?.DoUpdateView(this, StyleDiv.UpdateViewTypeFlag.SaveStylePresetStyleCustomizeView, null, null);

                    //Skill再ロード
                    App.LuaManager?.readSingingSkillFiles();
                    // Re-reads the skill list from the files just reloaded by the Lua manager.
                    svm?.UpdateAllSingingSkillList();

                    //クリップの再ロード
                    App.MediaManager?.ReadUserClipFiles();
                    (mainwin.xMediaDiv?.DataContext as MediaViewModel)?.UpdateViewNotified(MediaDiv.UpdateViewTypeFlag.InitializeMediaView);
                }
            });
        }
    }
}
