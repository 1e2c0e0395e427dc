/*
 * Drags panpot break points on a panpot lane while the mode is PanpotMove; holding Alt turns the
 * move into a copy. While the pointer moves, the lane redraws the dragged points relative to the
 * press point and the cursor shows whether Alt is held. On release, the connecting line thumbs are
 * removed, and panpots between the first and last thumb's times are deleted through the lane. The
 * positions and values of the thumbs are then written back to the track inside one Transaction.
 * Losing capture ends the drag without writing anything.
 */
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewPanpotMoveBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.PanpotMove)
            {
                return;
            }

            // The target control must be a panpot lane; any other control under the press makes
            // the move a no-op.
            PanpotLaneControl pTargetLane = _s_TargetTrackControl as PanpotLaneControl;
            if (pTargetLane == null)
            {
                return;
            }

            var pointerPos = args.GetPosition(pTargetLane.CanvasGrid);
            // The lane gets the current and press points in its canvas coordinates, plus the break
            // point thumb that was pressed.
            pTargetLane.UpdateBreakPointDrag(pointerPos, _s_PtDownTrackControlCanvasGrid, _s_TargetUIBreakPoint);

            // The cursor is recomputed from the Alt state on every move. Alt is read again on
            // release, so pressing or releasing it mid-drag switches between copy and move.
            this.AssociatedObject.Cursor =
                Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)
                ? VocCursors.Duplicate
                : Cursors.Hand;

            pointerPos = args.GetPosition(this.AssociatedObject);
            _vm.HorizontalDragScroll = pointerPos.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (this.Mode != BehaviorMode.PanpotMove)
            {
                return;
            }

            PanpotLaneControl lane = _s_TargetTrackControl as PanpotLaneControl;
            WIVSMTrack track = lane?.Track;
            // Without a track the drag is still torn down: the thumbs are ended, the cursor and
            // mode reset and capture released.
            if (track == null)
            {
                lane?.EndBreakPointDrag();
                this.AssociatedObject.Cursor = null;
                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // finish is the teardown for every later exit. Mode becomes Idle before
            // ReleaseMouseCapture, so the LostMouseCapture event raised by the release finds the
            // mode changed and does nothing.
            System.Action finish = () =>
            {
                lane.EndBreakPointDrag();
                this.AssociatedObject.Cursor = null;
                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
            };

            // onError shows the given message, then tears down through finish.
            System.Action<string> onError = (message) =>
            {
                MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, message);
                finish();
            };

            // Line thumbs are removed first so the remaining children are the break point thumbs,
            // whose first and last entries DeleteDestinationParameters reads as the range ends.
            DeleteLine(lane);
            var controls = lane.xThumbnailCanvas.Children;
            // With no thumbs left there is nothing to write, and the drag just ends.
            if (controls == null || controls.Count == 0)
            {
                finish();
                return;
            }

            var ptUp = args.GetPosition(lane.CanvasGrid);
            // All panpot edits of this release share one Transaction. Every error path leaves
            // trans.Result false before returning, and returning inside the using block still
            // disposes it.
            using (Transaction trans = new Transaction(_vm.Sequence, true))
            {
                // With Alt held, every panpot in the range is cleared (isAllDelete true) and the
                // panpot selection is cleared. A new panpot is then inserted and selected for each
                // thumb at the thumb's time and value; the existing points are not moved.
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
                {
                    this.DeleteDestinationParameters(lane, isAllDelete: true);
                    _vm.SelectAllTrackPanpots(false);

                    // Move right
                    if (_s_PtDownTrackControlCanvasGrid.X < ptUp.X)
                    {
                        // Dragged right, the thumbs are visited from last to first; dragged left
                        // or not at all, from first to last.
                        for (int i = controls.Count - 1; 0 <= i; i--)
                        {
                            UIThumbBreakPoint uiPoint = controls[i] as UIThumbBreakPoint;
                            if (uiPoint?.BreakPoint != null)
                            {
                                // The thumb's Time becomes a relative tick and its Value the
                                // panpot value; a null result ends the whole release with an
                                // error.
                                WIVSMPanpot bp = track.InsertPanpot(new VSMRelTick(uiPoint.Time), uiPoint.Value);
                                if (bp == null)
                                {
                                    onError(Properties.Resources.MsgBox_Add_Panpot_Error);
                                    trans.Result = false;
                                    return;
                                }

                                bp.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < controls.Count; i++)
                        {
                            UIThumbBreakPoint uiPoint = controls[i] as UIThumbBreakPoint;
                            if (uiPoint?.BreakPoint != null)
                            {
                                WIVSMPanpot bp = track.InsertPanpot(new VSMRelTick(uiPoint.Time), uiPoint.Value);
                                if (bp == null)
                                {
                                    onError(Properties.Resources.MsgBox_Add_Panpot_Error);
                                    trans.Result = false;
                                    return;
                                }

                                bp.IsSelected = true;
                            }
                        }
                    }

                    // The selection view is refreshed once, after every copy has been selected.
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.PanpotSelection);
                }
                else
                {
                    // Load Destination Panpots and remove it.
                    this.DeleteDestinationParameters(lane, isAllDelete: false);

                    // Move right
                    if (_s_PtDownTrackControlCanvasGrid.X < ptUp.X)
                    {
                        // With thumbs in time order, this visits the point furthest along the drag
                        // first; e.g. points at 100 and 200 dragged right by 100 move 200 to 300
                        // before 100 moves to 200.
                        for (int i = controls.Count - 1; 0 <= i; i--)
                        {
                            UIThumbBreakPoint uiPoint = controls[i] as UIThumbBreakPoint;
                            if (uiPoint?.BreakPoint != null)
                            {
                                // A thumb whose time did not change only has its value written
                                // back.
                                if (uiPoint.BreakPoint.RelPosition == uiPoint.Time)
                                {
                                    uiPoint.BreakPoint.Value = uiPoint.Value;
                                }
                                else if (uiPoint.BreakPoint.RelPosition == 0)
                                {
                                    // Track Head Controller cannot be moved.
                                    WIVSMPanpot bp = track.InsertPanpot(new VSMRelTick(uiPoint.Time), uiPoint.Value);
                                    // The point at relative position 0 stays where it is. A new
                                    // panpot is inserted at the thumb's time, and selection moves
                                    // from the head point to the new one, so the head keeps its
                                    // old value.
                                    if (bp == null)
                                    {
                                        onError(Properties.Resources.MsgBox_Move_Panpot_Error);
                                        trans.Result = false;
                                        return;
                                    }

                                    uiPoint.BreakPoint.IsSelected = false;
                                    _vm.DoUpdateView(this, UpdateViewTypeFlag.PanpotSelection);
                                    bp.IsSelected = true;
                                    trans.Result = true;
                                }
                                else
                                {
                                    WIVSMPanpot bp = uiPoint.BreakPoint as WIVSMPanpot;
                                    // MovePanpot's result becomes the transaction result directly,
                                    // so a failed move leaves trans.Result false before the error
                                    // exit.
                                    trans.Result = track.MovePanpot(new VSMRelTick(uiPoint.Time), bp);
                                    if (!trans.Result)
                                    {
                                        onError(Properties.Resources.MsgBox_Move_Panpot_Error);
                                        return;
                                    }

                                    // The value is written only after the move has succeeded.
                                    uiPoint.BreakPoint.Value = uiPoint.Value;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Dragged left, the head point at position 0 gets no special case and is
                        // moved like any other point whose time differs.
                        for (int i = 0; i < controls.Count; i++)
                        {
                            UIThumbBreakPoint uiPoint = controls[i] as UIThumbBreakPoint;
                            if (uiPoint?.BreakPoint != null)
                            {
                                if (uiPoint.BreakPoint.RelPosition != uiPoint.Time)
                                {
                                    WIVSMPanpot bp = uiPoint.BreakPoint as WIVSMPanpot;
                                    trans.Result = track.MovePanpot(new VSMRelTick(uiPoint.Time), bp);
                                    if (!trans.Result)
                                    {
                                        onError(Properties.Resources.MsgBox_Move_Panpot_Error);
                                        return;
                                    }
                                }

                                // The value is written whether or not the point was moved.
                                uiPoint.BreakPoint.Value = uiPoint.Value;
                            }
                        }
                    }
                }
            }

            // Reached after the using block, so teardown happens once the transaction has been
            // disposed.
            finish();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.PanpotMove)
            {
                return;
            }

            // Only the visual drag is ended; no panpot changes, and capture is not released
            // because it is already lost.
            PanpotLaneControl pTargetLane = _s_TargetTrackControl as PanpotLaneControl;
            pTargetLane?.EndBreakPointDrag();
            this.AssociatedObject.Cursor = null;
            this.Mode = BehaviorMode.Idle;
        }

        private void DeleteLine(PanpotLaneControl lane)
        {
            // The loop walks backwards so that RemoveAt does not shift the indexes still to be
            // visited.
            for (int i = lane.xThumbnailCanvas.Children.Count - 1; 0 <= i; i--)
            {
                if (lane.xThumbnailCanvas.Children[i] is UIThumbBreakPointLine)
                {
                    lane.xThumbnailCanvas.Children.RemoveAt(i);
                }
            }
        }

        private void DeleteDestinationParameters(PanpotLaneControl lane, bool isAllDelete)
        {
            // The range ends are the first and last canvas children; if either one is not a break
            // point thumb, nothing is deleted, and isAllDelete is passed to the lane unchanged.
            UIThumbBreakPoint leftCtrl = lane.xThumbnailCanvas.Children[0] as UIThumbBreakPoint;
            UIThumbBreakPoint rightCtrl = lane.xThumbnailCanvas.Children[lane.xThumbnailCanvas.Children.Count - 1] as UIThumbBreakPoint;
            if (leftCtrl != null && rightCtrl != null)
            {
                // We don't need to alert whether removal is success or not.
                lane.RemovePanpot(lane.Track, leftCtrl.Time, rightCtrl.Time, isAllDelete);
            }
        }
    }
}
