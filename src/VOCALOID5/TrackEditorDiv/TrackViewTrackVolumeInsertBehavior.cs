/*
 * Draws a track volume curve with the pencil in a volume lane. Mouse moves pass the pointer to the
 * lane's pencil thumbnail and to drag scrolling. On release, inside one Transaction on the
 * sequence, existing volumes whose positions fall within the drawn tick range are removed, and new
 * volumes are inserted from the lane's DragPoints. A failed removal or insert shows an error box.
 * Every exit returns to Idle and releases capture, and ends the lane drag where there is a lane.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewTrackVolumeInsertBehavior : TrackViewBehaviorBase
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
            if (Mode != BehaviorMode.TrackVolumeInsert) return;
            // The lane comes from _s_TargetTrackControl; if that is not a VolumeLaneControl, the
            // move is ignored.
            var lane = _s_TargetTrackControl as VolumeLaneControl;
            if (lane == null) return;

            var ptDragTo = args.GetPosition(lane.CanvasGrid);

            lane.UpdateDragPencilThumbnail(ptDragTo);

            ptDragTo = args.GetPosition(AssociatedObject);
            _vm.HorizontalDragScroll = ptDragTo.X;
            _vm.VerticalDragScroll = ptDragTo.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.TrackVolumeInsert) return;
            var lane = _s_TargetTrackControl as VolumeLaneControl;
            // A null lane here ends the gesture the same way as a null track.
            var track = lane?.Track;
            if (track == null)
            {
                lane?.EndBreakPointDrag();
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // finish and fail capture lane, so they are only built after lane and its Track are
            // known to be non-null. fail shows the message first and then finishes.
            Action finish = () =>
            {
                lane.EndBreakPointDrag();
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            };

            Action<string> fail = (message) =>
            {
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
                finish();
            };

            // trns.Result carries whether each step succeeded, and every failure path sets it
            // false before leaving the using block.
            using (var trns = new Transaction(_vm.Sequence))
            {
                {
                    // DragPoints must hold at least one point. The first and last X values,
                    // truncated to int ticks, bound the range to clear.
                    var beginTick = (int)lane.DragPoints[0].X;
                    var endTick = (int)lane.DragPoints[lane.DragPoints.Count - 1].X;
                    // Volumeの重複点なし。区間内Volumeの削除のみを行う。
                    for (var i = track.NumVolumes; 0 < i; --i)
                    {// Volumeの削除
                        // Indices run downward so that removing a volume does not shift the ones
                        // still to visit.
                        var volume = track.GetVolume(i - 1);
                        if (volume is null) continue;
                        // The range is inclusive: with begin 480 and end 960, volumes at 480 and
                        // 960 are removed and one at 961 stays.
                        if (!(beginTick <= (int)volume.RelPosition && (int)volume.RelPosition <= endTick)) continue;

                        trns.Result = track.RemoveVolume(volume);
                        if (!trns.Result)
                        {
                            fail(Resources.MsgBox_Delete_TrackVolume_Error);
                            return;
                        }
                    }
                }

                {
                    var isFirstLoop = true;
                    Point beforePt = default;
                    foreach (var pt in lane.DragPoints)
                    {
                        // Points with negative X are skipped and count as neither the first nor
                        // the previous point.
                        if (pt.X < 0) continue;

                        // Volume挿入
                        if (isFirstLoop)
                        {
                            // The first kept point is always inserted. Later points are inserted
                            // only when their Y differs from the previous kept point, so a flat
                            // run keeps only its first point. Points (0,64), (10,64), (20,70)
                            // insert volumes at ticks 0 and 20.
                            var vol = track.InsertVolume(new VSMRelTick((int)pt.X), (int)pt.Y);
                            if (vol is null)
                            {
                                fail(Resources.MsgBox_Add_TrackVolume_Error);
                                trns.Result = false;
                                return;
                            }

                            isFirstLoop = false;
                        }
                        else
                        {
                            if (beforePt.Y != pt.Y)
                            {
                                var vol = track.InsertVolume(new VSMRelTick((int)pt.X), (int)pt.Y);
                                if (vol is null)
                                {
                                    fail(Resources.MsgBox_Add_TrackVolume_Error);
                                    trns.Result = false;
                                    return;
                                }

                            }
                        }

                        // beforePt is updated even when nothing was inserted, so Y is compared
                        // with the point just before, not with the last inserted one.
                        beforePt = pt;
                    }
                }
            }

            finish();
        }


        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.TrackVolumeInsert) return;
            (_s_TargetTrackControl as VolumeLaneControl)?.EndBreakPointDrag();
            // Losing capture ends the lane drag and goes Idle without writing any volume.
            Mode = BehaviorMode.Idle;
        }
    }
}
