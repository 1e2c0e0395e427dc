/*
 * Shows a three-state CheckBox as the menu item's Icon. The CheckBoxState dependency property
 * pushes each new value into that box through its change callback, so the box only changes through
 * CheckBoxState.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// A MenuItem whose check mark has three states: checked, unchecked and mixed (null).
    /// </summary>
    public class ThreeStateMenuItem : MenuItem
    {
        /// <summary>
        /// The default false matches the box's initial IsChecked. The callback fires only on
        /// changes, so both must start equal.
        /// </summary>
        public static readonly DependencyProperty CheckBoxStateProperty = DependencyProperty.Register(
            "CheckBoxState", typeof(bool?), typeof(ThreeStateMenuItem),
            new PropertyMetadata(false, (d, e) => ((ThreeStateMenuItem)d)._checkBox.IsChecked = (bool?)e.NewValue));

        /// <summary>
        /// Hit testing is off so clicks reach the MenuItem and never toggle the box on their own.
        /// </summary>
        private readonly CheckBox _checkBox = new CheckBox { IsThreeState = true, IsHitTestVisible = false, IsChecked = false };

        public bool? CheckBoxState
        {
            get { return (bool?)GetValue(CheckBoxStateProperty); }
            set { SetValue(CheckBoxStateProperty, value); }
        }

        public ThreeStateMenuItem()
        {
            Icon = _checkBox;
        }
    }
}
