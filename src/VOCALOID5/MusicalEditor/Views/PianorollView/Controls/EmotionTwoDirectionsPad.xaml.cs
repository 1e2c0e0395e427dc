using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditor.Views.PianorollView.Controls
{
    /// <summary>
    /// EmotionTwoDirectionsPad.xaml の相互作用ロジック
    /// </summary>
    public partial class EmotionTwoDirectionsPad : System.Windows.Controls.UserControl
    {
        public EmotionTwoDirectionsPad()
        {
            InitializeComponent();
        }
    }
}
