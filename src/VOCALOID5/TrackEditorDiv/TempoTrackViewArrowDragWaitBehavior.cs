/*
 * Decides, after a left press on empty tempo track space in arrow mode, whether the gesture is a
 * drag or a click. Moving the pointer out of the small dead zone around the press point starts a
 * rectangle selection. Releasing the button inside the zone hands over to the song position jump.
 * Losing capture falls back to Idle. Each handler acts only while the shared mode is
 * ArrowDragWait.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region using directives

    using System.Windows;
    using System.Windows.Input;

    #endregion

    public class TempoTrackViewArrowDragWaitBehavior : TempoTrackViewBehaviorBase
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
            if (BehaviorMode.ArrowDragWait != Mode)
            {
                return;
            }

            Point ptOnView = args.GetPosition(AssociatedObject);

            // The dead zone is built at the press with 2 units of slack on each side, so a press
            // at (100,50) tolerates moves up to (102,52) and Rect.Contains counts the edge as
            // inside.
            if (_s_RectAsobiOnView.Contains(ptOnView))
            {
                return;
            }

            AssociatedObject.BeginRectangleSelection(ptOnView);

            Mode = BehaviorMode.RectangleSelect;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (BehaviorMode.ArrowDragWait != Mode)
            {
                return;
            }

            Mode = BehaviorMode.SongPositionJump;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (BehaviorMode.ArrowDragWait != Mode)
            {
                return;
            }

            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
}
