using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Ralleria.VOCALOID.VSM;
using Newtonsoft.Json.Linq;
using System.Linq;
using Newtonsoft.Json;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Install status of the editor and of the AR effects.
    /// </summary>
    public partial class CheckInstallStatusDlg : Controls.DialogBase
    {
        public CheckInstallStatus[] CheckInstallStatusEditor { get; set; }

        public CheckInstallStatus[] CheckInstallStatusAREffect { get; set; }

        public CheckInstallStatusDlg()
        {
            InitializeComponent();
            Icon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico", System.UriKind.Absolute));
        }

        private void OnCheckInstallStatusDlgLoaded(object sender, RoutedEventArgs args)
        {
            // The lists are set by the caller after construction.
            xEditorListView.ItemsSource = CheckInstallStatusEditor;
            xAREffectListView.ItemsSource = CheckInstallStatusAREffect;
        }
    }

    /// <summary>
    /// Opens the install-status dialog with an editor list and an AR effect list.
    /// </summary>
    public class ShowCheckInstallStatusCommand : DelegateCommand
    {
        public ShowCheckInstallStatusCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            // Only the view model clear is null-guarded; later code dereferences mainWindow
            // directly.
            MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
            var viewModel = mainWindow?.DataContext as MainViewModel;
            viewModel?.ClearTemporarySettings();

            #region test code
            // Ten editor entries and four AR effect entries, each with fixed placeholder text.
            List<CheckInstallStatus> checkInstallStatusEditorList = new List<CheckInstallStatus>();
            for (int i = 0; i < 10; i++)
            {
                CheckInstallStatus eV = new CheckInstallStatus
                {
                    NameText = "a",
                    VersionText = "b",
                    StatusText = "c",
                };
                checkInstallStatusEditorList.Add(eV);
            }
            List<CheckInstallStatus> checkInstallStatusAREffectList = new List<CheckInstallStatus>();
            // Throws if the main menu has no items, even though the value is not used afterwards.
            var eeMenu = mainWindow.xMainMenu.Items[0];
            for (int i = 0; i < 4; i++)
            {
                CheckInstallStatus aR = new CheckInstallStatus
                {
                    NameText = "d",
                    VersionText = "e",
                    StatusText = "f",
                };
                checkInstallStatusAREffectList.Add(aR);
            }
            #endregion

            // Arrays are passed, so later changes to the lists do not reach the dialog.
            new CheckInstallStatusDlg()
            {
                Owner = mainWindow,
                DataContext = viewModel,
                CheckInstallStatusEditor = checkInstallStatusEditorList.ToArray(),
                CheckInstallStatusAREffect = checkInstallStatusAREffectList.ToArray()
            }.ShowDialog();
        }
    }
}
