/*
 * Handles a pencil drag that draws performance parameter values while Mode is ParameterInsert.
 * Each mouse move turns the pointer position into a tick and a value, passes it to
 * UpdateDragPencilThumbnail for the preview, and keeps the view scrolling with the pointer. On
 * release the DragPoints are written in one Transaction. For Velocity and Mouth, each note inside
 * the dragged tick range gets a value interpolated from the points. For other controller types,
 * the range is cleared and new controller events are inserted. Every exit path clears the
 * thumbnails and drag points, resets the cursor and returns the mode to Idle.
 */
using Ralleria.VOCALOID.VSM;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// 演奏パラメーター挿入モード中のビヘイビア。
    /// </summary>
    public class ParameterViewParameterInsertBehavior : ParameterViewBehaviorBase
    {
        /// <summary>
        /// Subscribes to moves, left-button release and capture loss. Each handler first checks
        /// Mode, so events outside ParameterInsert are ignored.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        /// <summary>
        /// Removes the same three handlers, so a detached instance no longer reacts to the view's
        /// mouse events.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }


      #region イベント処理

        /// <summary>
        /// The view holds mouse capture during the drag, so moves outside its bounds still arrive
        /// here; positions outside the view are clamped below.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterInsert)
            {
                return;
            }

            var mev = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            var part = mev?.ActivePart;
            // Without an active part there is nothing to draw into, so the drag is abandoned the
            // same way a release would end it, including releasing capture.
            if (part == null)
            {
                this.AssociatedObject.ClearThumbObjects();
                this.AssociatedObject.DragPoints.Clear();

                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // The position is rewritten in place: X becomes a tick and Y becomes a parameter
            // value, with the top edge of the view giving the largest value.
            Point pt = args.GetPosition(this.AssociatedObject);
            // Velocity and Mouth are note properties on a fixed 0 to 127 scale. They pass true as
            // the second argument of CalcViewPositionToTick, where controllers pass false.
            if(this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth) {
                pt.X = mev.CalcViewPositionToTick(pt.X, true);
                // Example: with ActualHeight 200 and pointer Y 50, 50 / 200 * 127 = 31.75
                // truncates to 31, giving 127 - 31 = 96.
                pt.Y = 127 - (int)(pt.Y / this.AssociatedObject.ActualHeight * 127);
                pt.Y = ((127 < pt.Y) ? 127 : ((pt.Y < 0) ? 0 : pt.Y));
            } else {
                pt.X = mev.CalcViewPositionToTick(pt.X, false);
                VSMControllerType cttype = Common.CtrlParamTypeToVSMControllerType(this.AssociatedObject.ControlParameterType);
                // These three types are scaled across the whole span from minimum to maximum and
                // then shifted down by the maximum. For example, with max 64 and min -64, the top
                // edge gives 128 - 0 - 64 = 64, mid height gives 128 - 64 - 64 = 0, and the bottom
                // edge gives 128 - 128 - 64 = -64.
                if(cttype == VSMControllerType.PitchBend || cttype == VSMControllerType.Exciter || cttype == VSMControllerType.Character) {
                    pt.Y = part.GetMaxControllerValue(cttype) - part.GetMinControllerValue(cttype) - (int)(pt.Y / this.AssociatedObject.ActualHeight * (part.GetMaxControllerValue(cttype) - part.GetMinControllerValue(cttype))) - part.GetMaxControllerValue(cttype);
                } else {
                    // Other controllers scale from 0 at the bottom edge to the maximum at the top.
                    // For example, max 100 at a quarter of the height gives 100 - 25 = 75.
                    pt.Y = part.GetMaxControllerValue(cttype) - (int)(pt.Y / this.AssociatedObject.ActualHeight * part.GetMaxControllerValue(cttype));
                }
                // Clamps to the part's limits, which catches captured pointer positions above or
                // below the view.
                pt.Y = ((part.GetMaxControllerValue(cttype) < pt.Y) ? part.GetMaxControllerValue(cttype) : (pt.Y < part.GetMinControllerValue(cttype) ? part.GetMinControllerValue(cttype) : pt.Y));
            }

            // The converted point, not the view coordinate, goes to the preview; the release
            // handler likewise reads DragPoints as ticks in X and values in Y.
            this.AssociatedObject.UpdateDragPencilThumbnail(pt);

            // カーソルを鉛筆型に戻す
            this.AssociatedObject.Cursor = VocCursors.Pencil;

            // 水平スクロール処理
            mev.HorizontalDragScroll = args.GetPosition(AssociatedObject).X;   // スクロールは移動量ではなく座標位置を与える
        }


        /// <summary>
        /// Commits the drag. The first and last DragPoints are used as the ends of the edited
        /// range, and the interpolation walks the points assuming their ticks rise from first to
        /// last.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterInsert)
            {
                return;
            }

            // finish sets Mode to Idle before releasing capture. The LostMouseCapture raised by
            // ReleaseMouseCapture therefore finds the mode already changed and does nothing.
            var finish = new Action(() =>
            {
                this.AssociatedObject.ClearThumbObjects();
                this.AssociatedObject.DragPoints.Clear();

                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();     // 必要
            });
            // Reports a failure on the main window and then ends the drag. Callers return right
            // after, leaving the using block with tr.Result false.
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

            // All edits from this release go through one transaction on the sequence, and every
            // early return leaves it through the using block with tr.Result as set at that point.
            using (var tr = new Transaction(mev.Sequence, true))
            {
                if (this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
                {
                    // 先頭の音符から順番に、同じtickのベロシティを探して設定していく
                    foreach (UIControl ctrl in this.AssociatedObject.xCanvasBreakPoint.VirtualChildren)
                    {
                        // Only note bars count; other break point controls and bars without a note
                        // are skipped.
                        var bar = ctrl as UIBar;
                        if (bar?.Note == null)
                        {
                            continue;
                        }

                        // The note's absolute tick must lie between the first and last drag point,
                        // inclusive.
                        if (this.AssociatedObject.DragPoints[0].X <= bar.Note.AbsPosition.Tick && bar.Note.AbsPosition.Tick <= this.AssociatedObject.DragPoints[this.AssociatedObject.DragPoints.Count - 1].X)
                        {
                            // 指定範囲内の音符
                            int value = 0;

                            // (-1, -1) marks that no earlier point has been seen yet, so the first
                            // drag point can only match exactly and never serves as an
                            // interpolation end.
                            Point prevPt = new Point(-1, -1);
                            foreach (var dragPt in this.AssociatedObject.DragPoints)
                            {
                                if (dragPt.X == bar.Note.AbsPosition.Tick)
                                {
                                    value = (int)dragPt.Y;
                                    break;
                                }

                                // The first point past the note is interpolated linearly with the
                                // point before it. Example: prev (100, 40), next (200, 80) and a
                                // note at tick 150 give 40 + 40 * 50 / 100 = 60.
                                if (bar.Note.AbsPosition.Tick < dragPt.X && prevPt.X != -1 && prevPt.Y != -1)
                                {
                                    value = (int)(prevPt.Y + (dragPt.Y - prevPt.Y) * (bar.Note.AbsPosition.Tick - prevPt.X) / (dragPt.X - prevPt.X));
                                    break;
                                }
                                prevPt = dragPt;
                            }
                            // If no point matched, value stays 0; either way the result is clamped
                            // to 0 to 127.
                            value = value < 0 ? 0 : 127 < value ? 127 : value;

                            // tr.Result is reset for each note, so a failure on any note stops the
                            // loop and leaves the transaction with false.
                            tr.Result = false;
                            if (this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity)
                            {
                                bar.Note.NoteVelocity = value;
                                bar.ToolTip = string.Format("{0}", value);
                                tr.Result = true;
                            }
                            else
                            {
                                // Mouth changes the expression's Opening through a get, modify,
                                // set round trip, and SetNoteExpression reports whether it
                                // succeeded.
                                var noteex = bar.Note.GetNoteExpression();
                                noteex.Opening = value;
                                tr.Result = bar.Note.SetNoteExpression(noteex);
                                bar.ToolTip = string.Format("{0}", value);
                            }
                            if (tr.Result == false)
                            {
                                showerror(Properties.Resources.MsgBox_Edit_Note_Error);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // 既存のコントローラーを削除
                    int tick0 = (int)this.AssociatedObject.DragPoints[0].X - part.AbsPosition.Tick;
                    int tick1 = (int)this.AssociatedObject.DragPoints[this.AssociatedObject.DragPoints.Count - 1].X - part.AbsPosition.Tick;
                    // Existing events between the two part-relative ticks are cleared before the
                    // drawn points are inserted, so old and new values do not mix inside the
                    // range.
                    tr.Result = mev.RemoveControlParameter(tick0, tick1, true);
                    if (tr.Result == false)
                    {
                        showerror(Properties.Resources.MsgBox_Delete_ControlParameter_Error);
                        return;
                    }

                    // ドラッグポイントからコントローラーを挿入する
                    VSMControllerType cttype = Common.CtrlParamTypeToVSMControllerType(this.AssociatedObject.ControlParameterType);

                    // first forces an insert at the first usable point even when later points
                    // repeat its value.
                    bool first = true;
                    Point prevPt = new Point();
                    foreach (var dragPt in this.AssociatedObject.DragPoints)
                    {
                        if (dragPt.X < 0)
                        {
                            // 演奏パラメーター開始位置より前は無視する
                            continue;
                        }

                        if (first)
                        {
                            // InsertController returns null on failure; its tick is made relative
                            // to the part start, like the removal range.
                            if (part.InsertController(new VSMRelTick((int)dragPt.X - part.AbsPosition.Tick), cttype, (int)dragPt.Y) == null)
                            {
                                showerror(Properties.Resources.MsgBox_Add_ControlParameter_Error);
                                tr.Result = false;
                                return;
                            }
                            first = false;
                            prevPt = dragPt;
                            continue;
                        }

                        // Later points are inserted only where the value differs from the point
                        // just before, so a flat run keeps only its first point. For example,
                        // values 10, 10, 10, 20 insert at the first and fourth points. prevPt
                        // advances even when nothing is inserted.
                        if (prevPt.Y != dragPt.Y && part.InsertController(new VSMRelTick((int)dragPt.X - part.AbsPosition.Tick), cttype, (int)dragPt.Y) == null)
                        {
                            showerror(Properties.Resources.MsgBox_Add_ControlParameter_Error);
                            tr.Result = false;
                            return;
                        }
                        prevPt = dragPt;
                    }
                }
            }

            // Runs once the using block has disposed the transaction, on the success path only;
            // failure paths already called finish through showerror.
            finish();
        }


        /// <summary>
        /// Capture can be lost without a button release. This only cleans up, without calling
        /// ReleaseMouseCapture, and nothing drawn so far is written to the part.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterInsert)
            {
                return;
            }

            this.AssociatedObject.ClearThumbObjects();
            this.AssociatedObject.DragPoints.Clear();

            this.AssociatedObject.Cursor = null;
            this.Mode = BehaviorMode.Idle;
        }

      #endregion
    }
}
