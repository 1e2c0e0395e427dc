/*
 * Provides the idle handling common to the parameter-control tools. A wheel turn either zooms
 * horizontally (Ctrl+Shift) or scrolls the ruler and piano roll together. Escape during a capture
 * drops the capture, and a left press only pauses auto-scroll. The wheel and press handlers act
 * only in Idle, and during playback, unless recording, both pause auto-scroll by setting the main
 * view model's mode to TemporaryOff. Subclasses call this OnAttached first, so these handlers run
 * before theirs.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class ParameterViewIdleBehaviorBase : ParameterViewBehaviorBase
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseWheel += OnMouseWheel;
            AssociatedObject.KeyDown += OnKeyDown;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseWheel -= OnMouseWheel;
            AssociatedObject.KeyDown -= OnKeyDown;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) return;

            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null) return;

            // 再生中は、オートスクロールを一時停止状態へ(録音中は一時停止しない)
            if (App.AudioEngine.IsPlaying && !vm.IsRecording() && vm.AutoScrollMode == AutoScrollMode.On)
            {
                if ((Application.Current?.MainWindow as MainWindow)?.DataContext is MainViewModel mainVm)
                    mainVm.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }

            // Zoom 処理
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                // Each wheel event steps the zoom by HorizontalZoomOffset and clamps it to the
                // range; e.g. slider 10, offset 2 and maximum 11 give Min(11, 12) = 11.
                vm.SliderHorizontalZoom = args.Delta > 0
                    ? Math.Min(vm.HorizontalZoomMaximum, vm.SliderHorizontalZoom + vm.HorizontalZoomOffset)
                    : Math.Max(vm.HorizontalZoomMinimum, vm.SliderHorizontalZoom - vm.HorizontalZoomOffset);

                // Marked handled so outer scroll viewers do not also scroll on this wheel event.
                args.Handled = true;
                return;
            }

            // スクロール処理
            if (Application.Current?.MainWindow is MainWindow window)
            {
                // The delta is subtracted from both viewers' offsets so ruler and piano roll stay
                // aligned; a forward notch of 120 moves both 120 units to the left.
                window.xMusicalEditorDiv?.xRulerViewer?.ScrollToHorizontalOffset(window.xMusicalEditorDiv.xRulerViewer.ContentHorizontalOffset - args.Delta);
                window.xMusicalEditorDiv?.xPianorollViewer?.ScrollToHorizontalOffset(window.xMusicalEditorDiv.xPianorollViewer.ContentHorizontalOffset - args.Delta);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs args)
        {
            // パラメータ編集中は、ESCキーを受け取るとマウスキャプチャ解除する
            if (AssociatedObject.IsMouseCaptured)
            {
                if (args.Key == Key.Escape)
                {
                    // Releasing capture raises LostMouseCapture, which CtrlSelect handles by
                    // returning to Idle; every key is swallowed while captured, not only Escape.
                    AssociatedObject.ReleaseMouseCapture();
                }

                // 他へ伝搬させない
                args.Handled = true;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) return;

            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null) return;

            // 再生中は、オートスクロールを一時停止状態へ(録音中は一時停止しない)
            if (App.AudioEngine.IsPlaying && !vm.IsRecording() && vm.AutoScrollMode == AutoScrollMode.On)
            {
                if ((Application.Current?.MainWindow as MainWindow)?.DataContext is MainViewModel mainVm)
                    mainVm.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }
    }
}
