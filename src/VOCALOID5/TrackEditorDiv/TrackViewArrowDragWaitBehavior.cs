/*
 * Decides, after an arrow-tool press, whether the gesture becomes a rectangle selection or a song
 * position jump. It uses the shared mode and play rectangle from TrackViewBehaviorBase. Movement
 * that leaves the play rectangle starts a rectangle selection and switches to RectangleSelect.
 * Releasing the left button first switches to SongPositionJump, and losing mouse capture returns
 * to Idle. Every handler does nothing unless the shared mode is ArrowDragWait.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using System.Windows;
    using System.Windows.Input;
    using Ralleria.VOCALOID;
    using Ralleria.VOCALOID.VOCALOID5;
    using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;

    /// <summary>
    /// Behaviour of TrackView before start the drag operation.
    ///
    /// * Story
    /// ArrowDragWaitモードは矢印ツールで何かのドラッグ操作を開始する直前のモードです。
    /// マウスが遊びの領域を出ると範囲選択を開始し、範囲選択モードに移行します。
    /// ドラッグせずに左ボタンを離すと、ソングポジション移動モードに移行します。
    /// </summary>
    public class TrackViewArrowDragWaitBehavior : TrackViewBehaviorBase
    {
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

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.ArrowDragWait) {
                return;
            }

            Point ptCurrent = args.GetPosition(AssociatedObject);
            // The test uses TrackView coordinates, so jitter of a pixel or two after the press
            // does not count as a drag.
            if (_s_RectAsobiTrackView.Contains(ptCurrent)) {
                return;
            }

            // The point is read again relative to xGuideCanvas, because BeginRectangleSelection is
            // given guide-canvas coordinates rather than TrackView ones.
            ptCurrent = args.GetPosition(AssociatedObject.xGuideCanvas);
            AssociatedObject.BeginRectangleSelection(ptCurrent);
            Mode = BehaviorMode.RectangleSelect;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.ArrowDragWait) {
                return;
            }
            // Only the mode changes here; mouse capture is left as it is.
            Mode = BehaviorMode.SongPositionJump;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.ArrowDragWait) {
                return;
            }
            Mode = BehaviorMode.Idle;
        }
    }
}
