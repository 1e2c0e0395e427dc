/*
 * Toggle button with themed default style that carries normal, pressed and disabled icon content.
 * It reuses PushButton's first two icon properties and adds its own disabled icon, for the
 * template to pick from.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class CustomizeButton : ToggleButton
    {
        /// <summary>
        /// AddOwner shares PushButton's property, so the same name and metadata apply on this type.
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty =
            PushButton.NormalIconProperty.AddOwner(typeof(CustomizeButton));
        public static readonly DependencyProperty PressedIconProperty =
            PushButton.PressedIconProperty.AddOwner(typeof(CustomizeButton));
        /// <summary>
        /// Registered only on this type; PushButton has no disabled icon.
        /// </summary>
        public static readonly DependencyProperty DisabledIconProperty =
            DependencyProperty.Register("DisabledIcon", typeof(object), typeof(CustomizeButton));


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

        public object DisabledIcon
        {
            get { return GetValue(DisabledIconProperty); }
            set { SetValue(DisabledIconProperty, value); }
        }

        /// <summary>
        /// Points the default style key at this type so its own theme style is used.
        /// </summary>
        static CustomizeButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CustomizeButton),
                new FrameworkPropertyMetadata(typeof(CustomizeButton))
            );
        }
    }
}
