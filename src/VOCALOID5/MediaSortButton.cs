/*
 * Toggle button with its own themed style that holds three icons, for ascending, reversed and
 * unselected sort states. The icons are plain dependency properties that a template can switch
 * between; the class itself holds no sort logic.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class MediaSortButton : ToggleButton
    {
        /// <summary>
        /// Each icon is untyped content registered only on this type, with no default value and no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty SortOrdinalIconProperty =
            DependencyProperty.Register("SortOrdinalIcon", typeof(object), typeof(MediaSortButton));
        public static readonly DependencyProperty SortReverseIconProperty =
            DependencyProperty.Register("SortReverseIcon", typeof(object), typeof(MediaSortButton));
        public static readonly DependencyProperty UnselectedIconProperty =
            DependencyProperty.Register("UnselectedIcon", typeof(object), typeof(MediaSortButton));


        public object SortOrdinalIcon
        {
            get { return GetValue(SortOrdinalIconProperty); }
            set { SetValue(SortOrdinalIconProperty, value); }
        }

        public object SortReverseIcon
        {
            get { return GetValue(SortReverseIconProperty); }
            set { SetValue(SortReverseIconProperty, value); }
        }

        public object UnselectedIcon
        {
            get { return GetValue(UnselectedIconProperty); }
            set { SetValue(UnselectedIconProperty, value); }
        }

        /// <summary>
        /// Makes the theme style keyed on MediaSortButton apply to every instance of this type.
        /// </summary>
        static MediaSortButton()
        {
            var type = typeof(MediaSortButton);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                type, new FrameworkPropertyMetadata(type));
        }
    }
}
