/*
 * Resting state of the pencil tool on the tempo track. It shows the pencil cursor. On a left press
 * it captures the mouse, records the press points and switches to TempoInsertWait, which then
 * decides between a click insert and a drawn insert.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region using directives

    using System.Windows;
    using System.Windows.Input;

    #endregion

    public class TempoTrackViewPencilIdleBehavior : TempoTrackViewIdleBehaviorBase
    {
        #region internal methods

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;

            // The pencil cursor stays when the pointer is off a break point; detaching resets the
            // shared default to null.
            _s_DefaultCursor = VocCursors.Pencil;

            // A synthetic MouseMove applies the cursor at once, without waiting for real pointer
            // movement.
            MouseEventArgs args = new(Mouse.PrimaryDevice, 0) { RoutedEvent = Mouse.MouseMoveEvent };
            AssociatedObject.RaiseEvent(args);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;

            _s_DefaultCursor = null;
        }

        #endregion

        #region private methods

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (BehaviorMode.Idle != Mode)
            {
                return;
            }

            ChangeCursorMouseOver(args);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (BehaviorMode.Idle != Mode)
            {
                return;
            }

            if (!AssociatedObject.CaptureMouse())
            {
                return;
            }

            _s_PtDownOnView = args.GetPosition(AssociatedObject);
            _s_PtDownOnViewCanvasGrid = args.GetPosition(AssociatedObject.xCanvasGrid);

            // A pencil gesture targets no existing break point.
            _s_TargetTempo = null;

            Mode = BehaviorMode.TempoInsertWait;
        }

        #endregion
    }
}
