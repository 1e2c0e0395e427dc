/*
 * Moves track volume breakpoints in a volume lane, or duplicates them when Alt is held. During the
 * drag, the lane repositions its thumbnails from the press point and the pressed breakpoint, and
 * the cursor shows which operation Alt selects. On release the line thumbnails are cleared and the
 * volumes spanned by the first and last thumbnail are removed. Each breakpoint thumbnail is then
 * either inserted as a new selected volume or applied to its own volume's position and value, all
 * inside one Transaction on the sequence. Thumbnails are walked last to first for a rightward drag
 * and first to last otherwise, and a failed step shows an error box and ends the gesture.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewTrackVolumeMoveBehavior : TrackViewBehaviorBase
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
            if (Mode != BehaviorMode.TrackVolumeMove) return;
            // The lane comes from _s_TargetTrackControl; any other control type makes the move do
            // nothing.
            var volumeLaneControl = _s_TargetTrackControl as VolumeLaneControl;
            if (volumeLaneControl == null) return;

            var ptDragTo = args.GetPosition(volumeLaneControl.CanvasGrid);
            volumeLaneControl.UpdateBreakPointDrag(ptDragTo, _s_PtDownTrackControlCanvasGrid, _s_TargetUIBreakPoint);
            // Alt is read on every move for the cursor and read again at release, so the key state
            // at release decides between duplicating and moving.
            AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) ? VocCursors.Duplicate : Cursors.Hand;

            ptDragTo = args.GetPosition(AssociatedObject);
            // Only horizontal drag scrolling is fed here.
            _vm.HorizontalDragScroll = ptDragTo.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.TrackVolumeMove) return;
            var lane = _s_TargetTrackControl as VolumeLaneControl;
            var track = lane?.Track;
            // Without a lane or track, the gesture ends with no change to the sequence.
            if (track == null)
            {
                lane?.EndBreakPointDrag();
                AssociatedObject.Cursor = null;
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // finish also resets the cursor set during moves; fail shows its message before
            // finishing.
            Action finish = () =>
            {
                lane.EndBreakPointDrag();
                AssociatedObject.Cursor = null;
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            };

            Action<string> fail = (message) =>
            {
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
                finish();
            };

            // Line thumbnails are removed before anything reads Children, so the first and last
            // children checked by DeleteDestinationParameters can be breakpoint thumbnails rather
            // than lines.
            DeleteLine(lane);

            var children = lane.xThumbnailCanvas.Children;
            // With nothing left on the canvas there is nothing to apply, so the gesture just ends.
            // This also keeps DeleteDestinationParameters from indexing an empty collection.
            if (children == null || children.Count == 0)
            {
                finish();
                return;
            }

            // The release point in CanvasGrid coordinates is compared with
            // _s_PtDownTrackControlCanvasGrid to tell a rightward drag from a leftward or zero
            // one.
            var ptDragTo = args.GetPosition(lane.CanvasGrid);
            using (var trns = new Transaction(_vm.Sequence))
            {
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) // 複製
                {
                    // 複製対象のパラメータを探索して、削除する。
                    DeleteDestinationParameters(lane, true);
                    // All track volumes are deselected first, so only the copies inserted below
                    // end up selected.
                    _vm.SelectAllTrackVolumes(false);

                    // A rightward drag walks the children from last to first, and any other drag
                    // from first to last. Children that are not breakpoint thumbnails, or that
                    // have no BreakPoint, are skipped.
                    if (_s_PtDownTrackControlCanvasGrid.X < ptDragTo.X)
                    {
                        for (var i = children.Count - 1; 0 <= i; --i)
                        {
                            if (!(children[i] is UIThumbBreakPoint uiThumbBreakPoint)) continue;
                            if (uiThumbBreakPoint.BreakPoint is null) continue;

                            // Each copy is inserted at its thumbnail's dragged Time and Value.
                            var volume = track.InsertVolume(new VSMRelTick(uiThumbBreakPoint.Time),
                                                            uiThumbBreakPoint.Value);
                            if (volume is null)
                            {
                                fail(Resources.MsgBox_Add_TrackVolume_Error);
                                trns.Result = false;
                                return;
                            }
                            volume.IsSelected = true;
                        }
                    }
                    else
                    {
                        for (var i = 0; i < children.Count; ++i)
                        {
                            if (!(children[i] is UIThumbBreakPoint uiThumbBreakPoint)) continue;
                            if (uiThumbBreakPoint.BreakPoint is null) continue;

                            var volume = track.InsertVolume(new VSMRelTick(uiThumbBreakPoint.Time),
                                                            uiThumbBreakPoint.Value);
                            if (volume is null)
                            {
                                fail(Resources.MsgBox_Add_TrackVolume_Error);
                                trns.Result = false;
                                return;
                            }
                            volume.IsSelected = true;
                        }
                    }

                    // The selection view is redrawn once, after all the copies are inserted.
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelection);
                }
                else // 移動
                {
                    // 移動先にパラメータが存在しないことを確認する。
                    // それが偽の場合は、
                    //   自分自身以外のパラメータを削除する。
                    DeleteDestinationParameters(lane, false);

                    // Same direction rule as for duplication: a rightward drag is processed from
                    // the last child backward.
                    if (_s_PtDownTrackControlCanvasGrid.X < ptDragTo.X)
                    {
                        for (var i = children.Count - 1; 0 <= i; --i)
                        {// 末尾から必ず先頭にブレークポイントがあるまで。
                            var break_point_thumbnail = children[i] as UIThumbBreakPoint;
                            if (break_point_thumbnail?.BreakPoint is null) continue;
                            // A point that did not move still takes its dragged value.
                            if (break_point_thumbnail.BreakPoint.RelPosition == break_point_thumbnail.Time)
                            {
                                break_point_thumbnail.BreakPoint.Value = break_point_thumbnail.Value;
                                continue;
                            }

                            if (break_point_thumbnail.BreakPoint.RelPosition == 0) // 先頭のブレークポイント（移動不可能、新規挿入由来の新たな先頭ブレークポイント）
                            {
                                // A breakpoint at position 0 is not moved. Instead a new volume is
                                // inserted at the thumbnail's Time and Value, and the selection
                                // passes from the original to it, while the original keeps its
                                // place.
                                var volume = track.InsertVolume(new VSMRelTick(break_point_thumbnail.Time),
                                                                break_point_thumbnail.Value);
                                if (volume == null)
                                {
                                    fail(Resources.MsgBox_Move_TrackVolume_Error);
                                    trns.Result = false;
                                    return;
                                }

                                break_point_thumbnail.BreakPoint.IsSelected = false;
                                // The selection view is redrawn after the original is deselected
                                // but before the new volume is selected.
                                _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelection);
                                volume.IsSelected = true;
                                // Result is set to true explicitly because this path gets a volume
                                // back, not a bool.
                                trns.Result = true;
                            }
                            else
                            {
                                // MoveVolume changes only the position. In this branch the value
                                // is set after a successful move.
                                var volume = break_point_thumbnail.BreakPoint as WIVSMTrackVolume;
                                trns.Result = track.MoveVolume(new VSMRelTick(break_point_thumbnail.Time), volume);
                                if (!trns.Result)
                                {
                                    fail(Resources.MsgBox_Move_TrackVolume_Error);
                                    return;
                                }
                                break_point_thumbnail.BreakPoint.Value = break_point_thumbnail.Value;
                            }
                        }
                    }
                    else
                    {
                        // A leftward or zero drag moves only the thumbnails whose Time differs
                        // from their breakpoint's position. It then applies the dragged Value to
                        // every breakpoint thumbnail, moved or not.
                        for (var i = 0; i < children.Count; ++i)
                        {
                            var break_point_thumbnail = children[i] as UIThumbBreakPoint;
                            if (break_point_thumbnail?.BreakPoint is null) continue;

                            if (break_point_thumbnail.BreakPoint.RelPosition != break_point_thumbnail.Time)
                            {
                                var volume = break_point_thumbnail.BreakPoint as WIVSMTrackVolume;
                                trns.Result = track.MoveVolume(new VSMRelTick(break_point_thumbnail.Time), volume);
                                if (!trns.Result)
                                {
                                    fail(Resources.MsgBox_Move_TrackVolume_Error);
                                    return;
                                }
                            }
                            break_point_thumbnail.BreakPoint.Value = break_point_thumbnail.Value;
                        }
                    }
                }
            }

            // Reached only when every step succeeded.
            finish();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.TrackVolumeMove) return;
            (_s_TargetTrackControl as VolumeLaneControl)?.EndBreakPointDrag();
            // Losing capture ends the lane drag, resets the cursor and goes Idle without changing
            // any volume.
            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
        }

        /// <summary>
        /// Walks Children backward so that RemoveAt does not shift the entries still to check. Only
        /// UIThumbBreakPointLine children are removed.
        /// </summary>
        private void DeleteLine(VolumeLaneControl lane)
        {
            for (var i = lane.xThumbnailCanvas.Children.Count - 1; 0 <= i; --i)
            {// すべてのヴォリュームラインを消去する。
                if (lane.xThumbnailCanvas.Children[i] is UIThumbBreakPointLine)
                {
                    lane.xThumbnailCanvas.Children.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Requires a non-empty Children collection, which the caller checks. If both the first and
        /// last child are breakpoint thumbnails, their Time values bound the range passed to
        /// RemoveTrackVolume together with isAllDelete. The flag is true from the duplicate path
        /// and false from the move path. If either end is not a breakpoint thumbnail, nothing is
        /// removed.
        /// </summary>
        private void DeleteDestinationParameters(VolumeLaneControl lane, bool isAllDelete)
        {
            var thumb_start = lane.xThumbnailCanvas.Children[0] as UIThumbBreakPoint;
            var thumb_end = lane.xThumbnailCanvas.Children[lane.xThumbnailCanvas.Children.Count - 1] as UIThumbBreakPoint;
            if (thumb_start != null && thumb_end != null)
            {// 移動対象のブレークポイントの探索終了
                lane.RemoveTrackVolume(lane.Track, thumb_start.Time, thumb_end.Time, isAllDelete);
            }
        }
    }

}
