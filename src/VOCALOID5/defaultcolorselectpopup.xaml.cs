/*
 * Popup for choosing a track colour index. Each Border in xColorsGrid carries its index as a boxed
 * int in DataContext. At construction each border gets the matching colour from TrackColorTable,
 * and clicking one writes its index to ColorIndex and closes the popup. On each opening, the
 * border whose index equals ColorIndex gets the selected border brush and every other border the
 * unselected one.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System;
using System.Linq;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public partial class DefaultColorSelectPopup : Popup
    {
        /// <summary>
        /// Registered without metadata, so ColorIndex starts at 0 until a binding or caller sets
        /// it.
        /// </summary>
        public static readonly DependencyProperty ColorIndexProperty = DependencyProperty.Register(
            nameof(ColorIndex),
            typeof(int),
            typeof(DefaultColorSelectPopup)
        );

        public int ColorIndex
        {
            get => (int)GetValue(ColorIndexProperty);
            set => SetValue(ColorIndexProperty, value);
        }

        public DefaultColorSelectPopup()
        {
            InitializeComponent();
            // The int cast throws if a border's DataContext is not a boxed int.
            foreach (var border in xColorsGrid.Children.OfType<Border>())
            {
                var brush = new SolidColorBrush(TrackColorTable.GetTrackColor((int)border.DataContext));
                // A frozen brush cannot be modified afterward and can be shared across threads.
                if (brush.CanFreeze)
                {
                    brush.Freeze();
                }
                border.Background = brush;
                border.MouseLeftButtonDown += OnTrackColorBorderMouseLeftButtonDown;
            }
        }

        private void OnPopupOpened(object sender, EventArgs args)
        {
            Brush uborder = FindResource("UnselectedBorderBrush") as Brush;
            Brush sborder = FindResource("SelectedBorderBrush") as Brush;
            int colorIndex = ColorIndex;
            foreach (var border in xColorsGrid.Children.OfType<Border>())
            {
                // Brushes are reassigned on each opening, so a ColorIndex changed while the popup
                // was closed is shown the next time it opens.
                border.BorderBrush = (int)border.DataContext == colorIndex ? sborder : uborder;
            }
        }

        private void OnBaseBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            // Marks the click handled so it does not bubble on to elements beyond this handler.
            args.Handled = true;
        }

        private void OnTrackColorBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if(!(sender is Border border))
            {
                return;
            }

            ColorIndex = (int)border.DataContext;
            IsOpen = false;
            // Handled stops the click from also reaching the base border's handler and any element
            // beyond it.
            args.Handled = true;
        }
    }
}
