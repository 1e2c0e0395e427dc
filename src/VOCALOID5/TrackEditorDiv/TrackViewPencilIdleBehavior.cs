/*
 * Pencil-tool idle behavior for the track view. On attach it makes the pencil the default cursor
 * and raises a synthetic mouse move so the cursor updates at once. While Idle, mouse moves only
 * refresh the cursor. A left press captures the mouse, stores the press positions and a slack
 * rectangle in the inherited _s_ fields, and then sorts the hit target into a MIDI track, audio
 * track, volume lane, panpot lane or anything else. Each case sets its target fields and moves
 * Mode to the next stage, leaving the rest of the gesture to whatever handles that mode. While the
 * mouse is captured, key presses are swallowed and Escape releases the capture.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewPencilIdleBehavior : TrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove            += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown  += OnMouseLeftButtonDown;
            AssociatedObject.KeyDown              += OnKeyDown;
            // The default cursor is set while this behavior is attached and cleared again on
            // detach.
            _s_DefaultCursor                       = VocCursors.Pencil;
            // A MouseMove with timestamp 0, raised on AssociatedObject, runs OnMouseMove right
            // away so the cursor matches the pointer's position without waiting for the user to
            // move.
            MouseEventArgs    args                = new MouseEventArgs(Mouse.PrimaryDevice, 0);
            args.RoutedEvent                      = Mouse.MouseMoveEvent;
            AssociatedObject.RaiseEvent(args);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove            -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown  -= OnMouseLeftButtonDown;
            AssociatedObject.KeyDown              -= OnKeyDown;
            _s_DefaultCursor                       = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // Outside Idle, another stage owns the cursor, so mouse moves are ignored here.
            if (Mode != BehaviorMode.Idle) { return; }
            ChangeCursorMouseOver(args);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) { return; }
            // Work happens only if capture succeeds. If it fails, no shared field changes and Mode
            // stays Idle.
            if (AssociatedObject.CaptureMouse())
            {
                // The Ctrl state is sampled at press time, not read again later in the gesture.
                _s_IsPressedCtrlKey                = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
                _s_PtDownTrackView                 = args.GetPosition(AssociatedObject);
                // The slack rectangle is a zero-size rectangle at the press point, grown on every
                // side by _s_SizeAsobi. For a press at (100,50) with a size of (3,3), it spans
                // (97,47) to (103,53).
                _s_RectAsobiTrackView              = new Rect(_s_PtDownTrackView.X, _s_PtDownTrackView.Y, 0, 0);
                _s_RectAsobiTrackView.Inflate(_s_SizeAsobi);
                _s_PtDownTrackViewGuideCanvas      = args.GetPosition(AssociatedObject.xGuideCanvas);
                // The hit-tested control picks the branch. A null or unknown control falls to the
                // final else.
                TrackControlLaneControlBase  aTarget = AssociatedObject.FindTrackControl(_s_PtDownTrackView).TrackControl;
                if (aTarget is MIDITrackControl)
                {
                    MIDITrackControl aMIDITrackControl = aTarget as MIDITrackControl;
                    if (aMIDITrackControl == null) { return; }
                    _s_TargetTrackControl           = aTarget;
                    _s_TargetTrackIndex             = _vm.Sequence.IndexOf(aTarget.Track);
                    _s_TargetTrackControlCanvasGrid = aMIDITrackControl.xCanvasGrid;
                    _s_PtDownTrackControlCanvasGrid = args.GetPosition(aMIDITrackControl.xCanvasGrid);
                    MIDITrackControl.FindPartArgs args2 = aMIDITrackControl.FindPart(_s_PtDownTrackControlCanvasGrid, true);
                    // An empty spot on a MIDI track clears every kind of selection, refreshes the
                    // view, resets the part, edge and break-point targets, and waits in
                    // MIDIPartInsertWait.
                    if (args2.UIPart == null)
                    {
                        _vm.SelectAllTimeSigs(false);
                        _vm.SelectAllTempos(false);
                        _vm.SelectAllMasterVolumes(false);
                        _vm.SelectAllParts(false);
                        _vm.SelectAllTrackVolumes(false);
                        _vm.SelectAllTrackPanpots(false);
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                        _s_TargetUIPart             = null;
                        _s_IsEdgeLeft               = false;
                        _s_IsEdgeRight              = false;
                        _s_TargetUIBreakPoint       = null;
                        Mode                        = BehaviorMode.MIDIPartInsertWait;
                    }
                    else
                    {
                        _s_TargetUIPart             = args2.UIPart;
                        _s_IsEdgeLeft               = args2.IsEdgeLeft;
                        _s_IsEdgeRight              = args2.IsEdgeRight;
                        // Copies the model part's selection onto its UI part, then keeps that
                        // value in _s_OrgIsSelected as the selection state at press time.
                        _s_TargetUIPart.IsSelected  = args2.UIPart.Part.IsSelected;
                        _s_TargetUIBreakPoint       = null;
                        _s_OrgIsSelected            = _s_TargetUIPart.IsSelected;
                        // Stores the track index of the parent of the last selected part. When
                        // nothing is selected, _s_TargetLastTrackIndex keeps whatever value it
                        // already had.
                        if (_vm.Sequence.SelectedParts.Count != 0)
                        {
                            _s_TargetLastTrackIndex = _vm.Sequence.IndexOf(_vm.Sequence.SelectedParts[_vm.Sequence.SelectedParts.Count - 1].Parent);
                        }
                        // Pressing on a part moves to IsDoubleClick. The part and its edge flags
                        // are already stored for that stage.
                        Mode = BehaviorMode.IsDoubleClick;
                    }
                }
                else if (aTarget is AudioTrackControl)
                {
                    AudioTrackControl aAudioTrackControl = aTarget as AudioTrackControl;
                    if (aAudioTrackControl == null) { return; }
                    _s_TargetTrackControl           = aTarget;
                    _s_TargetTrackIndex             = _vm.Sequence.IndexOf(aTarget.Track);
                    _s_TargetTrackControlCanvasGrid = aAudioTrackControl.xCanvasGrid;
                    _s_PtDownTrackControlCanvasGrid = args.GetPosition(aAudioTrackControl.xCanvasGrid);
                    AudioTrackControl.FindPartArgs args2 = aAudioTrackControl.FindPart(_s_PtDownTrackControlCanvasGrid, true);
                    // Unlike a MIDI track, an empty spot on an audio track leads to
                    // SongPositionJump instead of an insert-wait mode. Selections are cleared the
                    // same way.
                    if (args2.UIPart == null)
                    {
                        _vm.SelectAllTimeSigs(false);
                        _vm.SelectAllTempos(false);
                        _vm.SelectAllMasterVolumes(false);
                        _vm.SelectAllParts(false);
                        _vm.SelectAllTrackVolumes(false);
                        _vm.SelectAllTrackPanpots(false);
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                        _s_TargetUIPart             = null;
                        _s_IsEdgeLeft               = false;
                        _s_IsEdgeRight              = false;
                        _s_TargetUIBreakPoint       = null;
                        Mode                        = BehaviorMode.SongPositionJump;
                    }
                    else
                    {
                        _s_TargetUIPart             = args2.UIPart;
                        _s_IsEdgeLeft               = args2.IsEdgeLeft;
                        _s_IsEdgeRight              = args2.IsEdgeRight;
                        _s_TargetUIPart.IsSelected  = args2.UIPart.Part.IsSelected;
                        _s_TargetUIBreakPoint       = null;
                        _s_OrgIsSelected            = _s_TargetUIPart.IsSelected;
                        if (_vm.Sequence.SelectedParts.Count != 0)
                        {
                            _s_TargetLastTrackIndex = _vm.Sequence.IndexOf(_vm.Sequence.SelectedParts[_vm.Sequence.SelectedParts.Count - 1].Parent);
                        }
                        Mode = BehaviorMode.IsDoubleClick;
                    }
                }
                else if (aTarget is VolumeLaneControl)
                {
                    // Volume and panpot lanes take the same path. They store the lane's CanvasGrid
                    // and the press point within it, clear the part targets, and wait in
                    // BreakPointInsertWait. Selections are left as they are.
                    LaneControlBase aLaneControlBase = aTarget as LaneControlBase;
                    if (aLaneControlBase == null) { return; }
                    _s_TargetTrackControl           = aTarget;
                    _s_TargetTrackIndex             = _vm.Sequence.IndexOf(aTarget.Track);
                    _s_TargetTrackControlCanvasGrid = aLaneControlBase.CanvasGrid;
                    _s_PtDownTrackControlCanvasGrid = args.GetPosition(aLaneControlBase.CanvasGrid);
                    _s_TargetUIPart                 = null;
                    _s_IsEdgeLeft                   = false;
                    _s_IsEdgeRight                  = false;
                    _s_TargetUIBreakPoint           = null;
                    Mode                            = BehaviorMode.BreakPointInsertWait;
                }
                else if (aTarget is PanpotLaneControl)
                {
                    LaneControlBase aLaneControlBase = aTarget as LaneControlBase;
                    if (aLaneControlBase == null) { return; }
                    _s_TargetTrackControl           = aTarget;
                    _s_TargetTrackIndex             = _vm.Sequence.IndexOf(aTarget.Track);
                    _s_TargetTrackControlCanvasGrid = aLaneControlBase.CanvasGrid;
                    _s_PtDownTrackControlCanvasGrid = args.GetPosition(aLaneControlBase.CanvasGrid);
                    _s_TargetUIPart                 = null;
                    _s_IsEdgeLeft                   = false;
                    _s_IsEdgeRight                  = false;
                    _s_TargetUIBreakPoint           = null;
                    Mode                            = BehaviorMode.BreakPointInsertWait;
                }
                else
                {
                    // Any other target, including a null control, clears all selections and resets
                    // the target fields to null and index 0. The mouse stays captured for
                    // SongPositionJump.
                    _vm.SelectAllTimeSigs(false);
                    _vm.SelectAllTempos(false);
                    _vm.SelectAllMasterVolumes(false);
                    _vm.SelectAllParts(false);
                    _vm.SelectAllTrackVolumes(false);
                    _vm.SelectAllTrackPanpots(false);
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    _s_TargetTrackControl           = null;
                    _s_TargetTrackIndex             = 0;
                    _s_TargetTrackControlCanvasGrid = null;
                    _s_TargetUIPart                 = null;
                    _s_IsEdgeLeft                   = false;
                    _s_IsEdgeRight                  = false;
                    _s_TargetUIBreakPoint           = null;
                    Mode                            = BehaviorMode.SongPositionJump;
                }
            }
        }

        /// <summary>
        /// Not gated by Mode. While the mouse is captured, every key is marked handled. Escape
        /// releases the capture, which raises LostMouseCapture for whichever stage is active, such
        /// as the panpot insert handler that ends its drag there.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs args)
        {
            if (AssociatedObject.IsMouseCaptured)
            {
                if (args.Key == Key.Escape)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }
                args.Handled = true;
            }
        }

    }
}
