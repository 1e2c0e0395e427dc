/*
 * Decides what an arrow press on empty master track space turns into. Moving out of the small
 * rectangle around the press point starts rectangle selection. Releasing inside it becomes a
 * song-position jump, and losing capture drops back to Idle.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class MasterTrackViewArrowDragWaitBehavior : MasterTrackViewBehaviorBase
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
            if (Mode != BehaviorMode.ArrowDragWait) { return; }

            var pt = args.GetPosition(AssociatedObject);
            // For example, a press at (100, 50) gives a rectangle from (98, 48) to (102, 52);
            // moves inside it, edges included, are ignored.
            if (_s_RectAsobiOnView.Contains(pt)) { return; }

            AssociatedObject.BeginRectangleSelection(pt);
            // The mode changes after the selection starts, so later moves go to whichever behavior
            // acts in RectangleSelect.
            Mode = BehaviorMode.RectangleSelect;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.ArrowDragWait) { return; }

            Mode = BehaviorMode.SongPositionJump;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.ArrowDragWait) { return; }

            Mode = BehaviorMode.Idle;
        }
    }
}
