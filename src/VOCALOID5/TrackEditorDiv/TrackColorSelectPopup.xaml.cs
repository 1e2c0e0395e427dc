/*
 * A popup of colour swatches lets the user pick a colour index for Track. The constructor paints
 * each Border in xColorsGrid that holds an integer index in its DataContext with the colour
 * TrackColorTable returns for it, and wires its click. Opening the popup marks the border whose
 * index equals the track's current colour. A click writes that index to the track and closes the
 * popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public partial class TrackColorSelectPopup : Popup
    {
        // トラックと色の関連付け
        public WIVSMTrack Track { get; set; } = null;

        #region Public.Methods.for.Xaml

        public TrackColorSelectPopup()
        {
            InitializeComponent();

            foreach (var child in this.xColorsGrid.Children)
            {
                if (child is Border border && border.DataContext != null)
                {
                    var color = new SolidColorBrush(TrackColorTable.GetTrackColor((int)border.DataContext));
                    if (color.CanFreeze) color.Freeze();
                    border.Background = color;
                    border.MouseLeftButtonDown += this.OnTrackColorBorderMouseLeftButtonDown;
                }
            }
        }

        // ポップアップ表示時
        private void OnPopupOpened(object sender, EventArgs args)
        {
            var unselectedBorderBrush = FindResource("UnselectedBorderBrush") as Brush;
            var selectedBorderBrush = FindResource("SelectedBorderBrush") as Brush;
            // With no Track the index -1 is compared, so only a border holding -1 would be marked.
            var currentColor = this.Track == null ? -1 : this.Track.Color;
            foreach (var child in this.xColorsGrid.Children)
            {
                if (child is Border border)
                {
                    border.BorderBrush = (int)border.DataContext == currentColor ? selectedBorderBrush : unselectedBorderBrush;
                }
            }
        }

        // 基本枠クリック時のクリック握りつぶし処理
        private void OnBaseBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            // クリック握りつぶし
            args.Handled = true;
        }

        // トラック色選択枠クリック
        private void OnTrackColorBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            // Any failed lookup returns without closing the popup or marking the click handled.
            // Otherwise the colour is set inside a Transaction on the main window's sequence,
            // which is disposed when the block ends, and only when the colour differs from the
            // current one.
            if (this.Track == null) return;
            var viewModel = (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (viewModel?.Sequence == null) return;
            var border = sender as Border;
            if (border?.DataContext == null) return;
            using (new Transaction(viewModel.Sequence, true))
            {
                var value = (int)border.DataContext;
                if (this.Track.Color != value)
                {
                    this.Track.Color = value;
                }
            }
            this.IsOpen = false;
            args.Handled = true;
        }
        #endregion
    }
}
