/*
 * Handles the time between pressing the pencil in the parameter view and either moving or
 * releasing, while Mode is ParameterInsertWait. The first mouse move converts the pointer into a
 * tick and a value, starts the pencil preview, and switches the mode to ParameterInsert. From then
 * on, handlers that check that mode, such as ParameterViewParameterInsertBehavior, take over. A
 * release without any move writes a single controller event at the stored press point
 * _s_PtDownParameterControl inside a Transaction; for Velocity and Mouth nothing is written. The
 * release path ends with thumbnails and drag points cleared, the cursor reset and the mode set to
 * Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// 演奏パラメーター挿入モード中のビヘイビア。
    /// </summary>
    public class ParameterViewParameterInsertWaitBehavior : ParameterViewBehaviorBase
    {
        /// <summary>
        /// Each handler acts only while Mode is ParameterInsertWait.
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
            if (this.Mode != BehaviorMode.ParameterInsertWait)
            {
                return;
            }

            var mev = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            var part = mev?.ActivePart;
            // Unlike the drag handler, a missing active part here just leaves the mode and capture
            // unchanged.
            if (part == null)
            {
                return;
            }

            Point pt = args.GetPosition(this.AssociatedObject);
            // X always passes false as the second argument here, even for Velocity and Mouth,
            // where the drag handler passes true.
            pt.X = mev.CalcViewPositionToTick(pt.X, false);
            if (this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                // Same 0 to 127 mapping as during the drag: the top edge gives 127 and the bottom
                // edge gives 0.
                pt.Y = 127 - (int)(pt.Y / this.AssociatedObject.ActualHeight * 127);
                pt.Y = ((127 < pt.Y) ? 127 : ((pt.Y < 0) ? 0 : pt.Y));
            }
            else
            {
                VSMControllerType cttype = Common.CtrlParamTypeToVSMControllerType(this.AssociatedObject.ControlParameterType);
                // The same formulas as in ParameterViewParameterInsertBehavior, so this first
                // preview point uses the same value scale as the drag that follows.
                if(cttype == VSMControllerType.PitchBend || cttype == VSMControllerType.Exciter || cttype == VSMControllerType.Character) {
                    pt.Y = part.GetMaxControllerValue(cttype) - part.GetMinControllerValue(cttype) - (int)(pt.Y / this.AssociatedObject.ActualHeight * (part.GetMaxControllerValue(cttype) - part.GetMinControllerValue(cttype))) - part.GetMaxControllerValue(cttype);
                } else {
                    pt.Y = part.GetMaxControllerValue(cttype) - (int)(pt.Y / this.AssociatedObject.ActualHeight * part.GetMaxControllerValue(cttype));
                }
                pt.Y = ((part.GetMaxControllerValue(cttype) < pt.Y) ? part.GetMaxControllerValue(cttype) : (pt.Y < part.GetMinControllerValue(cttype) ? part.GetMinControllerValue(cttype) : pt.Y));
            }

            // This is the first point handed to the pencil preview, before the mode changes.
            this.AssociatedObject.UpdateDragPencilThumbnail(pt);

            // カーソルを鉛筆型に戻す
            this.AssociatedObject.Cursor = VocCursors.Pencil;

            // From here on these handlers ignore events; the next move and the release are handled
            // under ParameterInsert.
            this.Mode = BehaviorMode.ParameterInsert;
        }


        /// <summary>
        /// A release that arrives while still in ParameterInsertWait means no move was seen since
        /// the press, so at most one point is written.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterInsertWait)
            {
                return;
            }

            // Setting Idle before ReleaseMouseCapture keeps OnLostMouseCapture, which the release
            // raises, from acting on this gesture.
            var finish = new Action(() =>
            {
                this.AssociatedObject.ClearThumbObjects();
                this.AssociatedObject.DragPoints.Clear();

                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();     // 必要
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

            using (var tr = new Transaction(mev.Sequence, true))
            {
                // Velocity and Mouth get no single-point insert; the transaction closes with
                // nothing done and finish runs.
                if (this.AssociatedObject.ControlParameterType != ControlParameterTypeEnum.Velocity && this.AssociatedObject.ControlParameterType != ControlParameterTypeEnum.Mouth)
                {
                    // 既存のコントローラーを削除
                    int pt = mev.CalcViewPositionToTick(_s_PtDownParameterControl.X, false);
                    // The press X becomes an absolute tick and is then made relative to the part.
                    // The same tick is used for removal and insertion, so any event already at
                    // that tick is replaced.
                    var relTick = new VSMRelTick(pt - part.AbsPosition.Tick);
                    tr.Result = mev.RemoveControlParameter(relTick.Tick, relTick.Tick, true);
                    if (tr.Result == false)
                    {
                        showerror(Properties.Resources.MsgBox_Delete_ControlParameter_Error);
                        return;
                    }

                    VSMControllerType cttype = Common.CtrlParamTypeToVSMControllerType(this.AssociatedObject.ControlParameterType);
                    int value;
                    // Holding Ctrl inserts the controller's default value instead of the value
                    // under the press point.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                    {
                        value = part.GetDefaultControllerValue(cttype);
                    }
                    else
                    {
                        // The press Y is mapped with the same formulas as the move handler and
                        // then clamped. For example, with max 100 and a press at a quarter of the
                        // height, the value is 75.
                        value = (int)_s_PtDownParameterControl.Y;
                        if(cttype == VSMControllerType.PitchBend || cttype == VSMControllerType.Exciter || cttype == VSMControllerType.Character) {
                            value = part.GetMaxControllerValue(cttype) - part.GetMinControllerValue(cttype) - (int)(value / this.AssociatedObject.ActualHeight * (part.GetMaxControllerValue(cttype) - part.GetMinControllerValue(cttype))) - part.GetMaxControllerValue(cttype);
                        }else {
                            value = part.GetMaxControllerValue(cttype) - (int)(value / this.AssociatedObject.ActualHeight * part.GetMaxControllerValue(cttype));
                        }
                        value = part.GetMaxControllerValue(cttype) < value ? part.GetMaxControllerValue(cttype) : (value < part.GetMinControllerValue(cttype) ? part.GetMinControllerValue(cttype) : value);
                    }

                    // 1点挿入
                    if (part.InsertController(relTick, cttype, value) == null)
                    {
                        showerror(Properties.Resources.MsgBox_Add_ControlParameter_Error);
                        // showerror has already run finish; tr.Result false is set before the
                        // return disposes the transaction.
                        tr.Result = false;
                        return;
                    }
                }
            }

            finish();
        }


        /// <summary>
        /// Losing capture while waiting only resets the mode to Idle; thumbnails, drag points and
        /// the cursor are left as they are.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterInsertWait)
            {
                return;
            }

            this.Mode = BehaviorMode.Idle;
        }

      #endregion
    }
}
