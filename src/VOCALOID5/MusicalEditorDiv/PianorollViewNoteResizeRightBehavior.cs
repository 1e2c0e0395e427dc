/*
 * Handles a right-edge note resize and acts only while the shared Mode is NoteResizeRight. Each
 * move redraws the thumbnails in xCanvasThumbnail from the press point and the target note, and
 * passes the pointer to the view model's drag-scroll values. A left-button release writes the
 * thumbnails' lengths into their notes in one transaction. Losing mouse capture drops the
 * thumbnails without editing anything.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VSM = Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// Right-edge resize: the end moves while the start stays fixed, so each changed note gets
    /// only a new duration.
    /// </summary>
    public class PianorollViewNoteResizeRightBehavior : PianorollViewBehaviorBase
    {
        /// <summary>
        /// Handlers are attached to the associated view, and OnDetaching removes the same three.
        /// </summary>
        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching() {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args) {
            // The three handlers share Mode with other behaviors and ignore events while another
            // operation is running.
            if (Mode != BehaviorMode.NoteResizeRight) {
                return;
            }
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null) {
                return;
            }
            // Position relative to the view, used both for the thumbnail and for the scroll
            // request.
            Point pt = args.GetPosition(AssociatedObject);

            // アイテムのサイズ変更中
            AssociatedObject.UpdateResizeRightObjectThumbnail(pt, _s_PtDownPianorollView, _s_targetNote);

            //  スクロールを促す
            vm.HorizontalDragScroll = pt.X;
            vm.VerticalDragScroll = pt.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args) {
            if (Mode != BehaviorMode.NoteResizeRight) {
                return;
            }
            // 共通な終了処理
            Action finish = () => {
                AssociatedObject.xCanvasThumbnail.Children.Clear();
                // Mode goes to Idle before ReleaseMouseCapture, so the LostMouseCapture raised by
                // that release finds Idle and returns at once.
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            };

            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            // Without an active part, the thumbnails are discarded and no note is edited.
            if (vm?.ActivePart == null) {
                finish();       // 終了処理
                return;
            }

            using (Transaction tx = new Transaction(vm.Sequence, true)) {
                // The thumbnails hold the new lengths; children that are not note thumbnails are
                // skipped.
                foreach (object obj in AssociatedObject.xCanvasThumbnail.Children) {
                    UIThumbNote thumb = obj as UIThumbNote;
                    if (thumb?.Note == null) {
                        continue;
                    }

                    // Only notes whose length changed are edited.
                    if (thumb.Note.Duration.Tick != thumb.Length) {
                        // The first failure stops the loop and shows a single error.
                        tx.Result = thumb.Note.SetDuration(thumb.Length);
                        if (!tx.Result) {
                            break;
                        }

                        // ノートが縮んだ結果、HMM発音タイミングがはみ出た場合は発音タイミングを再設定する。
                        //（注：ノート編集中の描画と連携しない（パフォーマンス悪化防止のt））
                        if (thumb.Note.Duration.Tick < thumb.Note.HmmWeightDuration) {
                            // Example: a note shrunk from 480 to 240 ticks with HmmWeightDuration
                            // 300 gets 240.
                            tx.Result = thumb.Note.SetHmmWeightDuration(thumb.Note.Duration.Tick);
                            if (!tx.Result) {
                                break;
                            }
                        }
                        // ノートが縮んだ結果、VBR開始タイミングがはみ出た場合はVBR開始タイミングを再設定する。
                        //（注：ノート編集中の描画と連携しない（パフォーマンス悪化防止のt））
                        if (thumb.Note.Duration.Tick < thumb.Note.VibratoDuration) {
                            // The same clamp for the vibrato length, checked against the duration
                            // after the change.
                            tx.Result = thumb.Note.SetVibratoDuration(thumb.Note.Duration.Tick);
                            if (!tx.Result) {
                                break;
                            }
                        }
                    }
                }
                // Checked inside the using block, so the error is shown before the transaction is
                // disposed.
                if (!tx.Result) {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Edit_Note_Error);
                }
            } // using transaction

            finish();       // 終了処理
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.NoteResizeRight) {
                return;
            }
            // Cancel path: nothing is written, and capture is already gone, so it is not released
            // again.
            AssociatedObject.xCanvasThumbnail.Children.Clear();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }
    }
}
