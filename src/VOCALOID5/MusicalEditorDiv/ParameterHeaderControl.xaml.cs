/*
 * Code-behind for the control parameter header: it shares the view model's ControlParameterType
 * dependency property and fills its combo box with every ControlParameterTypeEnum value.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Properties = Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// ParameterHeaderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ParameterHeaderControl : UserControl
    {
        /// <summary>
        /// AddOwner reuses the view model's property identifier, so this control gets the same
        /// property and its default metadata.
        /// </summary>
        public static readonly DependencyProperty ControlParameterTypeProperty =
            MusicalEditorViewModel.ControlParameterTypeProperty.AddOwner(typeof(ParameterHeaderControl));
        public ControlParameterTypeEnum ControlParameterType
        {
            get { return (ControlParameterTypeEnum)GetValue(ControlParameterTypeProperty); }
            set { SetValue(ControlParameterTypeProperty, value); }
        }

        public ParameterHeaderControl()
        {
            InitializeComponent();

            // The enum value is cast to an index, so the combo box order has to match the enum's
            // declaration order.
            xControlParameterComboBox.SelectedIndex = (ushort)this.ControlParameterType;
            // WPF refuses to set ItemsSource while Items still holds entries, so the XAML-defined
            // items are cleared first.
            xControlParameterComboBox.Items.Clear();
            xControlParameterComboBox.ItemsSource = System.Enum.GetValues(typeof(ControlParameterTypeEnum));
        }
    }
}
