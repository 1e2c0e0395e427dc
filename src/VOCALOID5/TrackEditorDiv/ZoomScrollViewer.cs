/*
 * Scroll viewer that adds template-supplied zoom sliders and zoom-in/out repeat buttons, and
 * re-scrolls around a reference point whenever a slider value changes. OnApplyTemplate must run
 * before the other members are used: it binds the six parts, caches the TrackEditorViewModel from
 * DataContext in _vm and sets up both auto-scroll timers. Drag positions from the drag-scroll
 * properties leave a target offset that the matching timer applies after 100 ms. The direct-scroll
 * properties shift the offsets by a delta at once, and SongPosition moves the horizontal offset
 * when playback leaves the viewport.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using Microsoft.Win32;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;
    using Ralleria.VOCALOID.VSM;

    /// <summary>
    /// ズームスクロールビューア
    /// </summary>
    [TemplatePart(Name=_namePartHorizontalZoomSlider, Type=typeof(Slider))]
    [TemplatePart(Name=_namePartHorizontalZoomSliderZoomInButton, Type=typeof(RepeatButton))]
    [TemplatePart(Name=_namePartHorizontalZoomSliderZoomOutButton, Type=typeof(RepeatButton))]
    [TemplatePart(Name=_namePartVerticalZoomSlider, Type=typeof(Slider))]
    [TemplatePart(Name=_namePartVerticalZoomSliderZoomInButton, Type=typeof(RepeatButton))]
    [TemplatePart(Name=_namePartVerticalZoomSliderZoomOutButton, Type=typeof(RepeatButton))]
    public class ZoomScrollViewer : ScrollViewerBase
    {
        /// <summary>
        /// 自動スクロールを開始する遅延時間（ms）。
        /// 画面上を素早く滑るドラッグで無駄な自動スクロールを起こさないため。
        /// </summary>
        private const double _delayAutoScroll = 100;

        /// <summary>
        /// 水平ズームスライダー部品名
        /// </summary>
        private const string _namePartHorizontalZoomSlider = "PART_HorizontalZoomSlider";

        /// <summary>
        /// 水平ズームスライダーズームインボタン部品名
        /// </summary>
        private const string _namePartHorizontalZoomSliderZoomInButton = "PART_HorizontalZoomSliderZoomInButton";

        /// <summary>
        /// 水平ズームスライダーズームアウトボタン部品名
        /// </summary>
        private const string _namePartHorizontalZoomSliderZoomOutButton = "PART_HorizontalZoomSliderZoomOutButton";

        /// <summary>
        /// 垂直ズームスライダー部品名
        /// </summary>
        private const string _namePartVerticalZoomSlider = "PART_VerticalZoomSlider";

        /// <summary>
        /// 垂直ズームスライダーズームインボタン部品名
        /// </summary>
        private const string _namePartVerticalZoomSliderZoomInButton = "PART_VerticalZoomSliderZoomInButton";

        /// <summary>
        /// 垂直ズームスライダーズームアウトボタン部品名
        /// </summary>
        private const string _namePartVerticalZoomSliderZoomOutButton = "PART_VerticalZoomSliderZoomOutButton";

        /// <summary>
        /// 水平ズームスライダー参照
        /// </summary>
        private Slider _horizontalZoomSlider;

        /// <summary>
        /// 水平ズームスライダーズームインボタン参照
        /// </summary>
        private RepeatButton _horizontalZoomSliderZoomInButton;

        /// <summary>
        /// 水平ズームスライダーズームアウトボタン参照
        /// </summary>
        private RepeatButton _horizontalZoomSliderZoomOutButton;

        /// <summary>
        /// 垂直ズームスライダー参照
        /// </summary>
        private Slider _verticalZoomSlider;

        /// <summary>
        /// 垂直ズームスライダーズームインボタン参照
        /// </summary>
        private RepeatButton _verticalZoomSliderZoomInButton;

        /// <summary>
        /// 垂直ズームスライダーズームアウトボタン参照
        /// </summary>
        private RepeatButton _verticalZoomSliderZoomOutButton;

        /// <summary>
        /// モデル
        /// </summary>
        protected TrackEditorViewModel _vm;

        /// <summary>
        /// 水平自動スクロール待ちタイマー
        /// </summary>
        private DispatcherTimer _timerHorizontalAutoScrollWait = new DispatcherTimer();

        /// <summary>
        /// 水平自動スクロール待ち
        /// </summary>
        private double _posHorizontalAutoScroll;

        /// <summary>
        /// 垂直自動スクロール待ちタイマー
        /// </summary>
        private DispatcherTimer _timerVerticalAutoScrollWait = new DispatcherTimer();

        /// <summary>
        /// 垂直自動スクロール待ち
        /// </summary>
        private double _posVerticalAutoScroll;

        /// <summary>
        /// スライダー水平ズーム依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty SliderHorizontalZoomProperty = DependencyProperty.Register(
            nameof(SliderHorizontalZoom),
            typeof(double),
            typeof(ZoomScrollViewer),
            new PropertyMetadata(0.0));

        /// <summary>
        /// スライダー垂直ズーム依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty SliderVerticalZoomProperty = DependencyProperty.Register(
            nameof(SliderVerticalZoom),
            typeof(double),
            typeof(ZoomScrollViewer),
            new PropertyMetadata(0.0));

        /// <summary>
        /// ドラッグスクロール水平依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty HorizontalDragScrollProperty = TrackEditorViewModel.HorizontalDragScrollProperty.AddOwner(
            typeof(ZoomScrollViewer),
            new PropertyMetadata(0.0, (d, e) => (d as ZoomScrollViewer)?.HorizontalDragScrollPropertyChanged(e)));

        /// <summary>
        /// ドラッグスクロール垂直依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty VerticalDragScrollProperty = TrackEditorViewModel.VerticalDragScrollProperty.AddOwner(
            typeof(ZoomScrollViewer),
            new PropertyMetadata(0.0, (d, e) => (d as ZoomScrollViewer)?.VerticalDragScrollPropertyChanged(e)));

        /// <summary>
        /// ダイレクトドラッグスクロール水平依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty HorizontalDirectScrollProperty = DependencyProperty.Register(
            nameof(HorizontalDirectScroll),
            typeof(double),
            typeof(ZoomScrollViewer),
            new PropertyMetadata(0.0, (d, e) =>
            {
                // The new value is treated as a delta: with HorizontalOffset 300, a value of 40
                // scrolls to 340. The callback runs only when the value actually changes, so
                // setting the same delta twice in a row scrolls only once.
                if (d is ZoomScrollViewer svz)
                {
                    svz.ScrollToHorizontalOffset(svz.HorizontalOffset + (double)e.NewValue);
                }
            }));

        /// <summary>
        /// ダイレクトドラッグスクロール垂直依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty VerticalDirectScrollProperty = DependencyProperty.Register(
            nameof(VerticalDirectScroll),
            typeof(double),
            typeof(ZoomScrollViewer),
            new PropertyMetadata(0.0, (d, e) =>
            {
                // Vertical counterpart of the delta scroll above, added to VerticalOffset.
                if (d is ZoomScrollViewer svz)
                {
                    svz.ScrollToVerticalOffset(svz.VerticalOffset + (double)e.NewValue);
                }
            }));

        /// <summary>
        /// 再生位置依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(
            typeof(ZoomScrollViewer),
            new PropertyMetadata((VSMAbsTick)(-1), (d, e) => (d as ZoomScrollViewer)?.SongPositionPropertyChanged(e)));

        /// <summary>
        /// スライダー水平ズーム
        /// </summary>
        public object SliderHorizontalZoom
        {
            // The stored double is returned boxed as object.
            get { return (double)GetValue(SliderHorizontalZoomProperty); }
            set { SetValue(SliderHorizontalZoomProperty, value); }
        }

        /// <summary>
        /// スライダー垂直ズーム
        /// </summary>
        public object SliderVerticalZoom
        {
            get { return (double)GetValue(SliderVerticalZoomProperty); }
            set { SetValue(SliderVerticalZoomProperty, value); }
        }

        /// <summary>
        /// ドラッグスクロール水平
        /// </summary>
        public double HorizontalDragScroll
        {
            // Write-only. The value goes into the dependency property that this type shares with
            // TrackEditorViewModel through AddOwner, and a changed value runs
            // HorizontalDragScrollPropertyChanged.
            set { SetValue(HorizontalDragScrollProperty, value); }
        }

        /// <summary>
        /// ドラッグスクロール垂直
        /// </summary>
        public double VerticalDragScroll
        {
            // Setting a changed value runs VerticalDragScrollPropertyChanged.
            set { SetValue(VerticalDragScrollProperty, value); }
        }

        /// <summary>
        /// ダイレクトドラッグスクロール水平
        /// </summary>
        public double HorizontalDirectScroll
        {
            // Setting a changed value scrolls horizontally by that amount through the property
            // callback.
            set { SetValue(HorizontalDirectScrollProperty, value); }
        }

        /// <summary>
        /// ダイレクトドラッグスクロール垂直
        /// </summary>
        public double VerticalDirectScroll
        {
            set { SetValue(VerticalDirectScrollProperty, value); }
        }

        /// <summary>
        /// 再生位置
        /// </summary>
        public VSMAbsTick SongPosition
        {
            // Setting a changed position runs SongPositionPropertyChanged; the property's default
            // is tick -1.
            set { SetValue(SongPositionProperty, value); }
        }

        /// <summary>
        /// スタティックコンストラクタ
        /// </summary>
        static ZoomScrollViewer()
        {
            // Makes the control use the default Style keyed by its own type, which has to supply
            // the six PART_ elements read in OnApplyTemplate.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(typeof(ZoomScrollViewer)));
        }

        /// <summary>
        /// 新しいテンプレートが適用された際は呼び出される
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //イベントハンドラを登録していたら破棄して新規登録する
            if (_horizontalZoomSliderZoomInButton != null)
            {
                // Parts from a previously applied template are unhooked before the new ones are
                // looked up, so a re-applied template leaves no old parts wired to this viewer.
                _horizontalZoomSliderZoomInButton.Click -= ZoomSliderZoomInOutButtonClick;
            }
            if (_horizontalZoomSliderZoomOutButton != null)
            {
                _horizontalZoomSliderZoomOutButton.Click -= ZoomSliderZoomInOutButtonClick;
            }
            if (_verticalZoomSliderZoomInButton != null)
            {
                _verticalZoomSliderZoomInButton.Click -= ZoomSliderZoomInOutButtonClick;
            }
            if (_verticalZoomSliderZoomOutButton != null)
            {
                _verticalZoomSliderZoomOutButton.Click -= ZoomSliderZoomInOutButtonClick;
            }
            if (_horizontalZoomSlider != null)
            {
                _horizontalZoomSlider.ValueChanged -= HorizontalZoomSliderValueChanged;
            }
            if (_verticalZoomSlider != null)
            {
                _verticalZoomSlider.ValueChanged -= VerticalZoomSliderValueChanged;
            }

            //型チェック
            string check = "Templateにコントロールが定義されていない";
            // The message is passed to Convenient.CastWithNullCheck together with each named
            // template child. The subscriptions that follow use all six fields directly, so the
            // template has to provide every part with the listed type.
            _horizontalZoomSlider = Convenient.CastWithNullCheck<Slider>(this.GetTemplateChild(_namePartHorizontalZoomSlider), check);
            _horizontalZoomSliderZoomInButton = Convenient.CastWithNullCheck<RepeatButton>(this.GetTemplateChild(_namePartHorizontalZoomSliderZoomInButton), check);
            _horizontalZoomSliderZoomOutButton = Convenient.CastWithNullCheck<RepeatButton>(this.GetTemplateChild(_namePartHorizontalZoomSliderZoomOutButton), check);
            _verticalZoomSlider = Convenient.CastWithNullCheck<Slider>(this.GetTemplateChild(_namePartVerticalZoomSlider), check);
            _verticalZoomSliderZoomInButton = Convenient.CastWithNullCheck<RepeatButton>(this.GetTemplateChild(_namePartVerticalZoomSliderZoomInButton), check);
            _verticalZoomSliderZoomOutButton = Convenient.CastWithNullCheck<RepeatButton>(this.GetTemplateChild(_namePartVerticalZoomSliderZoomOutButton), check);

            //イベントハンドラを登録する
            _horizontalZoomSliderZoomInButton.Click += ZoomSliderZoomInOutButtonClick;
            _horizontalZoomSliderZoomOutButton.Click += ZoomSliderZoomInOutButtonClick;
            _verticalZoomSliderZoomInButton.Click += ZoomSliderZoomInOutButtonClick;
            _verticalZoomSliderZoomOutButton.Click += ZoomSliderZoomInOutButtonClick;
            _horizontalZoomSlider.ValueChanged += HorizontalZoomSliderValueChanged;
            _verticalZoomSlider.ValueChanged += VerticalZoomSliderValueChanged;

            //スライダーの最小値・最大値をモデルのプロパティから取得する
            _vm = DataContext as TrackEditorViewModel;
            // DataContext must already be a TrackEditorViewModel here. The reference is kept in
            // _vm for all later handlers, and the slider ranges are copied once, not tracked
            // afterwards.
            _horizontalZoomSlider.Minimum = _vm.HorizontalZoomMinimum;
            _horizontalZoomSlider.Maximum = _vm.HorizontalZoomMaximum;
            _verticalZoomSlider.Minimum = _vm.VerticalZoomMinimum;
            _verticalZoomSlider.Maximum = _vm.VerticalZoomMaximum;

            // Each timer fires once per start: its Tick stops the timer first and then scrolls to
            // the most recently stored target, so repeated drag updates within the 100 ms wait
            // only move the target.
            _timerHorizontalAutoScrollWait.Interval = TimeSpan.FromMilliseconds(_delayAutoScroll);
            _timerHorizontalAutoScrollWait.Tick += (s, e) =>
            {
                _timerHorizontalAutoScrollWait.Stop();
                ScrollToHorizontalOffset(_posHorizontalAutoScroll);
            };

            _timerVerticalAutoScrollWait.Interval = TimeSpan.FromMilliseconds(_delayAutoScroll);
            _timerVerticalAutoScrollWait.Tick += (s, e) =>
            {
                _timerVerticalAutoScrollWait.Stop();
                ScrollToVerticalOffset(_posVerticalAutoScroll);
            };
        }

        /// <summary>
        /// ズームスライダーズーム（イン・アウト）ボタン押された
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void ZoomSliderZoomInOutButtonClick(object sender, RoutedEventArgs args)
        {
            // One handler serves all four repeat buttons, told apart by Name, which has to equal
            // the PART_ name. Each press moves the slider by the view model's step, clamped to the
            // slider range: value 1.0, HorizontalZoomOffset 0.25 and Maximum 1.1 give 1.1.
            // Changing Value raises ValueChanged, so the re-scroll happens in the slider handlers,
            // not here. A held RepeatButton keeps raising Click, so holding it keeps stepping.
            RepeatButton rb = sender as RepeatButton;
            if (rb == null)
            {
                return;
            }

            IsEnableAutoScroll = true;

            if (rb.Name == _namePartHorizontalZoomSliderZoomInButton)
            {
                //水平ズームスライダーズームインボタン

                double value = _horizontalZoomSlider.Value;
                double max = _horizontalZoomSlider.Maximum;
                value += _vm.HorizontalZoomOffset;
                value = value > max ? max : value;
                _horizontalZoomSlider.Value = value;
            }
            else if (rb.Name == _namePartHorizontalZoomSliderZoomOutButton)
            {
                //水平ズームスライダーズームアウトボタン

                double value = _horizontalZoomSlider.Value;
                double min = _horizontalZoomSlider.Minimum;
                // Zoom out subtracts the step and stops at the slider's Minimum.
                value -= _vm.HorizontalZoomOffset;
                value = value < min ? min : value;
                _horizontalZoomSlider.Value = value;
            }
            else if (rb.Name == _namePartVerticalZoomSliderZoomInButton)
            {
                //垂直ズームスライダーズームインボタン

                double value = _verticalZoomSlider.Value;
                double max = _verticalZoomSlider.Maximum;
                value += _vm.VerticalZoomOffset;
                value = value > max ? max : value;
                _verticalZoomSlider.Value = value;
            }
            else if (rb.Name == _namePartVerticalZoomSliderZoomOutButton)
            {
                //垂直ズームスライダーズームアウトボタン

                double value = _verticalZoomSlider.Value;
                double min = _verticalZoomSlider.Minimum;
                value -= _vm.VerticalZoomOffset;
                value = value < min ? min : value;
                _verticalZoomSlider.Value = value;
            }
        }

        /// <summary>
        /// 水平ズームスライダV値変更
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void HorizontalZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            IsEnableAutoScroll = true;

            // The reference point is viewport-relative: the middle of the viewport by default, or
            // HorizontalZoomCenter, a content X supplied by the view model, minus the current
            // offset.
            double center;
            if (_vm.HorizontalZoomCenter == null)
            {
                center = ViewportWidth / 2;
            }
            else
            {
                center = (double)_vm.HorizontalZoomCenter - HorizontalOffset;
            }

            // With an old value of 0 the formula would divide by zero, so the first change away
            // from 0 leaves the offset alone. Otherwise the content point under the reference is
            // scaled and placed at the viewport's middle. Example: offset 1000, viewport 800, no
            // center (so 400), zoom 1 to 2 gives (1400 / 1 * 2) - 400 = 2400. Content point 1400,
            // now at 2800, lands in the middle of the viewport.
            if (args.OldValue != 0)
            {
                // スクロール位置 = (現在のスクロール位置 + 基準位置) / 以前のズーム値 * 変更後のズーム値 - 表示エリアの大きさ / 2

                double o = ((HorizontalOffset + center) / args.OldValue * args.NewValue) - (ViewportWidth / 2);
                ScrollToHorizontalOffset(o);
            }

            // The center is used up here: later changes, such as a button press, fall back to the
            // viewport middle unless the view model sets it again.
            _vm.HorizontalZoomCenter = null;
        }

        /// <summary>
        /// 垂直ズームスライダー値変更
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="args">イベント引数</param>
        private void VerticalZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            IsEnableAutoScroll = true;
            // Vertically, VerticalZoomCenter is used as a viewport-relative position as it stands,
            // and the point there keeps its place instead of moving to the middle. Example: offset
            // 300, viewport 400 with no center (so 200), zoom 1 to 1.5 gives 1.5 * 500 / 1 - 200 =
            // 550. Content point 500, now at 750, stays at 200 in the viewport.
            // VerticalScrollAfterZoom from the view model is then added to the offset.
            double center = _vm.VerticalZoomCenter == null ? ViewportHeight / 2 : ((double)_vm.VerticalZoomCenter);

            if (args.OldValue != 0)
            {
                // スクロール位置 = (現在のスクロール位置 + 基準位置) / 以前のズーム値 * 変更後のズーム値 - 基準位置

                double tmp = VerticalOffset + center;
                double o = (args.NewValue * tmp / args.OldValue) - center;
                ScrollToVerticalOffset(o + _vm.VerticalScrollAfterZoom);
            }
        }

        /// <summary>
        /// スライダー最小値設定（水平）
        /// </summary>
        /// <param name="min">最小値</param>
        public void SetHorizontalSliderMinimum(double min)
        {
            // 小さすぎると、スクロールバーのつまみが非常に小さくなって操作不能になる。
            const double minThreshold = 0.1;

            // Values under 0.1 are ignored and the previous minimum stays; they are not raised to
            // 0.1. For example, 0.05 changes nothing, while 0.2 becomes the new minimum. This
            // needs the template to have been applied, because it writes to the slider field.
            if (min < minThreshold)
            {
                return;
            }

            _horizontalZoomSlider.Minimum = min;
        }

        /// <summary>
        /// ドラッグ位置で水平依存関係プロパティ変更
        /// </summary>
        /// <param name="args"></param>
        private void HorizontalDragScrollPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // pos is a content X. Past the right edge, the target offset puts pos on the right
            // edge: offset 0, viewport 800 and pos 850 give 50. Past the left edge, the target
            // puts pos on the left edge. The timer is started only when idle, so a stream of
            // updates does not keep postponing it. A position back inside the viewport cancels any
            // pending scroll.
            double pos = (double)args.NewValue;
            if (HorizontalOffset + ViewportWidth < pos)
            {
                //右端はみだし時

                _posHorizontalAutoScroll = pos - ViewportWidth;
                if (!_timerHorizontalAutoScrollWait.IsEnabled)
                {
                    _timerHorizontalAutoScrollWait.Start();
                }
            }
            else if (pos < HorizontalOffset)
            {
                //左端はみだし時

                _posHorizontalAutoScroll = pos;
                if (!_timerHorizontalAutoScrollWait.IsEnabled)
                {
                    _timerHorizontalAutoScrollWait.Start();
                }
            }
            else
            {
                _timerHorizontalAutoScrollWait.Stop();
            }
        }

        /// <summary>
        /// ドラッグ位置で垂直依存関係プロパティ変更
        /// </summary>
        /// <param name="args"></param>
        private void VerticalDragScrollPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Vertical counterpart: past the bottom, the target puts pos on the bottom edge; above
            // the top, it puts pos on the top edge; inside the viewport, any pending scroll is
            // cancelled.
            double pos = (double)args.NewValue;
            if (VerticalOffset + ViewportHeight < pos)
            {
                //下端はみだし時

                _posVerticalAutoScroll = pos - ViewportHeight;
                if (!_timerVerticalAutoScrollWait.IsEnabled)
                {
                    _timerVerticalAutoScrollWait.Start();
                }
            }
            else if (pos < VerticalOffset)
            {
                //上端はみだし時

                _posVerticalAutoScroll = pos;
                if (!_timerVerticalAutoScrollWait.IsEnabled)
                {
                    _timerVerticalAutoScrollWait.Start();
                }
            }
            else
            {
                _timerVerticalAutoScrollWait.Stop();
            }
        }

        /// <summary>
        /// 再生位置依存関係プロパティ変更
        /// </summary>
        /// <param name="args">引数</param>
        private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Before the template has been applied there is no view model to read the mode or
            // scale from, so positions are ignored.
            if (_vm == null)
            {
                return;
            }

            if (_vm.AutoScrollMode != AutoScrollMode.On)
            {
                return;
            }

            // The tick position is turned into pixels with WidthPerTick, e.g. tick 1920 at 0.05
            // pixels per tick is 96. The view jumps only when that X falls outside the viewport,
            // and the jump puts the play position on the left edge; while it stays inside, nothing
            // scrolls.
            double pos = (int)(VSMAbsTick)args.NewValue * _vm.WidthPerTick;
            if (pos < HorizontalOffset || HorizontalOffset + ViewportWidth < pos)
            {
                ScrollToHorizontalOffset(pos);
            }

            return;
        }
    }
}
