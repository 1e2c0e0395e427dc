/*
 * Handles a plain click on a bar or breakpoint while Mode is ParameterSingleSelect. A left release
 * always clears the note selection; if an item is hit, it also clears this parameter type's
 * selection and selects just that item. A right release on an unselected item replaces both the
 * note selection and the selection of every control parameter with that item, but leaves
 * everything as it is when the item is already selected. Either way the view is refreshed and Mode
 * returns to Idle, before capture is released so that the lost-capture handler does nothing.
 */
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class ParameterViewParameterSingleSelectBehavior : ParameterViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonUp += OnMouseRightButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonUp -= OnMouseRightButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.ParameterSingleSelect)
            {
                return;
            }
            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm?.ActivePart == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }
            // Notes are deselected on every left release, even when the click hits nothing.
            vm.SelectAllNotes(false);
            var pt = args.GetPosition(AssociatedObject);
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                var bar = AssociatedObject.FindBarParameter(pt);
                if (bar != null)
                {
                    // Only the selection of this lane's parameter type is cleared; other parameter
                    // types keep theirs.
                    vm.SelectAllControlParameter(AssociatedObject.ControlParameterType, false);
                    if (bar.IsSelected != true)
                    {
                        bar.IsSelected = true;
                    }
                }
            }
            else
            {
                var bp = AssociatedObject.FindBreakPointParameter(pt);
                if (bp != null)
                {
                    vm.SelectAllControlParameter(AssociatedObject.ControlParameterType, false);
                    if (bp.Controller.Selected != true)
                    {
                        bp.Controller.Selected = true;
                    }
                }
            }
            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection);
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }
        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.ParameterSingleSelect)
            {
                return;
            }
            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm?.ActivePart == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }
            var pt = args.GetPosition(AssociatedObject);
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                var bar = AssociatedObject.FindBarParameter(pt);
                if (bar != null)
                {
                    // Right-clicking an item that is already selected keeps the whole current
                    // selection, including a multi-item one. Only an unselected item replaces it,
                    // and then every parameter type is cleared, not just this one.
                    if (bar.IsSelected != true)
                    {
                        vm.SelectAllNotes(false);
                        vm.SelectAllControlParameters(false);
                        bar.IsSelected = true;
                    }
                }
            }
            else
            {
                var bp = AssociatedObject.FindBreakPointParameter(pt);
                if (bp != null)
                {
                    if (bp.Controller.Selected != true)
                    {
                        vm.SelectAllNotes(false);
                        vm.SelectAllControlParameters(false);
                        bp.Controller.Selected = true;
                    }
                }
            }
            // AllParameterSelection is used rather than ControlParameterSelection, because this
            // path can change the note selection and the selection of every parameter type.
            vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }
        /// <summary>
        /// Capture lost mid-click resets the mode without touching the selection.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.ParameterSingleSelect)
            {
                return;
            }
            Mode = BehaviorMode.Idle;
        }
    }
}
