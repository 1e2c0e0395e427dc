/*
 * Arrow-tool idle behavior for the master track: it keeps the cursor in step with what lies under
 * the pointer and turns a left press into the next mode. Before branching, it captures the mouse
 * and stores Ctrl, the press point, the rectangle around it and the grid position in the shared
 * static fields. A press on empty space clears every selection unless Ctrl is held, then waits in
 * ArrowDragWait. A press on a break point updates the selection, then waits in BreakPointMoveWait.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class MasterTrackViewArrowIdleBehavior : MasterTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;

            // A null default means no cursor override away from break points. The synthetic
            // MouseMove then runs OnMouseMove at once, so the cursor is right before the pointer
            // moves.
            _s_DefaultCursor = null;
            var args = new MouseEventArgs(Mouse.PrimaryDevice, 0);
            args.RoutedEvent = Mouse.MouseMoveEvent;
            AssociatedObject.RaiseEvent(args);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;

            _s_DefaultCursor = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) { return; }

            ChangeCursorMouseOver(args);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) { return; }

            if (AssociatedObject.CaptureMouse())
            {
                // Ctrl is read at press time and decides below whether the press replaces the
                // selection or adds to it.
                _s_IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
                _s_PtDownOnView = args.GetPosition(AssociatedObject);
                // Inflating a zero-size rectangle by 2 in each direction gives a 4 by 4 area
                // centred on the press point.
                _s_RectAsobiOnView = new(_s_PtDownOnView.X, _s_PtDownOnView.Y, 0, 0);
                _s_RectAsobiOnView.Inflate(_s_SizeAsobi);
                _s_PtDownOnViewCanvasGrid = args.GetPosition(AssociatedObject.xCanvasGrid);

                var breakPoint = AssociatedObject.FindUIBreakPoint(_s_PtDownOnViewCanvasGrid);
                if (breakPoint == null)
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
                        // This runs after the clear, so the active part and track follow the
                        // selection as it now stands.
                        _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
                    }

                    _s_TargetBreakPoint = null;
                    Mode = BehaviorMode.ArrowDragWait;
                    return;
                }

                _s_OrgIsSelected = breakPoint.BreakPoint.IsSelected;
                if (!_s_IsPressedCtrlKey)
                {
                    // CTRLキーを押していない場合、ブレークポイントの新規選択か、ブレークポイント選択を継続するか
                    if (breakPoint?.BreakPoint is not WIVSMMasterVolume master) { return; }
                    // An already selected master volume keeps the existing selection, so pressing
                    // one of several selected points leaves them all selected.
                    if (!master.IsSelected)
                    {
                        _vm.SelectAllTimeSigs(false);
                        _vm.SelectAllTempos(false);
                        _vm.SelectAllMasterVolumes(false);
                        _vm.SelectAllParts(false);
                        _vm.SelectAllTrackVolumes(false);
                        _vm.SelectAllTrackPanpots(false);
                        breakPoint.BreakPoint.IsSelected = true;
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                        _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
                    }
                }
                else
                {
                    // CTRLキーを押している場合、ブレークポイント追加選択
                    if (!breakPoint.BreakPoint.IsSelected)
                    {
                        breakPoint.BreakPoint.IsSelected = true;
                    }
                    // Master volume selection is refreshed even when the point was already
                    // selected.
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.MasterVolumeSelection);
                }

                _s_TargetBreakPoint = breakPoint;
                // Copies the model's selection flag into the UI break point so both agree on
                // entering BreakPointMoveWait.
                _s_TargetBreakPoint.IsSelected = breakPoint.BreakPoint.IsSelected;
                Mode = BehaviorMode.BreakPointMoveWait;
            }
        }
    }
}
