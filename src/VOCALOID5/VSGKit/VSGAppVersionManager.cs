using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VCSLib;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// Asks the server for the latest editor version and offers the download page when this one
    /// is older.
    /// </summary>
    internal class VSGAppVersionManager
    {
        public enum CheckType
        {
            launch = 0, // 起動時
            menu,       // メニューから
        };

        /// <summary>
        /// The name the server's version_check knows this editor by.
        /// </summary>
        private const string kAppName = "editor";

        public AppVersionCheckOnLaunchingFromPreference appVersionCheckOnLaunchingFromPreference;
        public WriteAppVersionCheckOnLaunchingToPreference writeAppVersionCheckOnLaunchingToPreference;

        /// <summary>
        /// False only when the server could not be asked. At launch only a newer version is
        /// shown; from the menu every outcome is.
        /// </summary>
        public bool executeAppVersionCheck(CheckType checkType, Window owner, VCSLang lang)
        {
            VSGAppVersionStatusType status;
            using (new OverrideMouseCursor(Cursors.Wait))
            {
                status = getAppVersionStatus();
            }
            switch (status)
            {
                case VSGAppVersionStatusType.old:
                    showUpdateWindow(owner);
                    break;
                case VSGAppVersionStatusType.uptodate:
                    if (checkType == CheckType.menu)
                    {
                        MessageBoxDeliverer.GeneralInformation(owner, Resources.CheckUpdate_UpToDate);
                    }
                    break;
                case VSGAppVersionStatusType.error:
                    if (checkType == CheckType.menu)
                    {
                        MessageBoxDeliverer.GeneralError(owner, Resources.CheckUpdate_GettingInfomation_Error);
                    }
                    break;
            }
            return status != VSGAppVersionStatusType.error;
        }

        private VSGAppVersionStatusType getAppVersionStatus()
        {
            var res = VCSServerAPI.shared().sendAppVersionRequest(new VCSAppVersionParam(kAppName));
            if (res.isFailure || res.statusResponse == null || !res.statusResponse.isSuccess || res.version == null)
            {
                return VSGAppVersionStatusType.error;
            }
            var v = typeof(VSGAppVersionManager).Assembly.GetName().Version;
            var current = new VCSAppVersion(v.Major, v.Minor, v.Build);
            return current.Less(res.version) ? VSGAppVersionStatusType.old : VSGAppVersionStatusType.uptodate;
        }

        /// <summary>
        /// Yes opens the download page. The check box writes the launch preference either way.
        /// </summary>
        private void showUpdateWindow(Window owner)
        {
            var checkBox = new CheckBox
            {
                Content = Resources.CheckUpdate_CheckBox_DontCheckOnStartup,
                IsChecked = !(appVersionCheckOnLaunchingFromPreference?.Invoke() ?? true),
                Margin = new Thickness(0, 12, 0, 12),
            };
            var yes = new Button { Content = Resources.CheckUpdate_Button_Yes, IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
            var no = new Button { Content = Resources.CheckUpdate_Button_No, IsCancel = true, MinWidth = 80 };
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = Resources.CheckUpdate_Description1 + "\n" + Resources.CheckUpdate_Description2 });
            panel.Children.Add(checkBox);
            panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { yes, no } });
            var w = new Window
            {
                Title = Resources.CheckUpdate_Title,
                Content = panel,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
            };
            yes.Click += (s, e) => w.DialogResult = true;
            bool openDownloadPage = w.ShowDialog() == true;
            writeAppVersionCheckOnLaunchingToPreference?.Invoke(checkBox.IsChecked != true);
            if (openDownloadPage)
            {
                Process.Start(Resources.String_OpenOfficialSiteURL);
            }
        }
    }
}
