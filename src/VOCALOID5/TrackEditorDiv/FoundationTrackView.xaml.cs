/*
 * Draws the measure and beat grid behind the track editor. On a sequence, horizontal zoom or time
 * signature update from the TrackEditorViewModel, it rebuilds a canvas of UIMeasureTrack elements,
 * each placed at its bar's tick. Between redraws, a ScaleTransform on that canvas absorbs changes:
 * its X scale follows the shared horizontal zoom property, and its Y scale stretches the last
 * drawing to the current height. Pens and the update subscription are set up when the view first
 * loads, so drawing depends on Loaded having run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// FoundationTrackViewを再現するために使用されるビュー。
    /// 拍子トラック、テンポトラック、マスタートラック、TrackView、LaneViewが同一ユーザーコントロール内に実装されているため
    /// このクラスを用いて再現しています。
    /// また、TrackViewおよびLaneViewで使用されているテンプレートはスタイルとして登録してあります。
    /// </summary>
    public partial class FoundationTrackView : TrackViewBase
    {
        #region dependence property

        /// <summary>
        /// Write-only wrapper; the value goes through the dependency property, whose change
        /// callback does the scaling.
        /// </summary>
        public double ViewCanvasHorizontalZoom
        {
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }
        /// <summary>
        /// Shares the view model's zoom property through AddOwner with a default of 1.0, so a value
        /// set here changes the canvas X scale without a redraw.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(
                typeof(FoundationTrackView),
                new PropertyMetadata(1.0, OnViewCanvasHorizontalZoomChanged));

        private static void OnViewCanvasHorizontalZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FoundationTrackView foundationTrackView)
            {
                foundationTrackView._scaleTransformCanvas.ScaleX = (double)e.NewValue;
            }
        }

        #endregion

        #region private member variables

        /// <summary>
        /// 拡張変換オブジェクト。
        /// etc. （ビューにおける）要素の拡大縮小
        /// </summary>
        private ScaleTransform _scaleTransformCanvas = new ScaleTransform(1.0, 1.0);

        /// <summary>
        /// マスタートラック、テンポトラック、拍子トラック、トラック、レーンを描画した際の領域の高さを保存しておく変数
        /// 上記のTrackViewおよびLaneViewの領域の高さが変更された場合、新たな領域の高さに対する比率を導き
        /// 上記の要素を縦方向に拡大縮小する際に使用します。
        /// </summary>
        private double _drawnActualHeightCanvas = 0.0;

        /// <summary>
        /// 小節線を描画する際に使用するペン
        /// </summary>
        private Pen _measureLinePen;

        /// <summary>
        /// 拍線を描画する際に使用するペン
        /// </summary>
        private Pen _beatLinePen;
        #endregion

        #region ctor

        public FoundationTrackView()
        {
            InitializeComponent();
            // Attaches the transform once; zoom and resize only change its scale factors
            // afterwards.
            xScaleCanvas.RenderTransform = _scaleTransformCanvas;
            Loaded += OnFoundationTrackViewLoaded;
        }

        #endregion

        #region event handler


        /// <summary>
        /// Loadedイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnFoundationTrackViewLoaded(object sender, RoutedEventArgs args)
        {
            // When the DataContext is not a TrackEditorViewModel, the handler returns before any
            // setup and stays attached, and no update subscription is made.
            if (!(DataContext is TrackEditorViewModel vm)) return;
            xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0.0, 0.0, 0.0);
            _measureLinePen =
                new Pen(FindResource("TrackEditorTrackViewMeasureLineBrush") as Brush, 0.5);
            // Pens are frozen when possible so that every UIMeasureTrack can share the same
            // instances without change tracking.
            if (_measureLinePen.CanFreeze)
                _measureLinePen.Freeze();
            _beatLinePen =
                new Pen(FindResource("TrackEditorTrackViewBeatLineBrush") as Brush, 0.5);
            if (_beatLinePen.CanFreeze)
                _beatLinePen.Freeze();
            vm.UpdateViewEvent += UpdateView;
            // Detaching the handler makes setup run only on the first successful load, so a later
            // Loaded does not subscribe UpdateView a second time.
            Loaded -= OnFoundationTrackViewLoaded;
        }




        private void OnFoundationTrackViewSizeChanged(object sender, SizeChangedEventArgs args)
        {
            // Stretches the last drawing vertically instead of redrawing. A drawing made at height
            // 200, now 300 high, gives ScaleY 1.5; before any drawing the stored height is 0 and
            // the scale stays 1.0.
            _scaleTransformCanvas.ScaleY = _drawnActualHeightCanvas == 0.0 ?
                1.0 : ActualHeight / _drawnActualHeightCanvas;
        }


        #endregion

        #region overrides
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags,
            UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.None) return;
            if (!(DataContext is TrackEditorViewModel vm)) return;
            // The switch compares the whole flag value. Only exactly Sequence, HorizontalZoomed or
            // TimeSigSectionInfos triggers a redraw; other values, including combinations of
            // flags, are ignored.
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.Sequence:
                    DrawScaleCanvas(vm);
                    break;
                case UpdateViewTypeFlag.HorizontalZoomed:
                    DrawScaleCanvas(vm);
                    break;
                case UpdateViewTypeFlag.TimeSigSectionInfos:
                    DrawScaleCanvas(vm);
                    break;
            }
        }

        #endregion


        #region private method

        private void DrawScaleCanvas(TrackEditorViewModel vm)
        {
            if (vm?.Sequence == null)
            {
                return;
            }
            // Each redraw starts from an empty canvas, discarding the earlier measure elements.
            xScaleCanvas.Children.Clear();
            // Starts from the sequence default; a bar with no time signature of its own keeps the
            // value used for the previous bar.
            VSMTimeSigEvent timeSigValue = vm.Sequence.DefaultTimeSigValue;
            bool isHideBeatLine = false;
            double sumWidthPos = 0.0;
            // 小節間隔が狭い場合、拍線の表示をスキップする時に必要になる
            int currentBarPosition = 0;
            while (true)
            {
                // 小節開始位置を調べ、楽曲編集画面の右端（楽曲終了優位置）を越えていたらループを抜ける
                int currentBarTick = vm.Sequence.GetTickFromBar(currentBarPosition).Tick;
                // Bars are walked until one starts after the song end, so the bar that contains
                // the song end is still considered.
                if (currentBarTick > vm.SongEnd.Tick) break;
                // 指定した位置の拍子情報を取得し、なかった場合空文字をセットする。
                WIVSMTimeSig currentTimeSig = vm.GetTimeSigFromPosBar(currentBarPosition);
                timeSigValue = currentTimeSig != null ? currentTimeSig.Value : timeSigValue;
                // Width of the bar in pixels: with MeasureWidth 40, a 3/4 bar is 40 / 4 * 3 = 30,
                // and a 6/8 bar is 40 / 8 * 6 = 30.
                double currentWidth = vm.MeasureWidth / timeSigValue.Denom * timeSigValue.Numer;
                // 直前までの幅の合計が30pixを超えた場合、isHideBeatLineをfalseにして拍線を着込できるようにし、sumWidthPosを0に戻す
                if (isHideBeatLine)
                {
                    sumWidthPos = sumWidthPos + currentWidth;
                    if (sumWidthPos >= 30.0)
                    {
                        isHideBeatLine = false;
                        sumWidthPos = 0.0;
                    }
                }
                else
                {
                    if (currentWidth < 30.0)
                    {
                        sumWidthPos = currentWidth;
                        isHideBeatLine = true;
                    }
                    // Position comes from the bar's tick rather than from summed widths, so
                    // skipped bars leave gaps instead of shifting later bars.
                    double left = currentBarTick * vm.WidthPerTick;
                    double top = 0;
                    var measureTrack = new UIMeasureTrack
                    {
                        TimeSigValue = timeSigValue,
                        MeasureLinePen = _measureLinePen,
                        BeatLinePen = _beatLinePen,
                        IsHideBeatLine = isHideBeatLine,
                        Height = xScaleCanvas.ActualHeight,
                        Width = currentWidth,
                        SnapsToDevicePixels = false
                    };
                    Canvas.SetLeft(measureTrack, left);
                    Canvas.SetTop(measureTrack, top);
                    xScaleCanvas.Children.Add(measureTrack);
                }

                currentBarPosition++;
            }
            // Resets the vertical stretch and records the height this drawing was made for, which
            // the size handler divides by.
            _scaleTransformCanvas.ScaleY = 1.0;
            _drawnActualHeightCanvas = ActualHeight;
        }
        #endregion
    }
}
