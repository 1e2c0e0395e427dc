/*
 * Waits after a pencil press to tell a click from a drag. Any move starts the preview and hands
 * over to TempoInsert; no dead zone is checked. A release without moving inserts a single tempo at
 * the press point inside one transaction, replacing any tempo at that tick. Losing capture ends
 * the gesture and returns to Idle.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region using directives

    using System.Windows;
    using System.Windows.Input;
    using Ralleria.VOCALOID.VSM;

    #endregion

    public class TempoTrackViewTempoInsertWaitBehavior : TempoTrackViewBehaviorBase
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
            if (BehaviorMode.TempoInsertWait != Mode)
            {
                return;
            }

            Point ptOnViewCanvasGrid = args.GetPosition(AssociatedObject.xCanvasGrid);

            AssociatedObject.UpdateDragPencilThumbnail(ptOnViewCanvasGrid);
            AssociatedObject.Cursor = VocCursors.Pencil;

            Mode = BehaviorMode.TempoInsert;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (BehaviorMode.TempoInsertWait != Mode)
            {
                return;
            }

            // Clears the preview canvas and drag points directly. Mode is Idle before capture is
            // released, so the resulting LostMouseCapture is ignored.
            void FinishBehavior()
            {
                AssociatedObject.xThumbnailCanvas.Children.Clear();
                AssociatedObject.DragPoints.Clear();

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

            if (vm == null)
            {
                FinishBehavior();
                return;
            }

            using (Transaction transaction = new(vm.Sequence, true))
            {
                // The press point, in view coordinates, is converted in place to tick (X) and
                // tempo (Y).
                Point point = _s_PtDownOnView;
                AssociatedObject.ConvertViewPointToTempoValue(ref point);

                // Removing over the range X..X clears any tempo already at that tick before the
                // insert.
                transaction.Result = AssociatedObject.RemoveTempo((int)point.X, (int)point.X, true);
                if (!transaction.Result)
                {
                    ShowErrorAndFinish(Properties.Resources.MsgBox_Delete_Tempo_Error);
                    return;
                }

                int tempo;
                // Ctrl is read at release time, not at the press; with it held the default tempo
                // is inserted instead of the clicked value.
                bool isCtrlPressed = 0 != (Keyboard.Modifiers & ModifierKeys.Control);
                if (isCtrlPressed)
                {
                    tempo = WIVSMTempo.DefaultValue;
                }
                else
                {
                    // Without Ctrl the clicked value is clamped to the tempo range: a value below
                    // MinValue becomes MinValue, and one above MaxValue becomes MaxValue.
                    tempo = (int)point.Y;
                    if (tempo < WIVSMTempo.MinValue)
                    {
                        tempo = WIVSMTempo.MinValue;
                    }
                    else if (WIVSMTempo.MaxValue < tempo)
                    {
                        tempo = WIVSMTempo.MaxValue;
                    }
                }

                if (null == _vm.Sequence.InsertTempo(new VSMRelTick((int)point.X), tempo))
                {
                    ShowErrorAndFinish(Properties.Resources.MsgBox_Add_Tempo_Error);
                    // Result is set to false before the using block disposes the transaction.
                    transaction.Result = false;
                    return;
                }
            }

            FinishBehavior();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (BehaviorMode.TempoInsertWait != Mode)
            {
                return;
            }

            // Capture can be lost before any move, so the preview is ended on this path too.
            AssociatedObject.EndTempoDrag();

            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
}
