/*
 * Waits after a press on a repeat marker. The first mouse move in StartEndMarkerMoveWait mode
 * applies the pointer's loop range, sets the hand cursor and switches the mode to hand over to the
 * move behavior. A release without any move just returns to Idle.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
  /// <summary>
  /// ルーラクリック時の繰返しマーカー位置変更検出Behavior
  /// </summary>
  public class RulerViewStartEndMarkerMoveWaitBehavior : RulerViewBehaviorBase {
    protected override void OnAttached() {
      base.OnAttached();

      // Behavior は複数付加する
      // → マウスキャプチャ中の MouseUpを扱うには
      // Attachedイベント内には、Viewにイベントハンドラを設定する
      this.AssociatedObject.MouseMove += OnMouseMove;
      this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
      this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
    }

    protected override void OnDetaching() {
      base.OnDetaching();

      this.AssociatedObject.MouseMove -= OnMouseMove;
      this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
      this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
    }

    private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs args) {
      if (_s_Mode != BehaviorMode.StartEndMarkerMoveWait) {
        return;
      }

      MainViewModel? mvm = System.Windows.Application.Current?.MainWindow?.DataContext as MainViewModel;

      // Without a main view model, the gesture is dropped.
      if (mvm == null) {
        _s_Mode = BehaviorMode.Idle;
        this.AssociatedObject.Cursor = null;
        this.AssociatedObject.ReleaseMouseCapture();
        return;
      }

      // ↓マウスカーソルの位置は、現在のビュー範囲と矩形描画領域内の位置から、
      // 　原点基準のタイムラインの位置を返す
      System.Windows.Point ptNow = args.GetPosition(this.AssociatedObject);
      int tick = _vm.CalcViewPositionToTick(ptNow.X, false);
      // Unlike in the move behavior, the range is set even when unchanged, and the flag follows
      // whichever end changed, with begin checked first.
      VSMLoopRange newLoopRange = mvm!.Sequence.CalcLoopRange(_s_isStartMarker, tick);
      if (newLoopRange.TickBegin != mvm.Sequence.LoopRange.TickBegin) {
        _s_isStartMarker = true; // 始点を移動中
      } else if (newLoopRange.TickEnd != mvm.Sequence.LoopRange.TickEnd) {
        _s_isStartMarker = false; // 終点を移動中
      }
      mvm.SetLoopRange(newLoopRange);

      this.AssociatedObject.Cursor = System.Windows.Input.Cursors.Hand;
      // From here only the move behavior reacts, including to the button release.
      _s_Mode = BehaviorMode.StartEndMarkerMove;
    }

    private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs args) {
      if (_s_Mode != BehaviorMode.StartEndMarkerMoveWait) {
        return;
      }

      // A click on a marker without moving leaves the loop range and loop state as they were.
      _s_Mode = BehaviorMode.Idle;
      this.AssociatedObject.Cursor = null;
      this.AssociatedObject.ReleaseMouseCapture();
    }

    /// <summary>
    /// Escape or another capture loss before any move ends the wait with nothing changed.
    /// </summary>
    private void OnLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs args) {
      if (_s_Mode != BehaviorMode.StartEndMarkerMoveWait) {
        return;
      }

      _s_Mode = BehaviorMode.Idle;
    }
  }
}
