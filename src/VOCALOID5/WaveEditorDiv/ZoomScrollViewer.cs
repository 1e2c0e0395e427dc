/*
 * A scroll viewer for the wave editor whose template supplies a horizontal zoom slider and two
 * repeat buttons that step it. OnApplyTemplate finds those parts, moves event handlers from any
 * previous template's controls to the new ones, and sets the slider's range from the view model in
 * DataContext. When the slider moves, the view re-scrolls so that an anchor point stays fixed
 * during zoom, and SliderHorizontalZoom changes are pushed into the view model's canvas zoom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Media.Media3D;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv
{
    [TemplatePart(Name = "PART_HorizontalZoomSlider", Type = typeof(Slider))]
    [TemplatePart(Name = "PART_HorizontalZoomSliderZoomInButton", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_HorizontalZoomSliderZoomOutButton", Type = typeof(RepeatButton))]
    internal class ZoomScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Its change callback copies the value into the view model's ViewCanvasHorizontalZoom.
        /// </summary>
        public static readonly DependencyProperty SliderHorizontalZoomProperty = DependencyProperty.Register("SliderHorizontalZoom", typeof(double), typeof(ZoomScrollViewer), new PropertyMetadata(0.0, (d, e) => (d as ZoomScrollViewer).SliderHorizontalZoomPropertyChanged(e)));

        const double _delayAutoScroll = 100.0;

        private const string _namePartHorizontalZoomSlider = "PART_HorizontalZoomSlider";
        private const string _namePartHorizontalZoomSliderZoomInButton = "PART_HorizontalZoomSliderZoomInButton";
        private const string _namePartHorizontalZoomSliderZoomOutButton = "PART_HorizontalZoomSliderZoomOutButton";
        private Slider _horizontalZoomSlider = null;
        private RepeatButton _horizontalZoomSliderZoomInButton = null;
        private RepeatButton _horizontalZoomSliderZoomOutButton = null;

        protected WaveEditorViewModel _vm = null;

        #region 依存プロパティ
        public double SliderHorizontalZoom
        {
            get { return (double)GetValue(SliderHorizontalZoomProperty); }
            set { SetValue(SliderHorizontalZoomProperty, value); }
        }
        #endregion 依存プロパティ

        #region コンストラクタ
        static ZoomScrollViewer()
        {
            // Sets the default style key to this type, so that a style targeting ZoomScrollViewer
            // supplies the template with the named parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(typeof(ZoomScrollViewer)));
        }
        #endregion コンストラクタ

        #region オーバーライドされたメソッド
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // テンプレート適用変更前のRepeatButtonコントロールの参照を開放
            if (_horizontalZoomSliderZoomInButton != null)
            {
                // Handlers are first removed from the previous template's parts, so re-templating
                // neither keeps old controls attached nor handles events twice.
                _horizontalZoomSliderZoomInButton.Click -= ZoomSliderZoomInOutButtonClick;
            }

            // テンプレート適用変更前のRepeatButtonコントロールの参照を開放
            if (_horizontalZoomSliderZoomOutButton != null)
            {
                _horizontalZoomSliderZoomOutButton.Click -= ZoomSliderZoomInOutButtonClick;
            }

            if (_horizontalZoomSlider != null)
            {
                _horizontalZoomSlider.ValueChanged -= HorizontalZoomSliderValueChanged;
            }
            
            // コントロールの参照を取得
            String message = "Templateにコントロールが定義されていない";
            // Each part is found by the name declared in its TemplatePart attribute, and the
            // message goes to CastWithNullCheck for a part that is missing.
            this._horizontalZoomSlider = Convenient.CastWithNullCheck<Slider>(GetTemplateChild(_namePartHorizontalZoomSlider), message);
            this._horizontalZoomSliderZoomInButton = Convenient.CastWithNullCheck<RepeatButton>(GetTemplateChild(_namePartHorizontalZoomSliderZoomInButton), message);
            this._horizontalZoomSliderZoomOutButton = Convenient.CastWithNullCheck<RepeatButton>(GetTemplateChild(_namePartHorizontalZoomSliderZoomOutButton), message);

            // コントロールにイベントハンドラを割り当てる
            _horizontalZoomSliderZoomInButton.Click += ZoomSliderZoomInOutButtonClick;
            _horizontalZoomSliderZoomOutButton.Click += ZoomSliderZoomInOutButtonClick;
            _horizontalZoomSlider.ValueChanged += HorizontalZoomSliderValueChanged;

            // コンテキストを取得
            _vm = DataContext as WaveEditorViewModel;

            _horizontalZoomSlider.Minimum = _vm.HorizontalZoomMinimum;
            _horizontalZoomSlider.Maximum = _vm.HorizontalZoomMaximum;
            // Each button click moves the slider by one, which matches SmallChange.
            _horizontalZoomSlider.SmallChange = 1;
            // A trigger action runs on every ValueChanged of the slider, in addition to the
            // handler attached above.
            Interaction.GetTriggers(_horizontalZoomSlider).Add(new System.Windows.Interactivity.EventTrigger { EventName = "ValueChanged", Actions = { new WaveEditorHorizontalSliderTriggerAction() } });
        }
        #endregion オーバーライドされたメソッド

        #region 水平方向拡大スライダー
        // ズームイン・ズームアウトボタン
        private void ZoomSliderZoomInOutButtonClick(object sender, RoutedEventArgs args)
        {
            RepeatButton button = sender as RepeatButton;
            if (button == null) { return; }

            // Both buttons share one handler and are told apart by Name, which equals the template
            // part name because the parts are found by that name.
            if (button.Name == _namePartHorizontalZoomSliderZoomInButton)
            {
                // Steps up by one and clamps to Maximum; the zoom-out branch does the same in
                // reverse, clamping to Minimum.
                double value = _horizontalZoomSlider.Value + 1;
                double maximum = _horizontalZoomSlider.Maximum;
                value = (value > maximum) ? maximum : value;
                _horizontalZoomSlider.Value = value;
            }
            else if (button.Name == _namePartHorizontalZoomSliderZoomOutButton)
            {
                double value = _horizontalZoomSlider.Value - 1;
                double minimum = _horizontalZoomSlider.Minimum;
                value = (value < minimum) ? minimum : value;
                _horizontalZoomSlider.Value = value;
            }
        }

        // 水平方向の拡大率の変更時にスクロール位置を調整する
        private void HorizontalZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            // The anchor is the view model's HorizontalZoomCenter when it is set, and otherwise
            // the middle of the viewport, measured in pixels from the viewport's left edge.
            double center = (_vm.HorizontalZoomCenter != null) ? (double)_vm.HorizontalZoomCenter : this.ViewportWidth / 2.0;
            // An old value of 0 would divide by zero, so in that case no scroll happens.
            if (args.OldValue != 0.0)
            {
                var locationEvent = this.HorizontalOffset + center;
                // Scaling the anchor's content position by new over old zoom and then subtracting
                // the anchor keeps that point in place: offset 200, anchor 300 and zoom 2 to 4
                // give 500, then 1000, then a new offset of 700.
                var locationUpdate = args.NewValue * locationEvent / args.OldValue;
                double delta = locationUpdate - center;
                // 拡大縮小してからだと表示移動があるので表示移動後のオフセット値に拡大縮小値を加味した補正量
                this.ScrollToHorizontalOffset(delta + _vm.HorizontalScrollAfterZoom);
            }
        }

        // スライダ表示値の変更（コンボボックスの変更）に合わせて変更
        private void SliderHorizontalZoomPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Changes are ignored until OnApplyTemplate has set _vm.
            if (_vm == null) { return; }

            // 水平方向拡大率の依存プロパティ値変更
            _vm.ViewCanvasHorizontalZoom = (double)args.NewValue;
        }
        #endregion 水平方向拡大スライダー
    }

}
