/*
 * Runs the rectangle selection started in ArrowDragWait. Each move redraws the rectangle from the
 * press point and feeds the drag scroll. The release selects or toggles the break points inside
 * the rectangle. Losing capture removes the rectangle without changing the selection. Both endings
 * return to Idle.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region using directives

    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    #endregion

    public class TempoTrackViewRectangleSelectBehavior : TempoTrackViewBehaviorBase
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
            if (BehaviorMode.RectangleSelect != Mode)
            {
                return;
            }

            // Both rectangle corners are in canvas grid coordinates, whereas the drag scroll below
            // takes the X position in view coordinates.
            Point ptOnView = args.GetPosition(AssociatedObject.xCanvasGrid);

            AssociatedObject.UpdateRectangleSelection(ptOnView, _s_PtDownOnViewCanvasGrid);

            //
            // ドラッグスクロール中であれば、スクロールを更新
            //
            ptOnView = args.GetPosition(AssociatedObject);
            _vm.HorizontalDragScroll = ptOnView.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (BehaviorMode.RectangleSelect != Mode)
            {
                return;
            }

            Point ptOnView = args.GetPosition(AssociatedObject.xCanvasGrid);

            // A Rect built from two points is normalized, so dragging up or left works too: press
            // (100,40) and release (60,10) give X 60, Y 10, width 40, height 30.
            Rect rectBounds = new(_s_PtDownOnViewCanvasGrid, ptOnView);

            List<UITempoBreakPoint> spySpuBreakPoint = AssociatedObject.FindUITempoBreakPoints(rectBounds);

            // Without Ctrl the earlier selection was already cleared at the press, so the found
            // break points simply become selected; with Ctrl each found point flips its state.
            if (!_s_IsPressedCtrlKey)
            {
                foreach (UITempoBreakPoint spuBreakPoint in spySpuBreakPoint)
                {
                    spuBreakPoint.Tempo.IsSelected = true;
                }
            }
            else
            {
                foreach (UITempoBreakPoint spuBreakPoint in spySpuBreakPoint)
                {
                    spuBreakPoint.Tempo.IsSelected = !spuBreakPoint.Tempo.IsSelected;
                }
            }

            _vm.DoUpdateView(this, UpdateViewTypeFlag.TempoSelection);

            AssociatedObject.EndRectangleSelection();

            AssociatedObject.Cursor = null;
            // Mode is Idle before capture is released, so the LostMouseCapture that the release
            // raises fails the mode check and does not end the rectangle a second time.
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (BehaviorMode.RectangleSelect != Mode)
            {
                return;
            }

            AssociatedObject.EndRectangleSelection();

            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
}
