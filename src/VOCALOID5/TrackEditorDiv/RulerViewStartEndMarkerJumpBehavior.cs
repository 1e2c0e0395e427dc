/*
 * Finishes the Ctrl or Alt click set up by the idle behavior. On a left press in
 * StartEndMarkerJump mode, the pointer's tick and the start-or-end flag go to the sequence's
 * CalcLoopRange. The result is stored only if it differs from the current range. Looping is then
 * switched on or off depending on whether the range is empty, and the mode returns to Idle.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
  /// <summary>
  /// ルーラクリック時の繰返しマーカー直接指定検出Behavior
  /// </summary>
  public class RulerViewStartEndMarkerJumpBehavior : RulerViewBehaviorBase {
    protected override void OnAttached() {
      base.OnAttached();

      // Behavior は複数付加する
      // → マウスキャプチャ中の MouseUpを扱うには
      // Attachedイベント内には、Viewにイベントハンドラを設定する
      this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
      this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
    }

    protected override void OnDetaching() {
      base.OnDetaching();

      this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
      this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
    }

    private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args) {
      if (_s_Mode != BehaviorMode.StartEndMarkerJump) {
        return;
      }

      MainViewModel? mvm = (System.Windows.Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
      // With no main view model, the gesture is cancelled rather than left in this mode with the
      // mouse captured.
      if (mvm == null)  {
        _s_Mode = BehaviorMode.Idle;
        this.AssociatedObject.ReleaseMouseCapture();
        return;
      }

      // ↓マウスカーソルの位置は、現在のビュー範囲と矩形描画領域内の位置から、
      // 　原点基準のタイムラインの位置を返す
      System.Windows.Point ptNow = args.GetPosition(this.AssociatedObject);
      int tick = _vm.CalcViewPositionToTick(ptNow.X, false);
      VSMLoopRange newLoopRange = mvm.Sequence.CalcLoopRange(_s_isStartMarker, tick);
      if (mvm.Sequence.LoopRange.TickBegin != newLoopRange.TickBegin ||
          mvm.Sequence.LoopRange.TickEnd != newLoopRange.TickEnd) {
        mvm.SetLoopRange(newLoopRange);
      }

      // ループレンジがゼロの場合はIsLoopもfalseとする
      bool isLoopOn = ((mvm!.Sequence.LoopRange.TickBegin == mvm!.Sequence.LoopRange.TickEnd) ? false : true);
      if (mvm.Sequence.IsLoopOn != isLoopOn) {
        mvm.Sequence.IsLoopOn = isLoopOn;
        mvm.IsRepeatPlayback = isLoopOn;
        App.AudioEngine.LoopEnabled = isLoopOn;
        // The markers are refreshed here only when the loop flag changed.
        mvm.UpdateViewModel?.Invoke(UpdateViewModelKind.RepeatMarker, null);
      }

      _s_Mode = BehaviorMode.Idle;
      this.AssociatedObject.ReleaseMouseCapture();
    }

    private void OnLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs args) {
      if (_s_Mode != BehaviorMode.StartEndMarkerJump) {
        return;
      }

      _s_Mode = BehaviorMode.Idle;
    }
  }
}
