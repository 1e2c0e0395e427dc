using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class CustomizeShortcutsCommand : DelegateCommand
    {
        public CustomizeShortcutsCommand() {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter) {
            MainWindow mainwin = System.Windows.Application.Current?.MainWindow as MainWindow;
            MainViewModel vm = mainwin?.DataContext as MainViewModel;
            if (vm == null) {
                return;
            }

            //一時的状態のクリア
            vm.ClearTemporarySettings();

            // メニューに登録されているショートカットを収集する
            List<MenuShortCut> menuShortCuts = new List<MenuShortCut>();
            foreach (MenuItem topLevelItem in mainwin.xMainMenu.Items) {
                MainWindow.AddMenuShortCuts(topLevelItem, menuShortCuts);
            }

            // カスタマイズダイアログを開く
            var dlg = new CustomizeShortcutsDlg()
            {
                Owner = mainwin,
                DataContext = vm,
                MenuShortCuts = menuShortCuts.ToArray(),
            };
            if (dlg.ShowDialog() == true) {
                // メニューのコマンドバインディングを更新する
                mainwin.SetKeyBindings(dlg.MenuShortCuts);
            }
        }
    }
}
