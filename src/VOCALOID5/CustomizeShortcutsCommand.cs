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
            // Only the items directly under the first top-level menu are collected; separators and
            // other non-MenuItem controls are skipped.
            foreach (Control ci in (mainwin.xMainMenu.Items[0] as MenuItem).Items) {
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

            // カスタマイズダイアログを開く
            var dlg = new CustomizeShortcutsDlg()
            {
                Owner = mainwin,
                DataContext = vm,
                MenuShortCuts = menuShortCuts.ToArray(),
            };
            if (dlg.ShowDialog() == true) {
                // メニューのコマンドバインディングを更新する
                var converter = new KeyGestureConverter();
                // All window key bindings are replaced, including any not created from this
                // dialog.
                mainwin.InputBindings.Clear();
                foreach (var ms in dlg.MenuShortCuts) {
                    if (ms.Command != null) {
                        var ib = new KeyBinding()
                        {
                            Gesture = converter.ConvertFromString(ms.KeyText) as KeyGesture,
                            Command = ms.Command,
                        };
                        mainwin.InputBindings.Add(ib);
                    }
                }
            }
        }
    }
}
