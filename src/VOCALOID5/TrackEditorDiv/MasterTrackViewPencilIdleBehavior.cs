/*
 * Pencil-tool idle behavior for the master track. It shows the pencil cursor away from break
 * points. On a left press, it captures the mouse, records the press point on the view and on the
 * grid, and waits in BreakPointInsertWait with no target break point.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class MasterTrackViewPencilIdleBehavior : MasterTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;

            // The default is set before the synthetic MouseMove, so the pencil cursor appears at
            // once, without waiting for the pointer to move.
            _s_DefaultCursor = global::Ralleria.VOCALOID.VOCALOID5.VocCursors.Pencil;
            var args = new MouseEventArgs(Mouse.PrimaryDevice, 0);
            args.RoutedEvent = Mouse.MouseMoveEvent;
            AssociatedObject.RaiseEvent(args);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;

            _s_DefaultCursor = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) { return; }

            ChangeCursorMouseOver(args);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) { return; }

            if (AssociatedObject.CaptureMouse())
            {
                _s_PtDownOnView = args.GetPosition(AssociatedObject);
                _s_PtDownOnViewCanvasGrid = args.GetPosition(AssociatedObject.xCanvasGrid);

                _s_TargetBreakPoint = null;
                Mode = BehaviorMode.BreakPointInsertWait;
            }
        }
    }
}
