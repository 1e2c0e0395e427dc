/*
 * Turns a press on the master track into a new master volume breakpoint, driven by the shared
 * base.Mode value. While Mode is BreakPointInsertWait, the first mouse move hands the gesture over
 * to BreakPointInsert with a pencil thumbnail. Releasing the button without moving instead inserts
 * one breakpoint at the press point _s_PtDownOnView. The insert runs inside a Transaction on the
 * sequence: breakpoints already at that tick are removed first, then the new one is added. A lost
 * capture ends the drag and returns to Idle.
 */
using System;
using System.Windows.Input;

using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// コントロールの動作を拡張するクラス。
    /// </summary>
    public class MasterTrackViewBreakPointInsertWaitBehavior : MasterTrackViewBehaviorBase
    {
        /// <summary>
        /// The OnAttached for MasterTrackViewBreakPointInsertWaitBehavior.
        /// </summary>
        protected override void OnAttached()
        {
            // Subscribes after the base setup; OnDetaching removes the same three handlers so a
            // detached behavior stops reacting to the view.
            base.OnAttached();
            this.AssociatedObject.MouseMove += OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// The OnDetaching for MasterTrackViewBreakPointInsertWaitBehavior.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// OnMouseMove event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // Several behaviors listen to the same view events, so each handler acts only while
            // Mode holds its own value.
            if (base.Mode != BehaviorMode.BreakPointInsertWait)
            {
                return;
            }

            System.Windows.Point pt = args.GetPosition(this.AssociatedObject.xCanvasGrid);
            this.AssociatedObject.UpdateDragPencilThumbnail(pt);
            this.AssociatedObject.Cursor = VocCursors.Pencil;
            // Switching the mode makes this handler and the button-up handler ignore later events,
            // so the thumbnail update here happens once per press.
            base.Mode = BehaviorMode.BreakPointInsert;
        }

        /// <summary>
        /// OnMouseLeftButtonUp event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">The MouseButtonEventArgs instance containing the event data.</param>
        private void OnMouseLeftButtonUp(
            object sender,
            MouseButtonEventArgs args)
        {
            if (base.Mode != BehaviorMode.BreakPointInsertWait)
            {
                return;
            }

            // Shared cleanup for every exit: it clears thumbnails and drag points and restores the
            // cursor. Mode becomes Idle before capture is released, so the LostMouseCapture raised
            // by the release finds the mode changed and returns early.
            Action finish = () =>
            {
                this.AssociatedObject.xThumbnailCanvas.Children.Clear();
                this.AssociatedObject.DragPoints.Clear();
                base.Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            };

            Action<string> endWithError = (message) =>
            {
                // エラー処理
                MessageBoxDeliverer.GeneralError(
                    System.Windows.Application.Current.MainWindow,
                    message);

                // 終了処理
                finish.Invoke();
                return;
            };

            TrackEditorViewModel vm = this.AssociatedObject.DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                finish.Invoke();
                return;
            }

            using (Transaction transaction = new Transaction(vm.Sequence, enable: true))
            {

                // ConvertViewPointToMasterVolumeValue rewrites the copied press point in place: X
                // becomes the tick and Y the volume value, both truncated by the int casts below,
                // so 123.9 becomes 123.
                System.Windows.Point pt = _s_PtDownOnView;
                this.AssociatedObject.ConvertViewPointToMasterVolumeValue(ref pt);

                // 重ね打ちしている可変点を削除する
                transaction.Result = this.AssociatedObject.RemoveMasterVolume(
                    start: (int)pt.X,
                    end: (int)pt.X,
                    isAllDelete: true);
                // If removing the breakpoints at that tick fails, the error is shown and nothing
                // is inserted.
                if (!transaction.Result)
                {
                    endWithError(Resources.MsgBox_Delete_MasterVolume_Error);
                    return;
                }

                // CTRLキー押下時にDragending処理で値をデフォルトに設定する
                int newValue;
                // Without Ctrl, Y is clamped into MinValue..MaxValue, so a value above MaxValue
                // becomes MaxValue and one below MinValue becomes MinValue.
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    newValue = WIVSMVolume.DefaultValue;
                }
                else
                {
                    newValue = Math.Max(WIVSMVolume.MinValue, Math.Min(WIVSMVolume.MaxValue, (int)pt.Y));
                }

                // 最後にその位置にブレイクポイントを挿入する
                var mv = _vm.Sequence.InsertMasterVolume(
                    new VSMRelTick((int)pt.X),
                    newValue);
                // A null result means the insert failed; Result is set false only after the error
                // dialog and cleanup have already run.
                if (mv == null)
                {
                    endWithError(Resources.MsgBox_Add_MasterVolume_Error);
                    transaction.Result = false;
                    return;
                }
            }
            // On success, cleanup runs after the transaction is disposed; the error paths clean up
            // inside the using block instead.
            finish.Invoke();
        }

        /// <summary>
        /// OnLostMouseCapture event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (base.Mode != BehaviorMode.BreakPointInsertWait)
            {
                return;
            }

            // Lost capture in wait mode ends the breakpoint drag and returns to Idle without
            // inserting anything.
            this.AssociatedObject.EndBreakPointDrag();
            base.Mode = BehaviorMode.Idle;
        }
    }
}
