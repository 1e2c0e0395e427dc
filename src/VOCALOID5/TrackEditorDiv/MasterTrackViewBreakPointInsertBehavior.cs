/*
 * Finishes a pencil drag on the master track. While in BreakPointInsert, mouse moves update the
 * drag thumbnail from the grid position and feed the view's X position to horizontal drag
 * scrolling. On release, master volumes are removed from the first to the last drag tick and the
 * drag points are inserted as master volumes within one Transaction; any failure shows an error
 * and stops. Every exit from the release handler ends the drag, resets to Idle and releases
 * capture.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class MasterTrackViewBreakPointInsertBehavior : MasterTrackViewBehaviorBase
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
            if (Mode != BehaviorMode.BreakPointInsert) { return; }

            var pt = args.GetPosition(AssociatedObject.xCanvasGrid);
            AssociatedObject.UpdateDragPencilThumbnail(pt);

            pt = args.GetPosition(AssociatedObject);
            _vm.HorizontalDragScroll = pt.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.BreakPointInsert) { return; }

            // finish sets Idle before releasing capture, so the LostMouseCapture this raises
            // returns early and EndBreakPointDrag does not run twice.
            System.Action finish = () =>
            {
                AssociatedObject.EndBreakPointDrag();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            };
            System.Action<string> showErrorMessageAndFinish = (string message) =>
            {
                MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, message);
                finish();
            };

            if (AssociatedObject.DataContext is not TrackEditorViewModel vm ||
                vm.Sequence is not WIVSMSequence sequence)
            {
                finish();
                return;
            }

            using (var transaction = new Transaction(vm.Sequence, true))
            {
                // DragPoints must hold at least one point; each point's X is read as a tick and
                // its Y as the volume value.
                var ptStart = AssociatedObject.DragPoints[0];
                var ptEnd = AssociatedObject.DragPoints[AssociatedObject.DragPoints.Count - 1];
                int tickStart = (int)ptStart.X;
                int tickEnd = (int)ptEnd.X;

                transaction.Result = AssociatedObject.RemoveMasterVolume(tickStart, tickEnd, true);
                // A false result from RemoveMasterVolume ends the handler with an error before
                // anything is inserted.
                if (!transaction.Result)
                {
                    showErrorMessageAndFinish(global::Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Delete_Tempo_Error);
                    return;
                }

                bool isFirst = true;
                var prevPt = new Point();
                foreach (var drag in AssociatedObject.DragPoints)
                {
                    // Points with negative X are skipped, so the first non-negative point becomes
                    // the first insert.
                    if (drag.X < 0) { continue; }
                    if (isFirst)
                    {
                        if (sequence.InsertMasterVolume(new VSMRelTick((int)drag.X), (int)drag.Y) == null)
                        {
                            showErrorMessageAndFinish(global::Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Add_MasterVolume_Error);
                            // The result is set false after finish has run, still inside the using
                            // block.
                            transaction.Result = false;
                            return;
                        }
                        isFirst = false;
                    }
                    else
                    {
                        // A point with the same value as the last inserted one is skipped, and
                        // prevPt is not updated then. For example, (0, 50), (10, 50), (20, 60)
                        // inserts at ticks 0 and 20 only.
                        if (prevPt.Y == drag.Y) continue;
                        if (sequence.InsertMasterVolume(new VSMRelTick((int)drag.X), (int)drag.Y) == null)
                        {
                            showErrorMessageAndFinish(global::Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Add_MasterVolume_Error);
                            transaction.Result = false;
                            return;
                        }
                    }
                    prevPt = drag;
                }
            }
            finish();
        }
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.BreakPointInsert) { return; }

            // Losing capture mid-drag ends the drag without inserting anything.
            AssociatedObject.EndBreakPointDrag();
            Mode = BehaviorMode.Idle;
        }
    }
}
