/*
 * Radio button with its own themed style that carries the same normal and pressed icon properties
 * as PushButton, shared through AddOwner.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class PushRadioButton : RadioButton
    {
        /// <summary>
        /// Shared owner registrations, so styles can set these icons the same way on either type.
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty =
            PushButton.NormalIconProperty.AddOwner(typeof(PushRadioButton));
        public static readonly DependencyProperty PressedIconProperty =
            PushButton.PressedIconProperty.AddOwner(typeof(PushRadioButton));

        public object NormalIcon
        {
            get { return GetValue(NormalIconProperty); }
            set { SetValue(NormalIconProperty, value); }
        }

        public object PressedIcon
        {
            get { return GetValue(PressedIconProperty); }
            set { SetValue(PressedIconProperty, value); }
        }

        static PushRadioButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PushRadioButton),
                new FrameworkPropertyMetadata(typeof(PushRadioButton))
            );
        }
    }
}
