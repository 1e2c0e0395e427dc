/*
 * Handles pointer and keyboard input on the track view while the arrow tool is idle, turning a
 * left press into the first step of a drag, a part edit or a breakpoint move. Attaching subscribes
 * the handlers, clears the shared default cursor and raises a synthetic MouseMove so the cursor
 * under a pointer that has not moved is recomputed at once. Mouse moves go to
 * ChangeCursorMouseOver in the base class. A left press captures the mouse, records the press in
 * the static _s_ fields shared through TrackViewBehaviorBase, may change the selection on the view
 * model, and moves Mode off Idle so that the handlers of the next state work from those fields.
 * Escape while the mouse is captured releases the capture.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// TrackViewControlのIdle状態(編集モードが矢印)時の動作クラスです。
    /// </summary>
    public class TrackViewArrowIdleBehavior : TrackViewIdleBehaviorBase
    {
        #region 初期化処理

        /// <summary>
        /// 初期化処理
        /// </summary>
        protected override void OnAttached()
		{
			// base.OnAttached runs first, so the base class's own left-button handler is
			// subscribed before the one added here and is invoked earlier, while Mode is still
			// Idle.
			base.OnAttached();
			AssociatedObject.MouseMove += OnMouseMove;
			AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.KeyDown += OnKeyDown;

            //マウスアイコンをデフォルトに
            TrackViewBehaviorBase._s_DefaultCursor = null;
            //現在位置のマウスアイコンを変更するために疑似的にマウスムーブを発生させる
            MouseEventArgs args = new MouseEventArgs(Mouse.PrimaryDevice, 0);
            // A MouseEventArgs built by hand has no routed event, and RaiseEvent throws without
            // one; with MouseMoveEvent set, the event reaches OnMouseMove and the cursor is worked
            // out for where the pointer already is.
            args.RoutedEvent = Mouse.MouseMoveEvent;
            AssociatedObject.RaiseEvent(args);
		}

        /// <summary>
        /// 終了処理
        /// </summary>
        protected override void OnDetaching()
		{
			// The base call removes the base class's handlers, and the lines below remove the
			// three added in OnAttached.
			base.OnDetaching();
			AssociatedObject.MouseMove -= OnMouseMove;
			AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.KeyDown -= OnKeyDown;

            //マウスアイコンをデフォルトに戻す
            TrackViewBehaviorBase._s_DefaultCursor = null;
        }
        #endregion

        #region イベント処理
        /// <summary>
        /// マウス移動処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">オリジナルイベント引数</param>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // Once a press has moved Mode to a drag or wait state, pointer moves belong to that
            // state and the cursor is left alone here.
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

            ChangeCursorMouseOver(args);
        }

        /// <summary>
        /// マウス左ボタン押下処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">オリジナルイベント引数</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            // Only an idle behavior starts a new gesture; a press arriving in any other state is
            // ignored.
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

            //MW上のシェイドパネルなどを使用して操作をブロックしている場合は処理を抜ける
            if (!(Application.Current?.MainWindow is MainWindow))
            {
                return;
            }

            // Capture keeps mouse events coming to this control while the pointer is dragged
            // outside it; if capture fails, nothing is recorded and Mode stays Idle.
            if (!AssociatedObject.CaptureMouse())
            {
                return;
            }

            _s_IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            _s_PtDownTrackView = args.GetPosition(AssociatedObject);
            // A zero-size rectangle at the press point, grown by _s_SizeAsobi on each side: a
            // press at (100, 50) with a size of (4, 4) gives X from 96 to 104 and Y from 46 to 54.
            _s_RectAsobiTrackView = new Rect(_s_PtDownTrackView.X, _s_PtDownTrackView.Y, 0d, 0d);
            _s_RectAsobiTrackView.Inflate(_s_SizeAsobi);
            // The same press is also kept in xGuideCanvas coordinates, since that canvas has its
            // own origin.
            _s_PtDownTrackViewGuideCanvas = args.GetPosition(AssociatedObject.xGuideCanvas);

            // Branch order matters: a control matching more than one of the tested types takes the
            // first matching branch, and a null TrackControl falls through to the final else.
            TrackControlLaneControlBase targetTrackControl = AssociatedObject.FindTrackControl(_s_PtDownTrackView).TrackControl;
            if (targetTrackControl is MIDITrackControl)
            {
                _s_TargetTrackControl = targetTrackControl;
                // Position of the clicked track within the sequence, kept alongside the control
                // for the next state.
                _s_TargetTrackIndex = _vm.Sequence.IndexOf(targetTrackControl.Track);
                MIDITrackControl ctrl = (targetTrackControl as MIDITrackControl);
                _s_TargetTrackControlCanvasGrid = ctrl.xCanvasGrid;
                _s_PtDownTrackControlCanvasGrid = args.GetPosition(ctrl.xCanvasGrid);
                // FindPart is given the point in the grid's coordinates, converted just above; its
                // result also reports whether the press was on the part's left or right edge.
                MIDITrackControl.FindPartArgs findPartArgs = ctrl.FindPart(_s_PtDownTrackControlCanvasGrid, true);
                // パートが存在しない場合は矩形選択モードになる
                if (findPartArgs.UIPart == null)
                {
                    // Ctrl keeps the current selection; otherwise every selectable kind (time
                    // signatures, tempos, master volumes, parts, track volumes, panpots) is
                    // cleared and the views are refreshed once.
                    if (!_s_IsPressedCtrlKey)
                    {
                        _vm.SelectAllTimeSigs(false);
                        _vm.SelectAllTempos(false);
                        _vm.SelectAllMasterVolumes(false);
                        _vm.SelectAllParts(false);
                        _vm.SelectAllTrackVolumes(false);
                        _vm.SelectAllTrackPanpots(false);
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    }
                    _s_TargetUIPart = null;
                    _s_IsEdgeLeft = false;
                    _s_IsEdgeRight = false;
                    _s_TargetUIBreakPoint = null;
                    // No target is kept, so the drag state has only the press point and the
                    // rectangle to work from.
                    Mode = TrackViewBehaviorBase.BehaviorMode.ArrowDragWait;
                }
                // パート検索オブジェクトが戻れば、パートまたはその付近がクリックされたことになる。
                else
                {
                    _s_TargetUIPart = findPartArgs.UIPart;
                    _s_IsEdgeLeft = findPartArgs.IsEdgeLeft;
                    _s_IsEdgeRight = findPartArgs.IsEdgeRight;
                    // The UI part takes the model part's selection flag and that value is saved in
                    // _s_OrgIsSelected; the selection itself is not changed on press, so any
                    // change is left to the next state.
                    _s_TargetUIPart.IsSelected = findPartArgs.UIPart.Part.IsSelected;
                    _s_TargetUIBreakPoint = null;
                    _s_OrgIsSelected = _s_TargetUIPart.IsSelected;
                    // The parent track of the last entry in SelectedParts is looked up only when
                    // something is selected, so _s_TargetLastTrackIndex keeps its previous value
                    // when the selection is empty.
                    if (_vm.Sequence.SelectedParts.Count > 0)
                    {
                        _s_TargetLastTrackIndex = _vm.Sequence.IndexOf(_vm.Sequence.SelectedParts[_vm.Sequence.SelectedParts.Count - 1].Parent);
                    }
                    // Any press on or near a part, edge or body alike, leads to IsDoubleClick.
                    Mode = TrackViewBehaviorBase.BehaviorMode.IsDoubleClick;
                }
            }
            else if (targetTrackControl is AudioTrackControl)
            {
                // Audio tracks go through the same steps as MIDI tracks, using AudioTrackControl's
                // own FindPart result type.
                _s_TargetTrackControl = targetTrackControl;
                _s_TargetTrackIndex = _vm.Sequence.IndexOf(targetTrackControl.Track);
                AudioTrackControl ctrl = targetTrackControl as AudioTrackControl;
                _s_TargetTrackControlCanvasGrid = ctrl.xCanvasGrid;
                _s_PtDownTrackControlCanvasGrid = args.GetPosition(ctrl.xCanvasGrid);
                AudioTrackControl.FindPartArgs findPartArgs = ctrl.FindPart(_s_PtDownTrackControlCanvasGrid, true);
                // パートが存在しない場合は矩形選択モードになる
                if (findPartArgs.UIPart == null)
                {
                    if (!_s_IsPressedCtrlKey)
                    {
                        _vm.SelectAllTimeSigs(false);
                        _vm.SelectAllTempos(false);
                        _vm.SelectAllMasterVolumes(false);
                        _vm.SelectAllParts(false);
                        _vm.SelectAllTrackVolumes(false);
                        _vm.SelectAllTrackPanpots(false);
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    }
                    _s_TargetUIPart = null;
                    _s_IsEdgeLeft = false;
                    _s_IsEdgeRight = false;
                    _s_TargetUIBreakPoint = null;
                    Mode = TrackViewBehaviorBase.BehaviorMode.ArrowDragWait;
                }
                // パート検索オブジェクトが戻れば、パートまたはその付近がクリックされたことになる。
                else
                {
                    _s_TargetUIPart = findPartArgs.UIPart;
                    _s_IsEdgeLeft = findPartArgs.IsEdgeLeft;
                    _s_IsEdgeRight = findPartArgs.IsEdgeRight;
                    _s_TargetUIPart.IsSelected = findPartArgs.UIPart.Part.IsSelected;
                    _s_TargetUIBreakPoint = null;
                    _s_OrgIsSelected = _s_TargetUIPart.IsSelected;
                    if (_vm.Sequence.SelectedParts.Count > 0)
                    {
                        _s_TargetLastTrackIndex = _vm.Sequence.IndexOf(_vm.Sequence.SelectedParts[_vm.Sequence.SelectedParts.Count - 1].Parent);
                    }
                    Mode = TrackViewBehaviorBase.BehaviorMode.IsDoubleClick;
                }
            }
            else if (targetTrackControl is LaneControlBase)
            {
                _s_TargetTrackControl = targetTrackControl;
                _s_TargetTrackIndex = _vm.Sequence.IndexOf(targetTrackControl.Track);
                var ctrl = targetTrackControl as LaneControlBase;
                _s_TargetTrackControlCanvasGrid = ctrl.CanvasGrid;
                _s_PtDownTrackControlCanvasGrid = args.GetPosition(ctrl.CanvasGrid);
                // Lane controls are searched for a breakpoint under the point instead of a part.
                UIBreakPoint findUIBreakPoint = ctrl.FindUIBreakPoint(_s_PtDownTrackControlCanvasGrid);
                // ブレークポイントが存在しない場合は矩形選択モードになる
                if (findUIBreakPoint == null)
                {
                    if (!_s_IsPressedCtrlKey)
                    {
                        _vm.SelectAllTimeSigs(false);
                        _vm.SelectAllTempos(false);
                        _vm.SelectAllMasterVolumes(false);
                        _vm.SelectAllParts(false);
                        _vm.SelectAllTrackVolumes(false);
                        _vm.SelectAllTrackPanpots(false);
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    }
                    _s_TargetUIPart = null;
                    _s_IsEdgeLeft = false;
                    _s_IsEdgeRight = false;
                    _s_TargetUIBreakPoint = null;
                    Mode = TrackViewBehaviorBase.BehaviorMode.ArrowDragWait;
                }
                // ブレークポイントが戻れば、ブレークポイントがクリックされたことになる。
                else
                {
                    WIVSMBreakPoint breakPoint = findUIBreakPoint.BreakPoint;
                    // Saved before any change below, so the next state can tell whether this press
                    // is what selected the breakpoint.
                    _s_OrgIsSelected = breakPoint.IsSelected;
                    if (!_s_IsPressedCtrlKey)
                    {
                        // An already selected breakpoint leaves the selection, including other
                        // selected items, unchanged; an unselected one replaces the selection, and
                        // the active part and track are then set from the selected parts that
                        // remain.
                        if (!breakPoint.IsSelected)
                        {
                            _vm.SelectAllTimeSigs(false);
                            _vm.SelectAllTempos(false);
                            _vm.SelectAllMasterVolumes(false);
                            _vm.SelectAllParts(false);
                            _vm.SelectAllTrackVolumes(false);
                            _vm.SelectAllTrackPanpots(false);
                            breakPoint.IsSelected = true;
                            _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                            _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
                        }
                    }
                    else
                    {
                        // With Ctrl a breakpoint is only ever added to the selection on press,
                        // never removed, and only the track volume and panpot selection views are
                        // refreshed.
                        if (!breakPoint.IsSelected)
                        {
                            breakPoint.IsSelected = true;
                        }
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelection);
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.PanpotSelection);
                    }
                    _s_TargetUIPart = null;
                    _s_IsEdgeLeft = false;
                    _s_IsEdgeRight = false;
                    _s_TargetUIBreakPoint = findUIBreakPoint;
                    // The UI flag is copied from the model after the selection change above, so
                    // both agree when BreakPointMoveWait takes over.
                    _s_TargetUIBreakPoint.IsSelected = findUIBreakPoint.BreakPoint.IsSelected;
                    Mode = TrackViewBehaviorBase.BehaviorMode.BreakPointMoveWait;
                }
            }
            else
            {
                // Press outside any track control: the same clearing as an empty area, and the
                // track target and grid are also cleared, with the index reset to 0.
                if (!_s_IsPressedCtrlKey)
                {
                    _vm.SelectAllTimeSigs(false);
                    _vm.SelectAllTempos(false);
                    _vm.SelectAllMasterVolumes(false);
                    _vm.SelectAllParts(false);
                    _vm.SelectAllTrackVolumes(false);
                    _vm.SelectAllTrackPanpots(false);
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                }
                _s_TargetTrackControl = null;
                _s_TargetTrackIndex = 0;
                _s_TargetTrackControlCanvasGrid = null;
                _s_TargetUIPart = null;
                _s_IsEdgeLeft = false;
                _s_IsEdgeRight = false;
                _s_TargetUIBreakPoint = null;
                Mode = TrackViewBehaviorBase.BehaviorMode.ArrowDragWait;
            }
        }

        /// <summary>
        /// キー押下処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">オリジナルイベント引数</param>
        private void OnKeyDown(object sender, KeyEventArgs args)
        {
            // Keys are intercepted only while the mouse is captured; every key is then marked
            // handled so later KeyDown handlers skip it, and Escape also drops the capture.
            if (AssociatedObject.IsMouseCaptured)
            {
                if (args.Key == Key.Escape)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }
                args.Handled = true;
            }
        }
        #endregion
    }
}
