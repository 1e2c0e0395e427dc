/*
 * Drags a repeat marker once the wait behavior has set the mode to StartEndMarkerMove. Each mouse
 * move recomputes the loop range from the pointer tick and tracks which end actually changed. It
 * also feeds x to the view model's HorizontalDragScroll. Releasing the left button settles the
 * loop on/off state and returns to Idle.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
  /// <summary>
  /// ルーラドラッグ時の繰返しマーカー位置変更Behavior
  /// </summary>
  public class RulerViewStartEndMarkerMoveBehavior : RulerViewBehaviorBase {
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
      if (_s_Mode != BehaviorMode.StartEndMarkerMove) {
        return;
      }

      MainViewModel? mvm = System.Windows.Application.Current?.MainWindow?.DataContext as MainViewModel;
      // Losing the main view model aborts the drag, restoring the cursor and releasing capture.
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
      VSMLoopRange newLoopRange = mvm.Sequence.CalcLoopRange(_s_isStartMarker, tick);
      // Begin is checked first, so a change to both ends counts as the start moving; an unchanged
      // range skips the update and keeps the flag.
      if (mvm.Sequence.LoopRange.TickBegin != newLoopRange.TickBegin ||
          mvm.Sequence.LoopRange.TickEnd != newLoopRange.TickEnd) {
        // 各マーカーがx方向に移動中(変化した)ときに、終点マーカーが始点マーカーの前に移動したとき、
        // または始点マーカーが終点マーカーの後に移動したとき、移動中の青色のマーカーのtickと上、
        // 青色以外のtickの値が変化すると移動中の青色のマーカーが始点または終点の固定されたマーカーと交差するときは、
        // 移動状態になっている青色のマーカーをそのまま移動中のマーカーにする
        if (newLoopRange.TickBegin != mvm.Sequence.LoopRange.TickBegin) {
          _s_isStartMarker = true; // 始点を移動中
        } else if (newLoopRange.TickEnd != mvm.Sequence.LoopRange.TickEnd) {
          _s_isStartMarker = false; // 終点を移動中
        }
        mvm.SetLoopRange(newLoopRange);
      }

      // Passed on every move in this mode, whether or not the range changed.
      _vm.HorizontalDragScroll = ptNow.X;
    }

    private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs args) {
      if (_s_Mode != BehaviorMode.StartEndMarkerMove) {
        return;
      }

      // ループレンジがゼロの場合はIsLoopもfalseとする
      bool isLoopOn = ((this._vm.Sequence.LoopRange.TickBegin == this._vm.Sequence.LoopRange.TickEnd) ? false : true);
      if (this._vm.Sequence.IsLoopOn != isLoopOn) {
        this._vm.Sequence.IsLoopOn = isLoopOn;
        this._vm.IsRepeatPlayback = isLoopOn;
        App.AudioEngine.LoopEnabled = isLoopOn;
        this._vm.UpdateViewModel?.Invoke(UpdateViewModelKind.RepeatMarker, null);
      }

      // The mode is reset before capture is released, so OnLostMouseCapture finds another mode and
      // returns.
      _s_Mode = BehaviorMode.Idle;
      this.AssociatedObject.Cursor = null;
      this.AssociatedObject.ReleaseMouseCapture();
    }

    /// <summary>
    /// Capture lost without a release, e.g. through Escape, keeps the dragged range but skips the
    /// loop on/off update.
    /// </summary>
    private void OnLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs args) {
      if (_s_Mode != BehaviorMode.StartEndMarkerMove) {
        return;
      }

      _s_Mode = BehaviorMode.Idle;
      this.AssociatedObject.Cursor = null;
    }
  }
}
