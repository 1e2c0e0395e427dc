using System;
using System.Reflection;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Shows the editor's version.
    /// </summary>
    public partial class AboutDlg : DialogBase
    {
        public AboutDlg()
        {
            InitializeComponent();
            // The pack URI names the icon resource inside the VOCALOID5 assembly.
            Icon = new BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico", UriKind.Absolute));
            xVersionText.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
