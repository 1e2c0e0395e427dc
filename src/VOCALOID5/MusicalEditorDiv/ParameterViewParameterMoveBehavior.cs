/*
 * Completes a drag that moves selected performance parameter items while Mode is ParameterMove.
 * Each mouse move updates the move thumbnail, passing the shared offsets _s_HorizontalOffset and
 * _s_VerticalOffset by reference, and switches the cursor between move and duplicate depending on
 * Alt. On release, Velocity and Mouth shift the selected note bars by the vertical distance
 * between press and release. Other controller types have their selected events moved by the stored
 * offsets, or copied there when Alt is held. Edits run inside a Transaction, and every path ends
 * by clearing thumbnails, resetting the cursor and returning to Idle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// 演奏パラメーター移動中のビヘイビア。
    /// </summary>
    public class ParameterViewParameterMoveBehavior : ParameterViewBehaviorBase
    {
        /// <summary>
        /// Handlers act only while Mode is ParameterMove, which
        /// ParameterViewParameterMoveWaitBehavior sets once the move thumbnail has been created.
        /// </summary>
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


      #region イベント処理

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterMove)
            {
                return;
            }

            var mev = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            // Only the view model is needed while moving; the active part is checked at release.
            if (mev == null)
            {
                return;
            }

            // The raw view position is passed on together with the press point and the target.
            // Because both offsets go by reference, the values seen at release come from the last
            // move.
            Point pt = args.GetPosition(this.AssociatedObject);

            // サムネイルの補正位置を計算する
            this.AssociatedObject.UpdateMoveThumbnail(pt, ParameterViewBehaviorBase._s_PtDownParameterControl, ParameterViewBehaviorBase._s_targetControl, ref ParameterViewBehaviorBase._s_HorizontalOffset, ref ParameterViewBehaviorBase._s_VerticalOffset);

            // デュプリケイトモード等のカーソル調整をする
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                // The cursor is only assigned when it actually changes, not on every move.
                if (this.AssociatedObject.Cursor != VocCursors.Duplicate)
                {
                    this.AssociatedObject.Cursor = VocCursors.Duplicate;
                }
            }
            else
            {
                if (this.AssociatedObject.Cursor != Cursors.Hand)
                {
                    this.AssociatedObject.Cursor = Cursors.Hand;
                }
            }

            // 水平スクロール処理
            mev.HorizontalDragScroll = args.GetPosition(AssociatedObject).X;   // スクロールは移動量ではなく座標位置を与える
        }

        /// <summary>
        /// Applies the move using the release position and the offsets left by the last mouse move.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterMove)
            {
                return;
            }

            // Unlike the insert handlers this does not clear DragPoints. Mode becomes Idle before
            // capture is released, so the LostMouseCapture that follows is ignored.
            var finish = new Action(() =>
            {
                this.AssociatedObject.ClearThumbObjects();

                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();    // 必要
            });
            var showerror = new Action<string>((message) =>
            {
                MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, message);
                finish();
            });

            var mev = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            var part = mev?.ActivePart;
            if (part == null)
            {
                finish();
                return;
            }

            // pt stays in view coordinates. Its X is only compared with the press X to find the
            // drag direction, and its Y drives the note value shift.
            Point pt = args.GetPosition(this.AssociatedObject);
            if (this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                using (var tr = new Transaction(mev.Sequence, true))
                {
                    // Press and release Y are both mapped to the 0 to 127 scale, and the shift is
                    // their difference. Example: with height 254, a press at 100 gives 127 - 50 =
                    // 77 and a release at 60 gives 127 - 30 = 97, an offset of 20.
                    Point ptDown = _s_PtDownParameterControl;
                    ptDown.Y = 127 - (int)(ptDown.Y / this.AssociatedObject.ActualHeight * 127);
                    ptDown.Y = ((127 < ptDown.Y) ? 127 : ((ptDown.Y < 0) ? 0 : ptDown.Y));
                    pt.Y = 127 - (int)(pt.Y / this.AssociatedObject.ActualHeight * 127);
                    pt.Y = ((127 < pt.Y) ? 127 : ((pt.Y < 0) ? 0 : pt.Y));
                    int offset = (int)(pt.Y - ptDown.Y);
                    // A zero shift edits nothing; horizontal movement never changes note values.
                    if (offset != 0)
                    {
                        foreach (UIControl ctrl in this.AssociatedObject.xCanvasBreakPoint.VirtualChildren)
                        {
                            var bar = ctrl as UIBar;
                            // Only selected note bars are changed.
                            if (bar?.Note == null || !bar.IsSelected)
                            {
                                continue;
                            }

                            if (this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity)
                            {
                                // Each note gets its own value plus the shared offset, clamped.
                                // Notes near a limit stop there while the others move by the full
                                // offset.
                                int value = bar.Note.NoteVelocity + offset;
                                value = 127 < value ? 127 : value < 0 ? 0 : value;

                                bar.Note.NoteVelocity = value;
                                bar.ToolTip = string.Format("{0}", value);
                            }
                            else
                            {
                                var noteex = bar.Note.GetNoteExpression();
                                int value = noteex.Opening + offset;
                                value = 127 < value ? 127 : value < 0 ? 0 : value;
                                noteex.Opening = value;

                                // A failed SetNoteExpression stops the loop; notes already edited
                                // stay in the transaction, which ends with Result false.
                                if (bar.Note.SetNoteExpression(noteex) == false)
                                {
                                    showerror(Properties.Resources.MsgBox_Edit_Note_Error);
                                    tr.Result = false;
                                    return;
                                }
                                bar.ToolTip = string.Format("{0}", value);
                            }
                        }
                    }
                }
            }
            else
            {
                // An Unknown mapping skips all editing and goes straight to finish.
                VSMControllerType cttype = Common.CtrlParamTypeToVSMControllerType(this.AssociatedObject.ControlParameterType);
                if (cttype != (VSMControllerType.Unknown))
                {
                    // 選択されているコントローラーリストも取得
                    var selectedControllerList = new List<WIVSMMidiController>();
                    // The selection is gathered once, in index order, before any edit; the loops
                    // below work from this list rather than from the part's indices.
                    ulong numCont = part.GetNumController(cttype);
                    for (ulong cont = 0; cont < numCont; ++cont)
                    {
                        var midiCont = part.GetController(cttype, cont);
                        if (midiCont.Selected)
                        {
                            selectedControllerList.Add(midiCont);
                        }
                    }
                    if (selectedControllerList.Count == 0)
                    {
                        // 選択された場合なし
                        finish();
                        return;
                    }
                    // The limits are read once, and every new value is clamped to them.
                    int maxValue = part.GetMaxControllerValue(cttype);
                    int minValue = part.GetMinControllerValue(cttype);

                    // 既存のコントローラーを削除
                    using (var tr = new Transaction(mev.Sequence, true))
                    {
                        if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                        {
                            // The destination range spans the first and last selected events
                            // shifted by the horizontal offset, taking index order as tick order.
                            // Example: selected events at 480 and 960 with offset 240 give 720 to
                            // 1200.
                            int tickBegin = selectedControllerList[0].RelPosition.Tick + _s_HorizontalOffset;
                            int tickEnd = selectedControllerList[selectedControllerList.Count - 1].RelPosition.Tick + _s_HorizontalOffset;
                            // Duplicate mode clears the destination range and the current
                            // selection. The loops below then insert copies and select them,
                            // leaving the original event objects untouched.
                            mev.RemoveControlParameter(tickBegin, tickEnd, true);
                            mev.SelectAllControlParameter(this.AssociatedObject.ControlParameterType, false);

                            // Dragging right walks the list from last to first and dragging left
                            // from first to last, so the events at the leading edge of the drag
                            // are handled first.
                            if (_s_PtDownParameterControl.X < pt.X)
                            {
                                for (int i = selectedControllerList.Count - 1; 0 <= i; i--)
                                {
                                    var curMidiCont = selectedControllerList[i];
                                    if (curMidiCont != null)
                                    {
                                        // Each copy's value is the original value plus
                                        // _s_VerticalOffset, clamped; for example, value 100 with
                                        // offset 40 and max 127 gives 127.
                                        int newValue = curMidiCont.Value + _s_VerticalOffset;
                                        newValue = maxValue < newValue ? maxValue : (newValue < minValue ? minValue : newValue);

                                        var cont = part.InsertController(new VSMRelTick(curMidiCont.RelPosition.Tick + _s_HorizontalOffset), cttype, newValue);
                                        if (cont == null)
                                        {
                                            showerror(Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                            tr.Result = false;
                                            return;
                                        }
                                        // The new copies become the selection in place of the
                                        // cleared one.
                                        cont.Selected = true;
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 0; i < selectedControllerList.Count; i++)
                                {
                                    var curMidiCont = selectedControllerList[i];
                                    if (curMidiCont != null)
                                    {
                                        int newValue = curMidiCont.Value + _s_VerticalOffset;
                                        newValue = maxValue < newValue ? maxValue : (newValue < minValue ? minValue : newValue);

                                        var cont = part.InsertController(new VSMRelTick(curMidiCont.RelPosition.Tick + _s_HorizontalOffset), cttype, newValue);
                                        if (cont == null)
                                        {
                                            showerror(Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                            tr.Result = false;
                                            return;
                                        }
                                        cont.Selected = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            int tickBegin = selectedControllerList[0].RelPosition.Tick + _s_HorizontalOffset;
                            int tickEnd = selectedControllerList[selectedControllerList.Count - 1].RelPosition.Tick + _s_HorizontalOffset;
                            // A plain move clears the destination range with false as the last
                            // argument, unlike duplicate mode, and then moves and changes the
                            // selected events in place.
                            mev.RemoveControlParameter(tickBegin, tickEnd, false);

                            // Same direction rule as in duplicate mode: the leading edge of the
                            // drag is processed first.
                            if (_s_PtDownParameterControl.X < pt.X)
                            {
                                for (int i = selectedControllerList.Count - 1; 0 <= i; i--)
                                {
                                    var curMidiCont = selectedControllerList[i];
                                    if (curMidiCont != null)
                                    {
                                        // オフセット分を移動
                                        if (_s_HorizontalOffset != 0)
                                        {
                                            // MoveController is only called for a nonzero
                                            // horizontal offset, and its result decides whether
                                            // the transaction succeeds.
                                            tr.Result = part.MoveController(new VSMRelTick(curMidiCont.RelPosition.Tick + _s_HorizontalOffset), curMidiCont);
                                            if (tr.Result == false)
                                            {
                                                showerror(Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                return;
                                            }
                                        }

                                        // The value is changed on the same event object after its
                                        // move and clamped like the copies.
                                        int newValue = curMidiCont.Value + _s_VerticalOffset;
                                        curMidiCont.Value = maxValue < newValue ? maxValue : (newValue < minValue ? minValue : newValue);
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 0; i < selectedControllerList.Count; i++)
                                {
                                    var curMidiCont = selectedControllerList[i];
                                    if (curMidiCont != null)
                                    {
                                        // オフセット分を移動
                                        if (_s_HorizontalOffset != 0)
                                        {
                                            tr.Result = part.MoveController(new VSMRelTick(curMidiCont.RelPosition.Tick + _s_HorizontalOffset), curMidiCont);
                                            if (tr.Result == false)
                                            {
                                                showerror(Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                return;
                                            }
                                        }

                                        int newValue = curMidiCont.Value + _s_VerticalOffset;
                                        curMidiCont.Value = maxValue < newValue ? maxValue : (newValue < minValue ? minValue : newValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            finish();
        }


        /// <summary>
        /// Losing capture mid-drag discards the move: only the preview and cursor are reset, and no
        /// event or note is changed.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterMove)
            {
                return;
            }

            this.AssociatedObject.ClearThumbObjects();
            this.AssociatedObject.Cursor = null;

            this.Mode = BehaviorMode.Idle;
        }

      #endregion
    }
}
