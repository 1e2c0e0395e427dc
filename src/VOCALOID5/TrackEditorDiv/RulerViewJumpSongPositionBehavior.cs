/*
 * Completes a song position jump. In SongPositionJump mode, a left or right press converts the
 * pointer's x on the canvas grid to a tick. It then moves the song position and the engine's
 * current time there and scrolls the musical editor to follow. Afterwards it returns to Idle and
 * releases capture; while recording, only that last step happens.
 */
using System;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
  /// <summary>
  /// ルーラクリック時の再生位置ジャンプ指示検出Behavior
  /// </summary>
  public class RulerViewJumpSongPositionBehavior : RulerViewBehaviorBase {
    protected override void OnAttached() {
      base.OnAttached();

      // Behaviorは複数付加する
      // → IsMouseCaptured=trueで捕捉したMouseUpを扱うには
      // Attachedイベントは、Viewにイベントハンドラを設定する
      this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
      this.AssociatedObject.MouseRightButtonDown  += OnMouseRightButtonDown;
      this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
    }

    protected override void OnDetaching() {
      base.OnDetaching();

      this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
      this.AssociatedObject.MouseRightButtonDown  -= OnMouseRightButtonDown;
      this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
    }

    private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args) {
      if (_s_Mode != BehaviorMode.SongPositionJump) {
        return;
      }

      if (!_vm.IsRecording) {
        var canvasGrid = this.AssociatedObject.xCanvasGrid;
        var ptMouse = args.GetPosition(canvasGrid);
        // Negative ticks are clamped to zero; x is measured on xCanvasGrid, not on the ruler
        // itself.
        var tick = (VSMAbsTick)Math.Max(0, _vm.CalcViewPositionToTick(ptMouse.X, false));
        _vm.SongPosition = tick;
        // Milliseconds from tick zero are divided by 1000 to set the engine time, e.g. 1500 ms
        // becomes 1.5.
        var vstime = _vm.Sequence.GetMillisecFromTick(VSMAbsTick.Zero, tick);
        App.AudioEngine.CurrentTime = vstime / 1000.0;

        var mainViewModel = (System.Windows.Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext as Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv.MusicalEditorViewModel;
        mainViewModel?.HorizontalScrollWithSongPosition();
      }

      // The mode is reset before capture is released, so the LostMouseCapture handler sees a
      // different mode and does nothing.
      _s_Mode = BehaviorMode.Idle;
      this.AssociatedObject.ReleaseMouseCapture();
    }

    /// <summary>
    /// Same as the left press, so a jump started by a right press also finishes here.
    /// </summary>
    private void OnMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args) {
      if (_s_Mode != BehaviorMode.SongPositionJump) {
        return;
      }

      if (!_vm.IsRecording) {
        var canvasGrid = this.AssociatedObject.xCanvasGrid;
        var ptMouse = args.GetPosition(canvasGrid);
        var tick = (VSMAbsTick)Math.Max(0, _vm.CalcViewPositionToTick(ptMouse.X, false));
        _vm.SongPosition = tick;
        var vstime = _vm.Sequence.GetMillisecFromTick(VSMAbsTick.Zero, tick);
        App.AudioEngine.CurrentTime = vstime / 1000.0;

        var mainViewModel = (System.Windows.Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext as Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv.MusicalEditorViewModel;
        mainViewModel?.HorizontalScrollWithSongPosition();
      }

      _s_Mode = BehaviorMode.Idle;
      this.AssociatedObject.ReleaseMouseCapture();
    }

    /// <summary>
    /// Covers capture lost some other way, such as Escape in the idle behavior, by returning to
    /// Idle without moving.
    /// </summary>
    private void OnLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs args) {
      if (_s_Mode != BehaviorMode.SongPositionJump) {
        return;
      }

      _s_Mode = BehaviorMode.Idle;
    }
  }
}
