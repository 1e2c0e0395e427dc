using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Lists the voice banks of an opened file that were replaced because they are not installed.
    /// </summary>
    public partial class VoiceChangedDlg : DialogBase
    {
        public VoiceChangedDlg(List<ReplaceVoiceInfo> replaceVoices)
        {
            InitializeComponent();
            Icon = new BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico", UriKind.Absolute));
            xReplaceVoiceListView.ItemsSource = replaceVoices;
        }
    }
}
