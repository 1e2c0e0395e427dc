using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Mixdown of the whole song: to the master track, or one file per selected track.
    /// </summary>
    public partial class AudioMixdownDlg : DialogBase
    {
        public List<AudioMixdownTrackInfo> TrackInfo { get; set; }

        public bool IsMasterTrack { get; private set; }

        public AudioMixdownOutputInfo OutputInfo { get; } = new AudioMixdownOutputInfo();

        public AudioMixdownDlg()
        {
            InitializeComponent();
            Icon = new BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico", UriKind.Absolute));
        }

        private void OnAudioMixdownDlgLoaded(object sender, RoutedEventArgs args)
        {
            // TrackInfo is set by the caller after construction.
            xTrackListBox.ItemsSource = TrackInfo;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs args)
        {
            IsMasterTrack = xMasterTrackRadioButton.IsChecked == true;
            if (!IsMasterTrack)
            {
                // The engine writes every entry of TrackInfo, so only the selected tracks stay.
                var selected = TrackInfo?.Where(track => track.IsSelected).ToList();
                if ((selected?.Count ?? 0) == 0)
                {
                    return;
                }
                TrackInfo = selected;
            }
            OutputInfo.IsAudioEffectBypass = xBypassCheckBox.IsChecked == true;
            DialogResult = true;
        }
    }
}
