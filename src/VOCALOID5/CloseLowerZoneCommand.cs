using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class CloseLowerZoneCommand : DelegateCommand
    {
        public CloseLowerZoneCommand() {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter) {
            MainWindow mainwin = Application.Current?.MainWindow as MainWindow;
            if (mainwin == null) {
                return false;
            }
            // Enabled only while some lower zone is shown.
            return mainwin.LowerZoneKind != LowerZoneKindEnum.None;
        }

        private void ExecuteBody(object parameter) {
            MainWindow mainwin = Application.Current?.MainWindow as MainWindow;
            MainViewModel vm = mainwin?.DataContext as MainViewModel;
            if (vm == null) {
                return;
            }

            //一時的状態のクリア
            vm.ClearTemporarySettings();

            // The active track is cleared before the zone is hidden.
            vm.ActiveTrack = null;
            mainwin.HideLowerZone();
        }
    }
}
