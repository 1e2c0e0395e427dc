/*
 * Handles the pencil tool's idle state. It shows the pencil cursor while Idle. On a left press
 * inside an active part it captures the mouse, stores the press point and enters
 * ParameterInsertWait with cleared thumb objects and drag points. A right press only switches to
 * ParameterSingleSelect.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    // コントロールパラメータ リアクション用ビヘイビアクラス
    public class ParameterViewPencilIdleBehavior : ParameterViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;

            // IdleModeに移行後、MouseMoveのイベントを発生させる（MouseMoveLeave対応)
            var arg = new MouseEventArgs(Mouse.PrimaryDevice, 0)
            {
                RoutedEvent = Mouse.MouseMoveEvent
            };
            // Raised so the pencil cursor appears right away rather than on the first real move.
            AssociatedObject.RaiseEvent(arg);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) return;

            AssociatedObject.Cursor = VocCursors.Pencil;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) return;

            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            // Unlike the arrow tool, a press here needs an active part, not just the view model.
            if (vm?.ActivePart == null) return;

            if (AssociatedObject.CaptureMouse() == true)
            {
                _s_PtDownParameterControl = args.GetPosition(AssociatedObject);
                Mode = BehaviorMode.ParameterInsertWait;

                // Cleared after capture so an insert stroke starts with no earlier thumbs or drag
                // points.
                AssociatedObject.ClearThumbObjects();
                AssociatedObject.DragPoints.Clear();
            }
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) return;

            Mode = BehaviorMode.ParameterSingleSelect;
        }
    }
}
