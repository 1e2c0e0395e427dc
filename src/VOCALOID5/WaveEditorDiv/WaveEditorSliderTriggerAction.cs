/*
 * Delays horizontal zoom slider changes: each invocation flags a horizontal zoom and restarts a
 * shared 600 ms timer, and only when the timer fires is the slider zoom copied to the drawing zoom
 * and the views told to redraw. Slider moves at 0, 200 and 400 ms give one update near 1000 ms.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Windows.Interactivity;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv
{
    public abstract class WaveEditorSliderTriggerActionBase : TriggerAction<Slider>
    {
        [Flags]
        protected enum ZoomSliderFlagEnum : System.UInt16
        {
            Null = 0,                           // 初期値
            HorizontalZoomed = (1 << 0),
        }

        protected static ZoomSliderFlagEnum _s_ZoomSliderFlags;
        /// <summary>
        /// Static, so all actions share one timer and flag set; each constructor replaces the timer
        /// and clears the flags, and the tick handler uses the _vm of the instance that created the
        /// current timer.
        /// </summary>
        protected static DispatcherTimer _s_DispatcherTimer;

        protected WaveEditorViewModel _vm = null;

        public WaveEditorSliderTriggerActionBase()
        {
            _s_DispatcherTimer = new DispatcherTimer(DispatcherPriority.Background);
            _s_DispatcherTimer.Interval = TimeSpan.FromMilliseconds(600);
            _s_DispatcherTimer.Tick += OnDispatcherTimerTick;

            _s_ZoomSliderFlags = ZoomSliderFlagEnum.Null;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            Slider slider = Convenient.CastWithNullCheck<Slider>(base.AssociatedObject, "アタッチされたUIオブジェクトがスライダーではない");
            _vm = Convenient.CastWithNullCheck<WaveEditorViewModel>(slider.DataContext, "スライダーのDataContextにWaveEditorVMが設定されていない");
        }

        void OnDispatcherTimerTick(object sender, EventArgs args)
        {
            // Redraws only if a zoom was flagged and the value really changed; flags are cleared
            // and the timer stopped either way.
            bool isDrawHorizontalZoomChanged = !((_vm.ViewDrawHorizontalZoom == _vm.SliderHorizontalZoom));
            if (((_s_ZoomSliderFlags & ZoomSliderFlagEnum.HorizontalZoomed) != 0) && isDrawHorizontalZoomChanged)
            {
                _vm.ViewDrawHorizontalZoom = _vm.SliderHorizontalZoom;
                _vm.DoUpdateView(
                    this,
                    UpdateViewTypeFlag.HorizontalZoomed);
            }

            _s_ZoomSliderFlags = ZoomSliderFlagEnum.Null;
            _s_DispatcherTimer.Stop();
        }
    }

    class WaveEditorHorizontalSliderTriggerAction : WaveEditorSliderTriggerActionBase
    {
        protected override void Invoke(object o)
        {
            _s_ZoomSliderFlags |= ZoomSliderFlagEnum.HorizontalZoomed;
            _s_DispatcherTimer.Stop();
            _s_DispatcherTimer.Start();
        }
    }
}
