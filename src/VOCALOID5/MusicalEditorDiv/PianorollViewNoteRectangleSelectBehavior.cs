/*
 * Runs rubber-band note selection while the mode is RectangleSelect. Each mouse move redraws the
 * band from the stored press point and drives edge scrolling. On release the band becomes a
 * rectangle measured in ticks horizontally and view pixels vertically. Every note that
 * UINote.IsHitInside reports inside it is selected, or toggled with Ctrl, and then the band ends
 * and the mode returns to Idle.
 */
using System.Windows;
using System.Windows.Input;
using VSM=Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class PianorollViewNoteRectangleSelectBehavior : PianorollViewBehaviorBase
    {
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
            if (Mode != BehaviorMode.RectangleSelect) {
                return;
            }
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null) {
                return;
            }
            Point pt = args.GetPosition(AssociatedObject);

            // ラバーバンド更新
            AssociatedObject.UpdateRectangleSelection(pt, _s_PtDownPianorollView);

            // スクロールを促す
            vm.HorizontalDragScroll = pt.X;
            vm.VerticalDragScroll = pt.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args) {
            if (Mode != BehaviorMode.RectangleSelect) {
                return;
            }
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null) {
                return;
            }
            Point ptOrigin = _s_PtDownPianorollView;
            Point ptFinish = args.GetPosition(AssociatedObject);
            // Both edges go through CalcViewPositionToTick with the same flag, so the band's X
            // span becomes a tick span.
            VSM.VSMRelTick min = new VSM.VSMRelTick(vm.CalcViewPositionToTick(ptOrigin.X, true));
            VSM.VSMRelTick max = new VSM.VSMRelTick(vm.CalcViewPositionToTick(ptFinish.X, true));
            // Dragging right to left gives max below min; swapping keeps the width non-negative,
            // which Rect requires. E.g. ticks 960 then 480 become min 480, max 960, width 480.
            if (max.Tick < min.Tick) {
                int tempTick = max.Tick;
                max.Tick = min.Tick;
                min.Tick = tempTick;
            }
            // Y stays in view coordinates with no conversion to note numbers, so the rectangle
            // mixes ticks and pixels; vm is passed to IsHitInside alongside it.
            double minNumber = ptOrigin.Y;
            double maxNumber = ptFinish.Y;
            if (maxNumber < minNumber) {
                double temp = maxNumber;
                maxNumber = minNumber;
                minNumber = temp;
            }
            Rect rcRectangle = new Rect(min.Tick, minNumber, max.Tick - min.Tick, maxNumber - minNumber);
            foreach (UIControl note in AssociatedObject.xCanvasNote.VirtualChildren) {
                UINote n = note as UINote;
                if (n?.IsHitInside(vm, rcRectangle) == true) {
                    // With Ctrl each hit note flips its selection; without it, hits are only
                    // added. Notes outside the band keep their current selection in both cases.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
                        n.Note.IsSelected = !(n.Note.IsSelected);
                    } else {
                        n.Note.IsSelected = true;
                    }
                }
            }
            // One view update after the loop covers every note whose selection changed.
            vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);

            AssociatedObject.EndRectangleSelection();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            // Mode goes to Idle before capture is released, so the resulting LostMouseCapture
            // returns early.
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// Lost capture drops the band with no change to selection.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.RectangleSelect) {
                return;
            }
            AssociatedObject.EndRectangleSelection();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }
    }
}
