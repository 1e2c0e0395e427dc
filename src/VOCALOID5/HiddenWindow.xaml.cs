/*
 * A WPF window hooks its native message loop so that timer messages carrying the audio engine's
 * ReWire idle timer ID drive the engine's ReWire idle processing.
 */
using System;
using System.Windows;
using Ralleria.VOCALOID.VOCALOID5;
using Ralleria.VOCALOID.AudioEngine;
using System.Windows.Interop;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// HiddenWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class HiddenWindow : Window
    {
        #region Public Method
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HiddenWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// The timer ID is read before the hook is added, so WndProc never compares against an
        /// unset ID; the hook can only be added here, once the window's HwndSource exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs args)
        {
            _reWireIdleTimerEventID = Ralleria.VOCALOID.AudioEngine.VEC.VECGetReWireIdleTimerID();

            base.OnSourceInitialized(args);
            (PresentationSource.FromVisual(this) as HwndSource).AddHook(new HwndSourceHook(WndProc));
        }
        #endregion

        #region Private Method
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For WM_TIMER, wParam holds the timer ID, so ticks from any other timer are ignored.
            if (msg == WM_TIMER &&
                (long)wParam == _reWireIdleTimerEventID)
            {
                Ralleria.VOCALOID.AudioEngine.VEC.VECReWireOnIdle();
            }

            // Returning zero and leaving handled false passes every message, including matched
            // ticks, on to normal processing.
            return IntPtr.Zero;
        }
        #endregion

        #region Private Variables
        private const int WM_TIMER = 0x0113;

        private long _reWireIdleTimerEventID;
        #endregion
    }
}
