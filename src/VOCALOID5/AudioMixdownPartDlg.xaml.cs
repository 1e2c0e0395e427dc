using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Mixdown of the one selected part.
    /// </summary>
    public partial class AudioMixdownPartDlg : DialogBase
    {
        /// <summary>
        /// A single instance per dialog, which the caller reads after OK.
        /// </summary>
        public AudioMixdownOutputInfo OutputInfo { get; } = new AudioMixdownOutputInfo();

        public AudioMixdownPartDlg()
        {
            InitializeComponent();
            Icon = new BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico", UriKind.Absolute));
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs args)
        {
            // A null IsChecked counts as unchecked.
            OutputInfo.IsAudioEffectBypass = xBypassCheckBox.IsChecked == true;
            // Setting DialogResult ends ShowDialog with true.
            DialogResult = true;
        }
    }
}
