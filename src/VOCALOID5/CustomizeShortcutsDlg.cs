/*
 * Shows a caller-supplied array of menu shortcuts in a list view and closes with a positive result
 * on OK. Set MenuShortCuts before the dialog loads, because the list is bound to it only once, in
 * the Loaded handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public partial class CustomizeShortcutsDlg : DialogBase
    {
        public MenuShortCut[] MenuShortCuts { get; set; }

        public CustomizeShortcutsDlg()
        {
            InitializeComponent();
            Icon = new BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico", UriKind.Absolute));
        }

        private void OnCustomizeShortcutsDlgLoaded(object sender, RoutedEventArgs args)
        {
            xMenuShortCutListView.DataContext = MenuShortCuts;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs args)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
