/*
 * Toggle button with its own themed style that carries PushButton's normal and pressed icon
 * properties through AddOwner.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class PushToggleButton : ToggleButton
    {
        /// <summary>
        /// Shares PushButton's registration, so the same icon setters work on this type.
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty =
            PushButton.NormalIconProperty.AddOwner(typeof(PushToggleButton));
        public static readonly DependencyProperty PressedIconProperty =
            PushButton.PressedIconProperty.AddOwner(typeof(PushToggleButton));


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

        static PushToggleButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PushToggleButton),
                new FrameworkPropertyMetadata(typeof(PushToggleButton))
            );
        }
    }
}
