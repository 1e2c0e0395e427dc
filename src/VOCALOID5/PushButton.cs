/*
 * Button with its own themed style that carries a normal and a pressed icon as untyped content;
 * the other push-style controls reuse these two properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class PushButton : Button
    {
        /// <summary>
        /// The registrations the other push-style controls share through AddOwner.
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty =
            DependencyProperty.Register("NormalIcon", typeof(object), typeof(PushButton));
        public static readonly DependencyProperty PressedIconProperty =
            DependencyProperty.Register("PressedIcon", typeof(object), typeof(PushButton));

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

        static PushButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PushButton),
                new FrameworkPropertyMetadata(typeof(PushButton))
            );
        }
    }
}
