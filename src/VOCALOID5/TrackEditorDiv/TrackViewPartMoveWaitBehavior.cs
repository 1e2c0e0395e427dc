/*
 * Handles the pause between pressing a part in the track view and deciding what that press was.
 * Once the pointer leaves the _s_RectAsobiTrackView rectangle, the press becomes a left edge
 * resize, a right edge resize or a part move. A release before that is treated as a click that
 * narrows or toggles the part selection. Every handler reads the shared Mode, _vm and _s_ fields,
 * so _s_TargetTrackControl, _s_TargetUIPart, the edge flags and the Ctrl state must be filled
 * before PartMoveWait is entered. Leaving the mode ends in Idle, PartMove, PartResizeLeft or
 * PartResizeRight, or throws if the target control is neither a MIDI nor an audio track.
 */
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewPartMoveWaitBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // Each handler returns unless Mode is PartMoveWait, so this behavior ignores the mouse
            // while another mode owns the gesture.
            if (Mode != BehaviorMode.PartMoveWait) return;

            if (!_vm.Sequence.HasSelectedPart) // パート選択解除チェック
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // The position is taken relative to the track view, so _s_RectAsobiTrackView must use
            // the same coordinates. Small movement inside it keeps the mode waiting.
            if (_s_RectAsobiTrackView.Contains(args.GetPosition(AssociatedObject)))
            {
                return;
            }

            if (_s_IsEdgeLeft || _s_IsEdgeRight)
            {
                if ((_s_TargetTrackControl is MIDITrackControl) || (_s_TargetTrackControl is AudioTrackControl))
                {
                    // partThumbnailY is the top of each track's row: the track control height plus
                    // the volume and panpot lane heights when those lanes are unfolded. For
                    // example, a track 60 high with an open volume lane 40 high and a folded
                    // panpot lane puts the next track's thumbnails 100 lower.
                    var partThumbnailY = 0d;
                    foreach (var track in _vm.Sequence.Tracks)
                    {
                        // One brush per track, frozen when possible, is shared by all the
                        // thumbnails of that track's selected parts.
                        var background = new System.Windows.Media.SolidColorBrush(TrackColorTable.GetTrackOverlayColor(track.Color));
                        if (background.CanFreeze) background.Freeze();
                        var trackControl = AssociatedObject.FindTrackControl(track);
                        var volumeLaneControl = AssociatedObject.FindVolumeLaneControl(track);
                        var panpotLaneControl = AssociatedObject.FindPanpotLaneControl(track);
                        foreach (var part in track.Parts)
                        {
                            if (part.IsSelected)
                            {
                                // Thumbnails are made for every selected part, not only the
                                // pressed one. Their working Time, Length and TrackIndex start
                                // equal to the Original copies, so each thumbnail begins exactly
                                // over its part.
                                var thumbPart = new UIThumbPart
                                {
                                    Part = part,
                                    Time = part.AbsBegin.Tick,
                                    OriginalTime = part.AbsBegin.Tick,
                                    Y = partThumbnailY,
                                    Length = part.DurationTick,
                                    OriginalLength = part.DurationTick,
                                    TrackIndex = (int)_vm.Sequence.IndexOf(track),
                                    OriginalTrackIndex = (int)_vm.Sequence.IndexOf(track),
                                    ThumbHeight = trackControl.ActualHeight,
                                    Background = background,
                                    WidthPerTick = _vm.WidthPerTick,
                                };
                                AssociatedObject.xThumbnailCanvas.Children.Add(thumbPart);
                            }
                        }

                        // The offset advances for every track, including tracks with no selected
                        // part, so thumbnail rows stay aligned with the view.
                        partThumbnailY += trackControl.ActualHeight;
                        if (!track.IsFoldedVolumeLane) partThumbnailY += volumeLaneControl.ActualHeight;
                        if (!track.IsFoldedPanpotLane) partThumbnailY += panpotLaneControl.ActualHeight;
                    }

                    // Both edges get the same cursor. If both edge flags are set, the left check
                    // runs first and wins.
                    AssociatedObject.Cursor = Cursors.SizeWE;
                    if (_s_IsEdgeLeft)
                    {
                        Mode = BehaviorMode.PartResizeLeft;
                        return;
                    }
                    if (_s_IsEdgeRight)
                    {
                        Mode = BehaviorMode.PartResizeRight;
                        return;
                    }
                    throw new System.ApplicationException("想定外の動作");
                }
                // A target that is neither a MIDI nor an audio track control throws
                // ApplicationException instead of picking a mode.
                throw new System.ApplicationException("想定外の動作");
            }
            else
            {
                if ((_s_TargetTrackControl is MIDITrackControl) || (_s_TargetTrackControl is AudioTrackControl))
                {
                    // BeginMove runs before Mode changes, so the move is set up before the
                    // PartMove handlers see the next event.
                    AssociatedObject.BeginMove();
                    AssociatedObject.Cursor = Cursors.Hand;
                    Mode = BehaviorMode.PartMove;
                    return;
                }
                throw new System.ApplicationException("想定外の動作");
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.PartMoveWait) return;

            // A release without a drag is a click. Without Ctrl on an already selected part, a
            // selection of several parts shrinks to just that part. With Ctrl on a part that was
            // selected at press time (_s_OrgIsSelected), the part is deselected. In every other
            // case the selection is left as it is.
            if (!_s_IsPressedCtrlKey &&
                _s_TargetUIPart.IsSelected)
            {
                // If _vm, Sequence or SelectedParts is null, the lifted comparison is false and
                // nothing changes. With 3 selected parts, the clicked part stays as the only
                // selection.
                if (1 < _vm?.Sequence?.SelectedParts?.Count)
                {
                    // Every selectable kind is cleared, not only parts, so the clicked part
                    // becomes the only selection in every lane.
                    _vm.SelectAllTimeSigs(false);
                    _vm.SelectAllTempos(false);
                    _vm.SelectAllMasterVolumes(false);
                    _vm.SelectAllParts(false);
                    _vm.SelectAllTrackVolumes(false);
                    _vm.SelectAllTrackPanpots(false);

                    _s_TargetUIPart.Part.IsSelected = true;
                    // The view model is refreshed first, then the view, and then the active part
                    // and track follow the new selection.
                    _vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);

                    _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
                }
            }
            else if (_s_IsPressedCtrlKey &&
                _s_OrgIsSelected)
            {
                _s_TargetUIPart.Part.IsSelected = false;
                _vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
                _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);

                _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
            }

            // Capture is released and Idle is set on every click path, whichever selection branch
            // ran.
            AssociatedObject.ReleaseMouseCapture();
            Mode = BehaviorMode.Idle;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // Losing capture during the wait returns to Idle without touching the selection.
            if (Mode != BehaviorMode.PartMoveWait) return;
            Mode = BehaviorMode.Idle;
        }
    }
}
