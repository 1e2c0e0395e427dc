/*
 * Runs a rubber-band selection of master volume breakpoints while Mode is RectangleSelect. Each
 * mouse move redraws the rectangle from the press point _s_PtDownOnViewCanvasGrid to the pointer
 * in grid coordinates and passes the pointer X to horizontal drag scrolling. On release, the
 * breakpoints inside the final rectangle are selected, or toggled with Ctrl, then the view is
 * refreshed and the mode returns to Idle. Losing capture removes the rectangle without changing
 * any selection.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// コントロールの動作を拡張するクラス。
    /// </summary>
    public class MasterTrackViewRectangleSelectBehavior : MasterTrackViewBehaviorBase
    {
        /// <summary>
        /// The OnAttached for MasterTrackViewRectangleSelectBehavior.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// The OnDetaching for MasterTrackViewRectangleSelectBehavior.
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
            if (base.Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }

            System.Windows.Point pt = args.GetPosition(this.AssociatedObject.xCanvasGrid);
            this.AssociatedObject.UpdateRectangleSelection(pt, _s_PtDownOnViewCanvasGrid);

            // Drag scrolling takes the pointer in the view's own coordinates rather than the
            // grid's.
            pt = args.GetPosition(this.AssociatedObject);
            _vm.HorizontalDragScroll = pt.X;
        }

        /// <summary>
        /// OnMouseLeftButtonUp event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnMouseLeftButtonUp(
            object sender,
            MouseButtonEventArgs args)
        {
            if (base.Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }

            System.Windows.Point ptDownPoint = args.GetPosition(this.AssociatedObject.xCanvasGrid);
            // A Rect built from two points covers both whatever the drag direction: press (100,50)
            // and release (40,80) give X 40, Y 50, width 60, height 30.
            Rect selectRect = new Rect(_s_PtDownOnViewCanvasGrid, ptDownPoint);
            var UIBreakPoints = this.AssociatedObject.FindUIBreakPoints(selectRect);

            // Without Ctrl, each breakpoint found becomes selected.
            if (!_s_IsPressedCtrlKey)
            {
                // 総入れ替えでの選択
                foreach (var uiBreakPoint in UIBreakPoints)
                {
                    uiBreakPoint.BreakPoint.IsSelected = true;
                }
            }
            else
            {
                // With Ctrl, each breakpoint found flips: selected ones become unselected and
                // unselected ones become selected.
                foreach (var uiBreakPont in UIBreakPoints)
                {
                    uiBreakPont.BreakPoint.IsSelected = !uiBreakPont.BreakPoint.IsSelected;
                }
            }

            _vm.DoUpdateView(
                this,
                UpdateViewTypeFlag.MasterVolumeSelection,
                contextArg1: null,
                contextArg2: null);

            // Mode becomes Idle before capture is released, so the LostMouseCapture raised by the
            // release returns early rather than ending the selection twice.
            this.AssociatedObject.EndRectangleSelection();
            this.AssociatedObject.Cursor = null;
            base.Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// OnLostMouseCapture event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (base.Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }

            // On this cancel path the rectangle is removed without applying any selection.
            this.AssociatedObject.EndRectangleSelection();
            this.AssociatedObject.Cursor = null;
            base.Mode = BehaviorMode.Idle;
        }
    }
}
