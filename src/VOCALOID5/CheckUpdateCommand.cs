/*
 * Menu command that is always enabled. It clears the main view model's temporary state, then runs
 * the application version check from the menu with the main window as owner and the UI language
 * from the current culture.
 */
using System.Windows;

using VCSL = Ralleria.VOCALOID.VCSLib;
using Ralleria.VOCALOID.VOCALOID5.VSGKit;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class CheckUpdateCommand : DelegateCommand
    {
        public CheckUpdateCommand() {
            Set((parameter) => {
                return true;
            }, ExecuteBody);
        }

        private void ExecuteBody(object parameter) {
            MainWindow mainwin = Application.Current?.MainWindow as MainWindow;
            MainViewModel vm = mainwin?.DataContext as MainViewModel;
            if (vm == null) {
                return;
            }

            //一時的状態のクリア
            vm.ClearTemporarySettings();

            VSGAppVersionManager appVersionManager = new VSGAppVersionManager();
            // The manager is given delegates to read and write the "check on launch" preference,
            // so it can read the setting and store the user's choice.
            appVersionManager.appVersionCheckOnLaunchingFromPreference = VSGMain.readAppVersionCheckOnLaunching;
            appVersionManager.writeAppVersionCheckOnLaunchingToPreference = VSGMain.writeAppVersionCheckOnLaunching;
            appVersionManager.executeAppVersionCheck(VSGAppVersionManager.CheckType.menu, mainwin, App.GetVCSLangFromCurrentCulture());
        }
    }
}
