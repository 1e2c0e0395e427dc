/*
 * Base class for the ruler's mouse behaviors, which are attached to a RulerView together and
 * coordinate through static fields. The shared mode decides which behavior reacts to each event.
 * The pressed point, clicked marker and start-or-end flag carry state from one behavior to the
 * next. Attaching caches the view and its track editor view model through CastWithNullCheck.
 */
using System;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
  /// <summary>
  /// ルーラのクラス
  /// </summary>
  public class RulerViewBehaviorBase : System.Windows.Interactivity.Behavior<RulerView> {
    // 共通事項(全 Behavior 個別クラス間で共用)
    protected enum BehaviorMode : UInt16 {
      Idle = 0,                         // なし
      StartEndMarkerJump,               // 繰返しマーカー直接クリック指示待ち
      StartEndMarkerMoveWait,           // 繰返しマーカー移動クリック指示待ち
      StartEndMarkerMove,               // 繰返しマーカー移動中
      SongPositionJump,                 // 再生位置移動指示待ち
    }

    // 共通事項(全 Behavior 個別クラス間で共用)
    protected static BehaviorMode _s_Mode = BehaviorMode.Idle;
    /// <summary>
    /// Set by the idle behavior when a left press captures the mouse.
    /// </summary>
    protected static System.Windows.Point _s_PtDownRulerView;
    protected static UIRepeatMarker? _s_targetMarker = null;       // クリックされた繰返しマーカー
    protected static bool _s_isStartMarker = false;       // 移動中のマーカーが始点マーカーになるのか?(true)終点マーカーになるのか?(false)
    protected RulerView _view;
    protected TrackEditorViewModel _vm;

    protected override void OnAttached() {
      base.OnAttached();

      this._view = Convenient.CastWithNullCheck<RulerView>(this.AssociatedObject, "アタッチされたViewが間違っている");
      this._vm = Convenient.CastWithNullCheck<TrackEditorViewModel>(this._view.DataContext, "ViewModelが設定されていない");
    }

    protected override void OnDetaching() {
      base.OnDetaching();

      this._view = null;
      this._vm = null;
    }
  }
}
