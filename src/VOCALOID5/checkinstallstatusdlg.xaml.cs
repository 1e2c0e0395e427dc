/*
 * Shows a modal install-status dialog with two lists. The command builds editor rows from the DSE
 * licences and AR-effect rows from the DVQM databases; each row is a CheckInstallStatus with name,
 * version and status text. The command hands both arrays to a new CheckInstallStatusDlg and shows
 * it. The dialog binds the arrays to its two list views when it is loaded.
 */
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
        /// <summary>
        /// Editor rows, read once by the Loaded handler; changing this property later does not
        /// refresh the list.
        /// </summary>
        public CheckInstallStatus[] CheckInstallStatusEditor { get; set; }

        public CheckInstallStatus[] CheckInstallStatusAREffect { get; set; }

        public CheckInstallStatusDlg()
        {
            InitializeComponent();
            // Loads the window icon from an absolute pack URI into the VOCALOID5 assembly's
            // resources.
            Icon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico", System.UriKind.Absolute));
        }

        private void OnCheckInstallStatusDlgLoaded(object sender, RoutedEventArgs args)
        {
            // The lists are set by the caller after construction.
            xEditorListView.ItemsSource = CheckInstallStatusEditor;
            xAREffectListView.ItemsSource = CheckInstallStatusAREffect;
        }
    }

    public class ShowCheckInstallStatusCommand : DelegateCommand
    {
        public ShowCheckInstallStatusCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            // With as casts, a main window that is not a MainWindow leaves both values null, and
            // the dialog is then shown with no owner and no data context.
            MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
            var viewModel = mainWindow?.DataContext as MainViewModel;
            viewModel?.ClearTemporarySettings();

            // The editor list shows the DSE licences; the AR effect list shows the DVQM databases,
            // each with the licence of its component when there is one.
            List<DSE.License> licenses = App.DSEManager.GetLicenses();
            List<CheckInstallStatus> checkInstallStatusEditorList = new List<CheckInstallStatus>();
            foreach (DSE.License license in licenses)
            {
                CheckInstallStatus eV = new CheckInstallStatus
                {
                    NameText = license.CompName,
                    VersionText = license.CompVersion.ToString(),
                    StatusText = license.Result.ToString(),
                };
                checkInstallStatusEditorList.Add(eV);
            }
            List<CheckInstallStatus> checkInstallStatusAREffectList = new List<CheckInstallStatus>();
            // Walks database indices from 0 to NumDvqmDBs minus 1 and skips null entries, so the
            // AR list can be shorter than the count.
            for (ulong i = 0; i < App.DatabaseManager.NumDvqmDBs; i++)
            {
                VDM.DvqmDB dvqmDB = App.DatabaseManager.GetDvqmDBByIndex(i);
                if (dvqmDB == null)
                {
                    continue;
                }
                // Find returns the first licence with the same component ID. Without a match, the
                // row's name falls back to the database's CompID and its version and status stay
                // null, so those columns show blank.
                DSE.License license = licenses.Find(l => l.CompID == dvqmDB.CompID);
                CheckInstallStatus aR = new CheckInstallStatus
                {
                    NameText = license?.CompName ?? dvqmDB.CompID,
                    VersionText = license?.CompVersion.ToString(),
                    StatusText = license?.Result.ToString(),
                };
                checkInstallStatusAREffectList.Add(aR);
            }

            // The arrays are assigned in the object initializer, which completes before ShowDialog
            // and so before the Loaded handler reads them.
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
