/*
 * Handles the arrow tool's idle state on the parameter control. While Idle it shows a hand cursor
 * over a hit parameter: a bar for Velocity and Mouth, a break point for the other types. On a left
 * press it captures the mouse, hit-tests the same way, updates selection and moves the shared Mode
 * to the state that follows. The press point, target and selection before the press go into static
 * fields of the base class, where the other mode behaviors read them. A right press only switches
 * Mode to ParameterSingleSelect.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    // コントロールパラメータ リアクション用ビヘイビアクラス
    public class ParameterViewArrowIdleBehavior : ParameterViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            // Runs the idle base setup first, so its wheel, key and left-press handlers are
            // registered before the ones below; its left-press handler, which can pause
            // auto-scroll, therefore runs ahead of this class's one while Mode is still Idle.
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;

            // IdleModeに移行後、MouseMoveのイベントを発生させる（MouseMoveLeave対応)
            var arg = new MouseEventArgs(Mouse.PrimaryDevice, 0)
            {
                RoutedEvent = Mouse.MouseMoveEvent
            };
            // A synthetic move with no real motion lets OnMouseMove refresh the cursor at once for
            // the pointer's current spot, instead of keeping the previous cursor until the mouse
            // actually moves.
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

            // Null clears the element's own cursor so the inherited one shows again; a hit shows
            // the hand to signal that the item can be picked.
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

            // Nothing happens if capture fails; while capture is held, later moves and the release
            // reach this control even outside its bounds, which the follow-up modes rely on.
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

                // A press on empty space clears note selection unless Ctrl is held, refreshes the
                // note view and starts a play-position jump, with the capture still held for that
                // mode.
                if (_s_targetControl == null)
                {
                    // パラメータ未選択状態の場合
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                    {
                        vm.SelectAllNotes(false);
                        // ノート選択更新
                        vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);
                    }

                    Mode = BehaviorMode.SongPositionJump;
                    return;
                }

                // Shift is tested before Ctrl, so Shift+Ctrl on a parameter goes to ShiftSelect.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    Mode = BehaviorMode.ParameterShiftSelect;
                    return;
                }
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                        AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
                    {
                        var target = _s_targetControl as UIBar;
                        // The selection before the press is kept so the Ctrl mouse-up can toggle:
                        // an item that was already selected is deselected there, while one that
                        // was not stays selected by the line below.
                        _s_OrgIsSelected = target.IsSelected;
                        if (target.IsSelected == false)
                        {
                            target.IsSelected = true;
                            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection);
                        }
                    }
                    else
                    {
                        var target = _s_targetControl as UIBreakPoint;
                        _s_OrgIsSelected = target.Controller.Selected;
                        if (target.Controller.Selected == false)
                        {
                            target.Controller.Selected = true;
                            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection);
                        }
                    }

                    Mode = BehaviorMode.ParameterCtrlSelect;
                    return;
                }

                // A plain press on an unselected item deselects every parameter of this type and
                // selects only it; on an already selected item the whole selection is kept.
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

                // The view is refreshed even when selection did not change, then Mode becomes
                // ParameterMoveWait, the same state CtrlSelect hands over to on movement.
                vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection);

                Mode = BehaviorMode.ParameterMoveWait;
            }
        }
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            // A right press takes no capture and does no hit test here; it only changes the shared
            // Mode.
            if (Mode != BehaviorMode.Idle) return;

            Mode = BehaviorMode.ParameterSingleSelect;
        }
    }
}
