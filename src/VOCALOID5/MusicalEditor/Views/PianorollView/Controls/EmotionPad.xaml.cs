using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditor.Views.PianorollView.Controls
{
    /// <summary>
    /// EmotionAllDirectionsPad.xaml の相互作用ロジック
    /// </summary>
    public partial class EmotionAllDirectionsPad : System.Windows.Controls.UserControl
    {
        public EmotionAllDirectionsPad()
        {
            InitializeComponent();
        }
    }
}
