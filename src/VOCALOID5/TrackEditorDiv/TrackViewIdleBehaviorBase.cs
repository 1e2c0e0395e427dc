/*
 * Shared idle-state handling for the track view, used as the base of tool-specific idle behaviors
 * such as the arrow one. ChangeCursorMouseOver hit-tests the track control under the pointer and
 * picks a cursor for empty area, a part edge, a part body or a breakpoint; the arrow behavior
 * calls it from its MouseMove handler. The handlers here, each active only while Mode is Idle,
 * clear the part-divide line and the cursor on mouse leave, switch auto scroll to a temporary off
 * state on a left press during playback, and on a right press select the clicked part or
 * breakpoint unless it is already selected.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// TrackViewControlのIdle状態(編集モードに依存しない)時の基底動作クラスです。
    /// </summary>
    public class TrackViewIdleBehaviorBase : TrackViewBehaviorBase
    {
        #region マウスカーソル変更
        /// <summary>
        /// Each branch converts the point into that control's grid coordinates before searching.
        /// Empty area gets _s_DefaultCursor, a part edge gets SizeWE and a part body gets Hand.
        /// </summary>
        protected void ChangeCursorMouseOver(MouseEventArgs args)
        {
            Point mousePos = args.GetPosition(AssociatedObject);
            TrackControlLaneControlBase trackControl = AssociatedObject.FindTrackControl(mousePos).TrackControl;
            if (trackControl is MIDITrackControl)
            {
                MIDITrackControl ctrl = (trackControl as MIDITrackControl);
                mousePos = args.GetPosition(ctrl.xCanvasGrid);
                MIDITrackControl.FindPartArgs findPartArgs = ctrl.FindPart(mousePos, true);
                //カーソルが移動したエリアがパートエリアか
                if (findPartArgs.UIPart == null)
                {
                    // _s_DefaultCursor is static and shared; the arrow behavior sets it to null,
                    // which leaves the control's own cursor unset.
                    AssociatedObject.Cursor = TrackViewBehaviorBase._s_DefaultCursor;
                }
                else if (findPartArgs.IsEdgeLeft || findPartArgs.IsEdgeRight)
                {
                    // Either edge gives the same resize cursor; left and right are told apart only
                    // when a press is handled.
                    AssociatedObject.Cursor = Cursors.SizeWE;
                }
                else
                {
                    AssociatedObject.Cursor = Cursors.Hand;
                }
            }
            else if (trackControl is AudioTrackControl)
            {
                AudioTrackControl ctrl = (trackControl as AudioTrackControl);
                mousePos = args.GetPosition(ctrl.xCanvasGrid);
                AudioTrackControl.FindPartArgs findPartArgs = ctrl.FindPart(mousePos, true);
                //カーソルが移動したエリアがパートエリアか
                if (findPartArgs.UIPart == null)
                {
                    AssociatedObject.Cursor = TrackViewBehaviorBase._s_DefaultCursor;
                }
                else if (findPartArgs.IsEdgeLeft || findPartArgs.IsEdgeRight)
                {
                    AssociatedObject.Cursor = Cursors.SizeWE;
                }
                else
                {
                    AssociatedObject.Cursor = Cursors.Hand;
                }
            }
            else if (trackControl is LaneControlBase)
            {
                var ctrl = trackControl as LaneControlBase;
                mousePos = args.GetPosition(ctrl.CanvasGrid);
                UIBreakPoint findUIBreakPoint = ctrl.FindUIBreakPoint(mousePos);
                //カーソルが移動したエリアがブレークポイントのエリアかにより
                if (findUIBreakPoint == null)
                {
                    AssociatedObject.Cursor = TrackViewBehaviorBase._s_DefaultCursor;
                }
                else
                {
                    // On a breakpoint the cursor follows the current editor mode: Hand for Arrow,
                    // the pencil cursor for Pencil, and none for any other mode.
                    switch (_vm.EditorMode.Mode)
                    {
                        case EditMode.Arrow:
                            AssociatedObject.Cursor = Cursors.Hand;
                            break;
                        case EditMode.Pencil:
                            AssociatedObject.Cursor = VocCursors.Pencil;
                            break;
                        default:
                            AssociatedObject.Cursor = null;
                            break;
                    }
                }
            }
            else
            {
                // No track control under the pointer, including a null result, gives the default
                // cursor.
                AssociatedObject.Cursor = TrackViewBehaviorBase._s_DefaultCursor;
            }
        }
        #endregion

        #region 初期化処理
        /// <summary>
        /// 初期化処理
        /// </summary>
        protected override void OnAttached()
		{
			// Because derived behaviors call this first, these handlers are subscribed before
			// theirs.
			base.OnAttached();
            AssociatedObject.MouseLeave += OnMouseLeave;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        protected override void OnDetaching()
		{
			base.OnDetaching();
            AssociatedObject.MouseLeave -= OnMouseLeave;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
        }
        #endregion

        #region イベント処理
        /// <summary>
        /// マウスがコントロール外に移動した時のイベント処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">オリジナルイベント引数</param>
        private void OnMouseLeave(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

            //ドラッグ中のメニューが表示された時にOnMouseLeaveで処理をキャンセルしている場合があるのでそれを回避
            AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
            // A null cursor lets the control fall back to its inherited cursor once the pointer
            // has left.
            AssociatedObject.Cursor = null;
        }

        /// <summary>
        /// マウス左ボタン押下処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">オリジナルイベント引数</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

			// The view model is read from DataContext here instead of _vm; a control without a
			// TrackEditorViewModel does nothing.
			TrackEditorViewModel vm = AssociatedObject.DataContext as TrackEditorViewModel;
			if (vm == null)
			{
				return;
			}

			// Only during playback that is not recording, with auto scroll fully On, is the main
			// window's view model set to TemporaryOff; when auto scroll is in any other mode
			// nothing changes. The event is not marked handled, so the derived class's handler
			// still runs.
			if (App.AudioEngine.IsPlaying == true && vm.IsRecording == false
				&& vm.AutoScrollMode == AutoScrollMode.On)
			{
				MainWindow mw = Application.Current?.MainWindow as MainWindow;
				if (mw != null)
				{
					MainViewModel mvm = mw.DataContext as MainViewModel;
					if (mvm != null)
					{
						mvm.AutoScrollMode = AutoScrollMode.TemporaryOff;
					}
				}
			}
		}

        /// <summary>
        /// マウス右ボタン押下処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">オリジナルイベント引数</param>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            // A right press never captures the mouse or changes Mode; it only adjusts the
            // selection.
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

            Point targetPoint = args.GetPosition(AssociatedObject);
            TrackControlLaneControlBase trackControl = AssociatedObject.FindTrackControl(targetPoint).TrackControl;
            if (trackControl is MIDITrackControl)
            {
                MIDITrackControl ctrl = (trackControl as MIDITrackControl);
                if (ctrl == null)
                {
                    return;
                }
                targetPoint = args.GetPosition(ctrl.xCanvasGrid);
                MIDITrackControl.FindPartArgs findPartArgs = ctrl.FindPart(targetPoint, false);
                // An already selected part leaves the whole selection as it is; an unselected one
                // becomes the only selection. Example: with parts A and B selected, right-clicking
                // A keeps both, while right-clicking C leaves only C.
                if (findPartArgs.UIPart != null && !findPartArgs.UIPart.Part.IsSelected)
                {
                    _vm.SelectAllTimeSigs(false);
                    _vm.SelectAllTempos(false);
                    _vm.SelectAllMasterVolumes(false);
                    _vm.SelectAllParts(false);
                    _vm.SelectAllTrackVolumes(false);
                    _vm.SelectAllTrackPanpots(false);
                    findPartArgs.UIPart.Part.IsSelected = true;
                    // The view model is told of the part selection change before the views are
                    // refreshed, and then the active part and track are set from a list holding
                    // only the clicked part.
                    _vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    _vm.ChangeActivePartAndTrack(new System.Collections.Generic.List<WIVSMPart>() { findPartArgs.UIPart.Part });
                }
            }
            else if (trackControl is AudioTrackControl)
            {
                AudioTrackControl ctrl = (trackControl as AudioTrackControl);
                if (ctrl == null)
                {
                    return;
                }
                targetPoint = args.GetPosition(ctrl.xCanvasGrid);
                AudioTrackControl.FindPartArgs findPartArgs = ctrl.FindPart(targetPoint, false);
                if (findPartArgs.UIPart != null && !findPartArgs.UIPart.Part.IsSelected)
                {
                    _vm.SelectAllTimeSigs(false);
                    _vm.SelectAllTempos(false);
                    _vm.SelectAllMasterVolumes(false);
                    _vm.SelectAllParts(false);
                    _vm.SelectAllTrackVolumes(false);
                    _vm.SelectAllTrackPanpots(false);
                    findPartArgs.UIPart.Part.IsSelected = true;
                    _vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    // Unlike the MIDI branch, the active part and track are set from the
                    // sequence's SelectedParts rather than from a list holding only the clicked
                    // part.
                    _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
                }
            }
            else if (trackControl is LaneControlBase)
            {
                var ctrl = trackControl as LaneControlBase;
                if (ctrl == null)
                {
                    return;
                }

                targetPoint = args.GetPosition(ctrl.CanvasGrid);
                UIBreakPoint findUIBreakPoint = ctrl.FindUIBreakPoint(targetPoint);
                // Breakpoints follow the same already-selected rule, but only the views are
                // refreshed: no view-model update or change of active part follows.
                if (findUIBreakPoint != null && !findUIBreakPoint.BreakPoint.IsSelected)
                {
                    _vm.SelectAllTimeSigs(false);
                    _vm.SelectAllTempos(false);
                    _vm.SelectAllMasterVolumes(false);
                    _vm.SelectAllParts(false);
                    _vm.SelectAllTrackVolumes(false);
                    _vm.SelectAllTrackPanpots(false);
                    findUIBreakPoint.BreakPoint.IsSelected = true;
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                }
            }
        }
        #endregion
    }
}
