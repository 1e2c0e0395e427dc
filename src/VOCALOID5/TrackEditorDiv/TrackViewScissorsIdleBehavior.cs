/*
 * Scissors-tool idle behavior for the track view. While Idle, moving over a MIDI or audio part
 * works out the tick under the pointer. If that tick lies strictly inside the part, it publishes a
 * divide line of (track, tick) through AssociatedObject.DividePartLine; otherwise it publishes
 * (null, -1), meaning no line. A left press clears the line and stores the press state in the
 * inherited _s_ fields. Pressing on a part enters MIDIPartDivide or AudioPartDivide. Pressing
 * anywhere else clears all selections and captures the mouse for SongPositionJump. Detaching
 * resets the line so no marker is left behind.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewScissorsIdleBehavior : TrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;

            {
                // A synthetic MouseMove sets the cursor and divide line for the current pointer
                // position as soon as the behavior attaches.
                MouseEventArgs args = new MouseEventArgs(Mouse.PrimaryDevice, 0);
                args.RoutedEvent = Mouse.MouseMoveEvent;
                AssociatedObject.RaiseEvent(args);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;

            // Clears the published divide line so it does not stay visible after the tool changes.
            AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // Only Idle shows the preview. In other modes the line keeps whatever was last set,
            // and a press always clears it.
            if (Mode != BehaviorMode.Idle) { return; }

            Point aPoint = args.GetPosition(AssociatedObject);
            TrackControlLaneControlBase aTarget = AssociatedObject.FindTrackControl(aPoint).TrackControl;
            if (aTarget is MIDITrackControl)
            {
                MIDITrackControl aMIDITrackControl = aTarget as MIDITrackControl;
                if (aMIDITrackControl == null) { return; }

                AssociatedObject.Cursor = VocCursors.Scissors;

                aPoint = args.GetPosition(aMIDITrackControl.xCanvasGrid);
                // The part lookup here passes false, whereas the pencil tool passes true.
                MIDITrackControl.FindPartArgs args2 = aMIDITrackControl.FindPart(aPoint, false);
                if (args2.UIPart != null)
                {
                    VSM.WIVSMMidiTrack aTrack = aMIDITrackControl.Track;
                    VSM.WIVSMMidiPart aPart = args2.UIPart.Part;
                    int aAbsBeginTick = aPart.AbsPosition.Tick;
                    // The MIDI part's end tick is its start plus its duration. For example, start
                    // 1920 and duration 960 give an end of 2880.
                    int aAbsEndTick = aPart.AbsPosition.Tick + aPart.Duration.Tick;
                    double aAbsTargetPoint = (_vm.WidthPerTick) + aPoint.X;
                    int aAbsPt = _vm.CalcViewPositionToTick(aAbsTargetPoint, false);

                    // The bounds are strict, so a tick exactly at a part edge shows no line. With
                    // the part above, tick 2400 shows a line, but 1920 or 2880 do not.
                    if (aAbsBeginTick < aAbsPt && aAbsPt < aAbsEndTick)
                    {
                        AssociatedObject.DividePartLine = new DividePartLineArgs(aTrack, aAbsPt);
                    }
                    else
                    {
                        AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
                    }
                }
                else
                {
                    AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
                }
            }
            else if (aTarget is AudioTrackControl)
            {
                AudioTrackControl aAudioTrackControl = aTarget as AudioTrackControl;
                if (aAudioTrackControl == null) { return; }

                AssociatedObject.Cursor = VocCursors.Scissors;

                aPoint = args.GetPosition(aAudioTrackControl.xCanvasGrid);
                AudioTrackControl.FindPartArgs args2 = aAudioTrackControl.FindPart(aPoint, false);
                if (args2.UIPart != null)
                {
                    VSM.WIVSMAudioTrack aTrack = aAudioTrackControl.Track;
                    VSM.WIVSMAudioPart aPart = args2.UIPart.Part;
                    VSM.VSMAudioPartRegion aRegion = aPart.Region;
                    int aAbsBeginTick = aPart.AbsPosition.Tick;
                    // An audio part's length comes from its region, TickEnd minus TickBegin,
                    // instead of a duration.
                    int aAbsEndTick = aPart.AbsPosition.Tick + (aRegion.TickEnd - aRegion.TickBegin);
                    double aAbsTargetPoint = (_vm.WidthPerTick) + aPoint.X;
                    int aAbsPt = _vm.CalcViewPositionToTick(aAbsTargetPoint, false);

                    if (aAbsBeginTick < aAbsPt && aAbsPt < aAbsEndTick)
                    {
                        AssociatedObject.DividePartLine = new DividePartLineArgs(aTrack, aAbsPt);
                    }
                    else
                    {
                        AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
                    }
                }
                else
                {
                    AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
                }
            }
            else if (aTarget is LaneControlBase)
            {
                // Other lanes get a null cursor, which lets WPF fall back to the inherited cursor.
                // They also get no divide line.
                AssociatedObject.Cursor = null;
                AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
            }
            else
            {
                // Areas with no track or lane keep the scissors cursor but show no line.
                AssociatedObject.Cursor = VocCursors.Scissors;
                AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) { return; }

            // Clears the preview line on every press, even when Mode is about to leave Idle.
            AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);

            _s_IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            _s_PtDownTrackView = args.GetPosition(AssociatedObject);
            // The same slack rectangle as in the pencil tool: a zero-size rectangle at the press
            // point, inflated by _s_SizeAsobi.
            _s_RectAsobiTrackView = new Rect(_s_PtDownTrackView.X, _s_PtDownTrackView.Y, 0, 0);
            _s_RectAsobiTrackView.Inflate(_s_SizeAsobi);
            _s_PtDownTrackViewGuideCanvas = args.GetPosition(AssociatedObject.xGuideCanvas);
            TrackControlLaneControlBase aTarget = AssociatedObject.FindTrackControl(_s_PtDownTrackView).TrackControl;
            if (aTarget is MIDITrackControl)
            {
                MIDITrackControl aMIDITrackControl = aTarget as MIDITrackControl;
                if (aMIDITrackControl == null) { return; }

                _s_TargetTrackControl = aTarget;
                _s_TargetTrackIndex = _vm.Sequence.IndexOf(aTarget.Track);
                _s_TargetTrackControlCanvasGrid = aMIDITrackControl.xCanvasGrid;
                _s_PtDownTrackControlCanvasGrid = args.GetPosition(aMIDITrackControl.xCanvasGrid);
                // A split ends on this press; only the song-position jump captures the mouse.
                MIDITrackControl.FindPartArgs args2 = aMIDITrackControl.FindPart(_s_PtDownTrackControlCanvasGrid, false);

                // An empty spot on a MIDI track clears every selection kind and refreshes the view
                // before the song-position jump.
                if (args2.UIPart == null)
                {
                    _vm.SelectAllTimeSigs(false);
                    _vm.SelectAllTempos(false);
                    _vm.SelectAllMasterVolumes(false);
                    _vm.SelectAllParts(false);
                    _vm.SelectAllTrackVolumes(false);
                    _vm.SelectAllTrackPanpots(false);
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    _s_TargetUIPart = null;
                    AssociatedObject.CaptureMouse();
                    Mode = BehaviorMode.SongPositionJump;
                }
                else
                {
                    // Only _s_TargetUIPart is set for the divide stage. The edge flags,
                    // _s_TargetUIBreakPoint and _s_OrgIsSelected are not touched in this file, so
                    // they keep values from an earlier press.
                    _s_TargetUIPart = args2.UIPart;
                    Mode = BehaviorMode.MIDIPartDivide;
                }
            }
            else if (aTarget is AudioTrackControl)
            {
                AudioTrackControl aAudioTrackControl = aTarget as AudioTrackControl;
                if (aAudioTrackControl == null) { return; }

                _s_TargetTrackControl = aTarget;
                _s_TargetTrackIndex = _vm.Sequence.IndexOf(aTarget.Track);
                _s_TargetTrackControlCanvasGrid = aAudioTrackControl.xCanvasGrid;
                _s_PtDownTrackControlCanvasGrid = args.GetPosition(aAudioTrackControl.xCanvasGrid);
                AudioTrackControl.FindPartArgs args2 = aAudioTrackControl.FindPart(_s_PtDownTrackControlCanvasGrid, false);

                // An empty spot on an audio track is handled exactly like one on a MIDI track.
                if (args2.UIPart == null)
                {
                    _vm.SelectAllTimeSigs(false);
                    _vm.SelectAllTempos(false);
                    _vm.SelectAllMasterVolumes(false);
                    _vm.SelectAllParts(false);
                    _vm.SelectAllTrackVolumes(false);
                    _vm.SelectAllTrackPanpots(false);
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    _s_TargetUIPart = null;
                    AssociatedObject.CaptureMouse();
                    Mode = BehaviorMode.SongPositionJump;
                }
                else
                {
                    _s_TargetUIPart = args2.UIPart;
                    Mode = BehaviorMode.AudioPartDivide;
                }
            }
            else
            {
                // Lanes, empty areas and a null control all land here. The target fields are reset
                // to null and index 0 before capturing for SongPositionJump.
                _vm.SelectAllTimeSigs(false);
                _vm.SelectAllTempos(false);
                _vm.SelectAllMasterVolumes(false);
                _vm.SelectAllParts(false);
                _vm.SelectAllTrackVolumes(false);
                _vm.SelectAllTrackPanpots(false);
                _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                _s_TargetTrackControl = null;
                _s_TargetTrackIndex = 0;
                _s_TargetTrackControlCanvasGrid = null;
                _s_TargetUIPart = null;
                AssociatedObject.CaptureMouse();
                Mode = BehaviorMode.SongPositionJump;
            }
        }

    }
}
