/*
 * Finishes a note drag on the piano roll while the mode is NoteMove. During mouse moves it redraws
 * the thumbnails in xCanvasThumbnail from the press point and target note held by the base class.
 * It also switches the cursor between duplicate and move, and passes the pointer position to the
 * view model for edge scrolling. On left-button release it turns the drag into a tick offset and a
 * note-number offset. Inside one Transaction it then either duplicates the dragged notes (Alt
 * held) or moves them, and shifts the selected control parameters by the same tick offset. Losing
 * capture drops the thumbnails and returns to Idle without editing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class PianorollViewNoteMoveBehavior : PianorollViewBehaviorBase
    {
        /// <summary>
        /// Hooks the three mouse events on the piano-roll view; each handler returns at once unless
        /// Mode is NoteMove, so this behavior can stay attached next to behaviors for other modes.
        /// </summary>
        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// Unhooks exactly the handlers added in OnAttached so the view stops calling into a
        /// detached behavior.
        /// </summary>
        protected override void OnDetaching() {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.NoteMove) {
                return;
            }
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null) {
                return;
            }
            Point pt = args.GetPosition(AssociatedObject);

            // アイテムの移動中
            AssociatedObject.UpdateDragObjectThumbnail(pt, _s_PtDownPianorollView, _s_targetNote);

            // カーソル形状変更
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) {
                // 複製時
                if (!ReferenceEquals(AssociatedObject.Cursor, VocCursors.Duplicate)) {
                    // The cursor is only reassigned when it differs, so repeated move events do
                    // not set it again; this is only a preview, because the release reads
                    // Keyboard.Modifiers again to decide between duplicate and move.
                    AssociatedObject.Cursor = VocCursors.Duplicate;
                }
            } else {
                // 移動時
                if (!ReferenceEquals(AssociatedObject.Cursor, Cursors.Hand)) {
                    AssociatedObject.Cursor = Cursors.Hand;
                }
            }

            // スクロールを促す
            vm.HorizontalDragScroll = pt.X;
            vm.VerticalDragScroll = pt.Y;
        }

        /// <summary>
        /// Commits the drag. After the mode check, every exit path runs finish: directly, through
        /// failure, or after the transaction block. So the thumbnails are cleared, the mode returns
        /// to Idle and capture is released even when an edit fails.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args) {
            if (Mode != BehaviorMode.NoteMove) {
                return;
            }
            // 共通な終了処理
            Action finish = () => {
                AssociatedObject.xCanvasThumbnail.Children.Clear();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                // Mode is set to Idle before capture is released, so the LostMouseCapture raised
                // by ReleaseMouseCapture finds the mode is no longer NoteMove and
                // OnLostMouseCapture returns early.
                AssociatedObject.ReleaseMouseCapture();
            };

            // 失敗メッセージ呼び出し込み終了処理
            Action<string> failure = message => {
                // Shows the error over the main window and then cleans up; every caller leaves
                // tx.Result false, so the transaction is disposed with a failed result.
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
                finish();
            };

            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            WIVSMMidiPart part = vm?.ActivePart;
            if (part == null) {
                finish();
                return;
            }
            Point pt = args.GetPosition(AssociatedObject);

            int offsetTick = 0, offsetNumber = 0;
            // CalcNotePositionOffset fills both offsets by ref; they start at zero, so if it
            // leaves them unchanged the drag counts as no movement.
            AssociatedObject.CalcNotePositionOffset(vm, pt, _s_PtDownPianorollView, _s_targetNote, ref offsetTick, ref offsetNumber);
            // A release at zero offset on both axes only cleans up, and no transaction is created.
            if (offsetTick == 0 && offsetNumber == 0) {
                finish();
                return;
            }

            // All note and controller edits of this release share one Transaction on vm.Sequence.
            // Each step writes its success to tx.Result, and an early return inside the using
            // block still disposes the transaction with the last result set.
            using (Transaction tx = new Transaction(vm.Sequence, true)) {
                // OriginalTime comes from the note's RelPosition, so the part's absolute start is
                // added to get an absolute tick; e.g. part at 1920, OriginalTime 480 and
                // offsetTick 240 give time 2640.
                int offsetBasePartTick = part.AbsPosition.Tick;

                // アイテムの移動終了
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) {
                    // 選択されていないノートを複製する
                    vm.SelectAllNotes(false);

                    foreach (object obj in AssociatedObject.xCanvasThumbnail.Children) {
                        UIThumbNote thumb = obj as UIThumbNote;
                        if (thumb?.Note == null) {
                            continue;
                        }

                        int time = offsetBasePartTick + thumb.OriginalTime + offsetTick;
                        // PrepareNoteInsert may change time through ref and reports whether the
                        // insert can go ahead; on false the drag ends without a message box.
                        tx.Result = vm.PrepareNoteInsert(part, ref time, thumb.Length, false);
                        if (!tx.Result) {
                            finish();
                            return;
                        }

                        // Subtracting the part start turns the absolute tick back into a relative
                        // one; with the example above and time unchanged, 2640 - 1920 = 720.
                        WIVSMNote vsmNote = vm.DuplicateNote(part, new VSMRelTick(time - part.AbsPosition.Tick), thumb.Note);
                        if (vsmNote == null) {
                            failure(Properties.Resources.MsgBox_Edit_Note_Error);
                            tx.Result = false;
                            return;
                        }

                        // Clamps the target pitch to the MIDI range 0–127: OriginalNumber 120 with
                        // offsetNumber +10 gives 127, and 2 with -5 gives 0.
                        int number = (thumb.OriginalNumber + offsetNumber) < 0 ? 0 : 127 < (thumb.OriginalNumber + offsetNumber) ? 127 : (thumb.OriginalNumber + offsetNumber);
                        // SetNoteNumber is called only when the pitch actually differs, so a pure
                        // time shift makes no pitch edit.
                        if (vsmNote.NoteNumber != number) {
                            tx.Result = vsmNote.SetNoteNumber(number);
                            if (!tx.Result) {
                                failure(Properties.Resources.MsgBox_Edit_Note_Error);
                                return;
                            }
                        }
                        vsmNote.IsSelected = true;
                    }
                    // Control parameters are shifted only for horizontal moves; a pitch-only drag
                    // leaves them where they are.
                    if (offsetTick != 0) {
                        // Each ControlParameterTypeEnum value is mapped to a VSM controller type;
                        // values that map to Unknown, or that have no controllers in the part, are
                        // skipped.
                        foreach (ControlParameterTypeEnum paramType in Enum.GetValues(typeof(ControlParameterTypeEnum))) {
                            switch (paramType) {
                                case ControlParameterTypeEnum.Velocity:
                                case ControlParameterTypeEnum.Mouth:
                                    // NOP：ノートへの移動に連動して移動するパラメータ
                                    break;
                                default:
                                    VSMControllerType vsmType = Common.CtrlParamTypeToVSMControllerType(paramType);
                                    if(vsmType == VSMControllerType.Unknown) {
                                        continue;
                                    }
                                    ulong numController = part.GetNumController(vsmType);
                                    if (numController == 0) {
                                        continue;
                                    }

                                    // Collects the selected controllers of this type in index
                                    // order; the code then treats the first one as the lowest tick
                                    // and the last one as the highest.
                                    List<WIVSMMidiController> copy = new List<WIVSMMidiController>();
                                    for (ulong i = 0; i < numController; i++) {
                                        WIVSMMidiController cont = part.GetController(vsmType, i);
                                        if (cont?.Selected != true) {
                                            continue;
                                        }
                                        copy.Add(cont);
                                    }
                                    if (copy.Count == 0) {
                                        continue;
                                    }

                                    // The destination span is the selected span shifted by
                                    // offsetTick; e.g. a selection from 480 to 960 moved by +240
                                    // clears 720 to 1200 before the copies are placed.
                                    int min = copy[0].RelPosition.Tick + offsetTick;
                                    int max = copy[copy.Count - 1].RelPosition.Tick + offsetTick;

                                    // 移動先にあるカーブを削除
                                    vm.RemoveControlParameter(min, max, false);

                                    List<WIVSMMidiController> dst = new List<WIVSMMidiController>();
                                    int length = copy.Count;
                                    // Leftward shifts are processed from the earliest point and
                                    // rightward shifts from the latest, so each new point lands
                                    // beyond the points still to be processed; the move path below
                                    // uses the same order.
                                    if (offsetTick < 0) {
                                        for (int i = 0; i < length; i++) {
                                            WIVSMMidiController cont = part.DuplicateController(new VSMRelTick(copy[i].RelPosition.Tick + offsetTick), copy[i]);
                                            if (cont == null) {
                                                failure(Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                tx.Result = false;         // 失敗回答
                                                return;
                                            }
                                            dst.Add(cont);
                                        }
                                    } else {
                                        for (int i = length; 0 < i; i--) {
                                            WIVSMMidiController cont = part.DuplicateController(new VSMRelTick(copy[i - 1].RelPosition.Tick + offsetTick), copy[i - 1]);
                                            if (cont == null) {
                                                failure(Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                tx.Result = false;         // 失敗回答
                                                return;
                                            }
                                            dst.Add(cont);
                                        }
                                    }

                                    // 他のパラメータを指定解除する
                                    vm.SelectAllControlParameter(paramType, false);

                                    // Only the copies end up selected for this type, matching how
                                    // the duplicated notes are left selected.
                                    foreach (WIVSMMidiController cont in dst) {
                                        cont.Selected = true;
                                    }
                                    break;
                            }
                        }
                    }
                } else {
                    // 選択されているノートを移動する
                    foreach (object obj in AssociatedObject.xCanvasThumbnail.Children) {
                        UIThumbNote thumb = obj as UIThumbNote;
                        if (thumb?.Note == null) {
                            continue;
                        }
                        // A note is moved only when its current relative tick differs from
                        // OriginalTime + offsetTick; its pitch is still checked below either way.
                        if (thumb.Note.RelPosition.Tick != (thumb.OriginalTime + offsetTick)) {
                            int time = offsetBasePartTick + thumb.OriginalTime + offsetTick;
                            // Here PrepareNoteInsert is called with true, unlike the false passed
                            // in the duplicate path; a false result ends the drag silently, as it
                            // does there.
                            tx.Result = vm.PrepareNoteInsert(part, ref time, thumb.Length, true);
                            if (!tx.Result) {
                                finish();
                                return;
                            }

                            tx.Result = vm.MoveNote(part, new VSMRelTick(time - part.AbsPosition.Tick), thumb.Note);
                            if (!tx.Result) {
                                failure(Properties.Resources.MsgBox_Edit_Note_Error);
                                return;
                            }
                        }

                        int number = (thumb.OriginalNumber + offsetNumber) < 0 ? 0 : 127 < (thumb.OriginalNumber + offsetNumber) ? 127 : (thumb.OriginalNumber + offsetNumber);
                        if (thumb.Note.NoteNumber != number) {
                            tx.Result = thumb.Note.SetNoteNumber(number);
                            if (!tx.Result) {
                                failure(Properties.Resources.MsgBox_Edit_Note_Error);
                                return;
                            }
                        }
                    }

                    // Compares the part's total note count with the number of thumbnails; e.g. a
                    // part of 10 notes where 3 were dragged triggers ResetPhonemes, while dragging
                    // every note in the part skips it. A null G2PA manager is skipped.
                    if (offsetTick != 0 && ((int)part.NumNotes != AssociatedObject.xCanvasThumbnail.Children.Count)) {
                        // ノートの個数に変化がある
                        G2PA.G2PAManager g2PAManager = vm.GetG2PAManager(part);
                        g2PAManager?.ResetPhonemes((IntPtr)part);
                    }
                    // Unlike the duplicate path, this loop runs directly over VSMControllerType
                    // values, skips the three Hmm types, and moves the selected controllers
                    // instead of copying them, leaving selection unchanged.
                    if (offsetTick != 0) {
                        // 移動先にあるコントロールパラメータを削除して次の処理に移らないと落ちる
                        foreach (VSMControllerType vsmType in Enum.GetValues(typeof(VSMControllerType))) {
                            switch (vsmType) {
                                case VSMControllerType.DynamicsHmm:
                                case VSMControllerType.PitchBendHmm:
                                case VSMControllerType.WeightHmm:
                                    // NOP
                                    break;
                                default:
                                    ulong numController = part.GetNumController(vsmType);
                                    if (numController == 0) {
                                        continue;
                                    }

                                    List<WIVSMMidiController> copy = new List<WIVSMMidiController>();
                                    for (ulong i = 0; i < numController; i++) {
                                        WIVSMMidiController cont = part.GetController(vsmType, i);
                                        if (cont?.Selected != true) {
                                            continue;
                                        }
                                        copy.Add(cont);
                                    }
                                    if (copy.Count == 0) {
                                        continue;
                                    }

                                    int min = copy[0].RelPosition.Tick + offsetTick;
                                    int max = copy[copy.Count - 1].RelPosition.Tick + offsetTick;

                                    // The destination range is cleared before any MoveController
                                    // call, and the moves then use the same order rule as the
                                    // duplicate path.
                                    vm.RemoveControlParameter(min, max, false);

                                    int length = copy.Count;
                                    if (offsetTick < 0) {
                                        for (int i = 0; i < length; i++) {
                                            tx.Result = part.MoveController(new VSMRelTick(copy[i].RelPosition.Tick + offsetTick), copy[i]);
                                            if (!tx.Result) {
                                                failure(Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                return;
                                            }
                                        }
                                    } else {
                                        for (int i = length; 0 < i; i--) {
                                            tx.Result = part.MoveController(new VSMRelTick(copy[i - 1].RelPosition.Tick + offsetTick), copy[i - 1]);
                                            if (!tx.Result) {
                                                failure(Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                return;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            } // tx

            // Runs after the using block has disposed the transaction, so the edits are concluded
            // before the thumbnails are cleared and capture is released.
            finish();
        }

        /// <summary>
        /// Capture lost by other means abandons the drag: thumbnails and mode are reset without any
        /// edit, and capture is not released again because it is already gone.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.NoteMove) {
                return;
            }
            AssociatedObject.xCanvasThumbnail.Children.Clear();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }
    }
}
