/*
 * Handles the scissors tool's idle state, with the same hover cursor and press flow as the arrow
 * tool. It shows a hand over a hit bar (Velocity, Mouth) or break point, and on a left press it
 * captures the mouse, hit-tests and moves to the mode the press calls for. A press on empty space
 * clears note selection without refreshing the note view. With Ctrl it goes straight to
 * ParameterCtrlSelect, neither recording nor changing the target's selection. Press data goes to
 * the base class's shared static fields for the follow-up modes.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    // コントロールパラメータ リアクション用ビヘイビアクラス
    public class ParameterViewScissorsIdleBehavior : ParameterViewIdleBehaviorBase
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
            // The synthetic move refreshes the cursor for the pointer's current spot as soon as
            // the tool is switched on.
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

            var ptMove = args.GetPosition(AssociatedObject);
            UIControl targetControl = null;

            // コントロールタイプで対象のコントロールが異なる
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                targetControl = AssociatedObject.FindBarParameter(ptMove);
            }
            else
            {
                // ブックポイント
                targetControl = AssociatedObject.FindBreakPointParameter(ptMove);
            }

            // No hit restores the inherited cursor; a hit shows the hand.
            if (targetControl == null)
            {
                AssociatedObject.Cursor = null;
            }
            else
            {
                AssociatedObject.Cursor = Cursors.Hand;
            }
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) return;

            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null) return;

            // Without capture the press is ignored and Mode stays Idle.
            if (AssociatedObject.CaptureMouse() == true)
            {
                _s_PtDownParameterControl = args.GetPosition(AssociatedObject);

                // コントロールタイプで対象のコントロールが異なる
                if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                    AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
                {
                    _s_targetControl = AssociatedObject.FindBarParameter(_s_PtDownParameterControl);
                }
                else
                {
                    // ブックポイント
                    _s_targetControl = AssociatedObject.FindBreakPointParameter(_s_PtDownParameterControl);
                }

                // On empty space, notes are deselected unless Ctrl is held, then a play-position
                // jump starts with capture still held.
                if (_s_targetControl == null)
                {
                    // パラメータ未選択状態の場合
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                    { 
                        vm.SelectAllNotes(false);
                    }

                    Mode = BehaviorMode.SongPositionJump;
                    return;
                }

                // Shift wins over Ctrl when both are held.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    Mode = BehaviorMode.ParameterShiftSelect;
                    return;
                }
                // Ctrl leaves the target's selection as it is here and only hands over to
                // CtrlSelect.
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    Mode = BehaviorMode.ParameterCtrlSelect;
                    return;
                }

                // Pressing an unselected item makes it the only selected parameter of this type;
                // pressing a selected one keeps the current selection.
                if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                    AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
                {
                    var target = _s_targetControl as UIBar;
                    if (target.IsSelected == false)
                    {
                        vm.SelectAllControlParameter(AssociatedObject.ControlParameterType, false);
                        target.IsSelected = true;
                    }
                }
                else
                {
                    var target = _s_targetControl as UIBreakPoint;
                    if (target.Controller.Selected == false)
                    {
                        vm.SelectAllControlParameter(AssociatedObject.ControlParameterType, false);
                        target.Controller.Selected = true;
                    }
                }

                // The refresh runs whether or not selection changed, before Mode moves to
                // ParameterMoveWait.
                vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection);

                Mode = BehaviorMode.ParameterMoveWait;
            }
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.Idle) return;

            // A right press only changes Mode, without capture or hit test.
            Mode = BehaviorMode.ParameterSingleSelect;
        }
    }
}
