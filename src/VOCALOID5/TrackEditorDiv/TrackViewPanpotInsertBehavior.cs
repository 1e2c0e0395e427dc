/*
 * Handles the panpot-lane drag stage once Mode is PanpotInsert, using the inherited Mode and
 * _s_TargetTrackControl that an earlier stage set. While the mouse moves, the lane's pencil
 * thumbnail follows the pointer and the pointer position is passed to the view model's drag-scroll
 * values. On button release, one transaction removes every panpot between the first and last drag
 * point's X and then inserts new panpots from the drag points. Losing mouse capture ends the drag
 * without writing anything.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewPanpotInsertBehavior : TrackViewBehaviorBase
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
            // Every handler returns at once unless Mode is PanpotInsert, so these shared mouse
            // events do nothing in other modes.
            if (Mode != BehaviorMode.PanpotInsert) { return; }

            if (_s_TargetTrackControl is PanpotLaneControl aPanpotLaneControl )
            {
                // The thumbnail uses canvas-grid coordinates, while the drag-scroll values below
                // use coordinates relative to AssociatedObject.
                Point aPoint = args.GetPosition(aPanpotLaneControl.CanvasGrid);
                aPanpotLaneControl.UpdateDragPencilThumbnail(aPoint);

                aPoint = args.GetPosition(AssociatedObject);
                _vm.HorizontalDragScroll = aPoint.X;
                _vm.VerticalDragScroll = aPoint.Y;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.PanpotInsert) { return; }
            PanpotLaneControl lane = _s_TargetTrackControl as PanpotLaneControl;
            VSM.WIVSMTrack track = lane?.Track;
            // With no panpot lane or no track, the drag is ended and capture released without
            // touching any data.
            if (track == null)
            {
                lane?.EndBreakPointDrag();
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }
            // Cleanup shared by the success and error paths. It sets Mode to Idle before releasing
            // capture, so the LostMouseCapture raised by that release finds Mode already Idle and
            // does not end the drag a second time.
            Action finish = new Action(() =>
            {
                lane.EndBreakPointDrag();
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            });

            Action<string> error = new Action<string>((message) =>
            {
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
                finish.Invoke();
            });

            using (var transaction = new Ralleria.VOCALOID.VOCALOID5.Transaction(_vm.Sequence, true))
            {
                // Erase overlapped panpots
                int x1 = (int)lane.DragPoints[0].X, x2 = (int)lane.DragPoints[lane.DragPoints.Count - 1].X;
                // Walks backwards so removing index i-1 does not shift indices still to visit. The
                // unsigned counter stops at zero, and an empty track loops zero times.
                for (UInt64 i = track.NumPanpots; 0 < i; --i)
                {
                    VSM.WIVSMPanpot panpot = track.GetPanpot(i - 1);
                    if (panpot == null)
                    {
                        continue;
                    }
                    // Only panpots inside [x1, x2] are removed. For example, with x1=480 and
                    // x2=960, a panpot at 720 is removed and one at 1000 is kept. If the drag ran
                    // right to left, x1 > x2 and nothing matches.
                    if (!(x1 <= panpot.RelPosition && panpot.RelPosition <= x2))
                    {
                        continue;
                    }
                    transaction.Result = track.RemovePanpot(panpot);
                    if (!transaction.Result)
                    {
                        error(Properties.Resources.MsgBox_Delete_Panpot_Error);
                        return;
                    }
                }
                // Insert new panpots
                bool isFirst = true;
                Point oldPt = new Point();
                foreach (var pt in lane.DragPoints)
                {
                    // Points with negative X are skipped and do not update oldPt.
                    if (pt.X < 0)
                    {
                        continue;
                    }
                    // The first kept point is always inserted. Later points are inserted only when
                    // their Y differs from the previous kept point, so a run of equal values keeps
                    // only its first point. For Y = 10, 10, 20 at X = 0, 10, 20, inserts happen at
                    // 0 and 20.
                    if (isFirst)
                    {
                        if (track.InsertPanpot(new VSM.VSMRelTick((int)pt.X), (int)pt.Y) == null)
                        {
                            error(Properties.Resources.MsgBox_Add_Panpot_Error);
                            transaction.Result = false;
                            return;
                        }
                        isFirst = false;
                    }
                    else
                    {
                        if (oldPt.Y != pt.Y && track.InsertPanpot(new VSM.VSMRelTick((int)pt.X), (int)pt.Y) == null)
                        {
                            error(Properties.Resources.MsgBox_Add_Panpot_Error);
                            transaction.Result = false;
                            return;
                        }
                    }
                    oldPt = pt;
                }
            }
            // Reached only when the block ran to its end, after the transaction has been disposed.
            finish();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // If capture is lost mid-drag, for example when Escape releases it, the drag ends and
            // Mode returns to Idle with no panpots written.
            if (Mode != BehaviorMode.PanpotInsert) { return; }
            (_s_TargetTrackControl as PanpotLaneControl)?.EndBreakPointDrag();
            Mode = BehaviorMode.Idle;
        }
    }
}
