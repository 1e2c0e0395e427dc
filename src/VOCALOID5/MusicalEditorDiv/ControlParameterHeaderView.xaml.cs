/*
 * Code-behind for the parameter header view: it loads its XAML and exposes IsEnabledPlusButton, a
 * plain property that defaults to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// ParameterHeaderView.xaml の相互作用ロジック
    /// </summary>
    public partial class ParameterHeaderView : UserControl
    {
        public bool IsEnabledPlusButton { get; set; } = true;

        public ParameterHeaderView()
        {
            InitializeComponent();
        }
    }
}
