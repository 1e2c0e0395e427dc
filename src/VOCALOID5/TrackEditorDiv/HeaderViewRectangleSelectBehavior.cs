/*
 * Runs the rubber-band selection in the header view while _s_Mode is RectangleSelect, which
 * SpaceDragWait enters once the pointer leaves the dead zone. Each move redraws the rectangle
 * between the press point in _s_PtDownHeaderView and the pointer. Release selects the tracks of
 * the header controls the rectangle covers. Lost capture removes the rectangle without changing
 * the selection.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class HeaderViewRectangleSelectBehavior
        : HeaderViewBehaviorBase
    {
        /// <summary>
        /// アタッチ/デタッチ
        /// </summary>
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

        /// <summary>
        /// マウスが移動した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }
            System.Windows.Point pos = args.GetPosition(AssociatedObject);
            // The anchor is always the original press point, so the rectangle can grow or shrink
            // in any direction from it.
            AssociatedObject.UpdateRectangleSelection(pos, _s_PtDownHeaderView);

            _vm.VerticalDragScroll = pos.Y;
        }

        /// <summary>
        /// マウスの左ボタンを離した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }

            Point pos = args.GetPosition(AssociatedObject);
            // A Rect built from two points spans them whatever their order, so dragging up or to
            // the left still gives a valid rectangle.
            Rect rect = new Rect(_s_PtDownHeaderView, pos);

            var headers = AssociatedObject.FindHeaderControls(rect).Select(header => header.Track).ToList();
            // Without Ctrl, the found tracks are added to the selection; the other tracks were
            // already cleared by the idle press on space. With Ctrl, each found track flips its
            // state, and tracks outside the rectangle keep theirs.
            if (!_s_IsPressedCtrlKey)
            {
                headers.ForEach(track => track.IsSelected = true);
            }
            else
            {
                headers.ForEach(track => track.IsSelected = track.IsSelected ? false : true);
            }

            _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);

            AssociatedObject.EndRectangleSelection();
            AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
            // Idle is set before the release, so the LostMouseCapture raised here is ignored and
            // the rectangle is not ended a second time.
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// マウスキャプチャーを失った時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }

            // Cancelling, for example with Escape, removes the rectangle but selects nothing.
            AssociatedObject.EndRectangleSelection();
            AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
