using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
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
            // Every item directly under each top-level menu is collected, with or without a
            // shortcut, so one can be given; separators and other non-MenuItem controls are skipped.
            foreach (MenuItem topLevelItem in mainwin.xMainMenu.Items) {
                foreach (Control ci in topLevelItem.Items) {
                    MenuItem mi = ci as MenuItem;
                    if (mi != null) {
                        MenuShortCut ms = new MenuShortCut()
                        {
                            MenuItem = mi.Header as string,
                            KeyText = mi.InputGestureText,
                            Command = mi.Command as DelegateCommand,
                        };
                        menuShortCuts.Add(ms);
                    }
                }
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
                // Only entries with a command and a key are bound.
                mainwin.SetKeyBindings(dlg.MenuShortCuts.Where(ms => ms.Command != null && !string.IsNullOrEmpty(ms.KeyText)));
            }
        }
    }
}
