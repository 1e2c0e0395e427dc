/*
 * Completes a tempo curve drawn with the pencil. While dragging, moves update the preview and the
 * drag scroll. On release, the drawn points replace the existing tempos over the dragged range
 * inside one transaction. Any failure shows an error and ends the gesture with the transaction
 * marked failed. Losing capture ends the drag without editing.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region using directives

    using System.Windows;
    using System.Windows.Input;
    using Ralleria.VOCALOID.VSM;

    #endregion

    public class TempoTrackViewTempoInsertBehavior : TempoTrackViewBehaviorBase
    {
        #region internal methods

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

        #endregion

        #region private methods

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (BehaviorMode.TempoInsert != Mode)
            {
                return;
            }

            Point ptOnViewCanvasGrid = args.GetPosition(AssociatedObject.xCanvasGrid);

            AssociatedObject.UpdateDragPencilThumbnail(ptOnViewCanvasGrid);

            //
            // ドラッグスクロール中であれば、スクロールを更新
            //
            Point ptOnView = args.GetPosition(AssociatedObject);
            // The drag scroll takes the pointer X in view coordinates, unlike the preview above.
            _vm.HorizontalDragScroll = ptOnView.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (BehaviorMode.TempoInsert != Mode)
            {
                return;
            }

            // Mode is set to Idle before capture is released, so the LostMouseCapture raised by
            // the release does not call EndTempoDrag again.
            void FinishBehavior()
            {
                AssociatedObject.EndTempoDrag();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }

            void ShowErrorAndFinish(string message)
            {
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
                FinishBehavior();
            }

            TrackEditorViewModel vm = AssociatedObject.DataContext as TrackEditorViewModel;
            WIVSMSequence sequence = vm?.Sequence;

            if (sequence == null)
            {
                FinishBehavior();
                return;
            }

            using (Transaction transaction = new(vm.Sequence, true))
            {
                // DragPoints hold tick (X) and tempo (Y) values, since they go straight to
                // RemoveTempo and InsertTempo. The first and last X bound the range that is
                // cleared before the new points go in.
                int iLeft = (int)AssociatedObject.DragPoints[0].X;
                int iRight = (int)AssociatedObject.DragPoints[AssociatedObject.DragPoints.Count - 1].X;
                transaction.Result = AssociatedObject.RemoveTempo(iLeft, iRight, true);

                // A failed removal stops before any insert.
                if (!transaction.Result)
                {
                    ShowErrorAndFinish(Properties.Resources.MsgBox_Delete_Tempo_Error);
                    return;
                }

                bool bFirst = true;
                Point ptPrevious = default(Point);
                // Points with negative X are skipped. The first kept point is always inserted, and
                // later ones only when their tempo differs from the last kept point. For example,
                // (480,120), (960,120), (1440,130) inserts 120 at 480 and 130 at 1440.
                foreach (Point ptCurrent in AssociatedObject.DragPoints)
                {
                    if (ptCurrent.X < 0)
                    {
                        continue;
                    }

                    if (bFirst)
                    {
                        if (null == sequence.InsertTempo(new VSMRelTick((int)ptCurrent.X), (int)ptCurrent.Y))
                        {
                            ShowErrorAndFinish(Properties.Resources.MsgBox_Add_Tempo_Error);
                            // Result is set to false before the using block disposes the
                            // transaction; the finish has already run by then.
                            transaction.Result = false;
                            return;
                        }
                        bFirst = false;
                    }
                    else
                    {
                        if (ptPrevious.Y != ptCurrent.Y)
                        {
                            if (null == sequence.InsertTempo(new VSMRelTick((int)ptCurrent.X), (int)ptCurrent.Y))
                            {
                                ShowErrorAndFinish(Properties.Resources.MsgBox_Add_Tempo_Error);
                                transaction.Result = false;
                                return;
                            }
                        }
                    }

                    ptPrevious = ptCurrent;
                }
            }

            FinishBehavior();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (BehaviorMode.TempoInsert != Mode)
            {
                return;
            }

            // No transaction is opened on this path; the drag preview is ended and the gesture
            // returns to Idle.
            AssociatedObject.EndTempoDrag();

            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
}
