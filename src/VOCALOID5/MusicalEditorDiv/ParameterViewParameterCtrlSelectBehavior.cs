/*
 * Handles the Ctrl-click state entered by an idle left press on a parameter. Moving the mouse
 * hands over to ParameterMoveWait, releasing the button finishes the toggle and returns to Idle,
 * and losing capture also returns to Idle. The target and its selection before the press come from
 * the shared static fields set by the idle behavior.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    // コントロールパラメータ リアクション用ビヘイビアクラス
    public class ParameterViewParameterCtrlSelectBehavior : ParameterViewBehaviorBase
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
            // Any movement, however small, leaves this mode, so the mouse-up handler below no
            // longer runs its deselect and the item stays selected.
            if (Mode != BehaviorMode.ParameterCtrlSelect) return;

            // Move処理へ移行する
            Mode = BehaviorMode.ParameterMoveWait;
        }

        // 複数音符選択終了
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.ParameterCtrlSelect) return;

            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            // Without an active part the mode is abandoned; Mode is reset before the capture is
            // released, so OnLostMouseCapture finds Idle and does nothing.
            if (vm?.ActivePart == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            var ptOnMouseUp = args.GetPosition(AssociatedObject);

            // コントロールタイプで対象のコントロールが異なる
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                var target = _s_targetControl as UIBar;
                if (target != null)
                {
                    // Only an item that was selected before the press is deselected; one that was
                    // unselected got selected on the press and stays so, which gives Ctrl-click
                    // its toggle.
                    if (_s_OrgIsSelected)
                    {
                        target.IsSelected = false;
                    }
                }
            }
            else
            {
                // ブレイクポイント
                var target = _s_targetControl as UIBreakPoint;
                if (target != null)
                {
                    if (_s_OrgIsSelected)
                    {
                        target.Controller.Selected = false;
                    }
                }
            }

            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection);

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.ParameterCtrlSelect) return;

            // Capture lost in some other way, such as Escape in the idle base, ends the mode
            // without touching selection.
            Mode = BehaviorMode.Idle;
        }
    }
}
