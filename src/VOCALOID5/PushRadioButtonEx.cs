/*
 * Radio button with the shared normal and pressed icons. It adds an attached bool IsChecked whose
 * change callback copies the value into the real IsChecked of any ToggleButton it is set on. The
 * copy runs only from the attached property to the button, never back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class PushRadioButtonEx : RadioButton
    {
        public static readonly DependencyProperty NormalIconProperty =
            PushButton.NormalIconProperty.AddOwner(typeof(PushRadioButtonEx));
        public static readonly DependencyProperty PressedIconProperty =
            PushButton.PressedIconProperty.AddOwner(typeof(PushRadioButtonEx));

        // IsCheckedプロパティ(値が無いってばよ…)
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.RegisterAttached(
                "IsChecked",
                typeof(bool),
                typeof(PushRadioButtonEx),
                new PropertyMetadata(OnChanged));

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

        /// <summary>
        /// 値取得
        /// </summary>
        public static bool GetIsChecked(DependencyObject obj)
        {
            // The attached property has no explicit default, so it reads false until set.
            return (bool)obj.GetValue(IsCheckedProperty);
        }

        /// <summary>
        /// 値設定
        /// </summary>
        public static void SetIsChecked(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// バインド値変更時のコールバック
        /// </summary>
        private static void OnChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            // Runs only when the attached value changes. Setting false on a fresh element does
            // nothing, because false is already the default. Elements that are not ToggleButtons
            // are ignored.
            if (o is ToggleButton toggleButton)
            {
                toggleButton.IsChecked = (bool)args.NewValue;
            }
        }

        static PushRadioButtonEx()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PushRadioButtonEx),
                new FrameworkPropertyMetadata(typeof(PushRadioButtonEx))
            );
        }
    }
}
