/*
 * Drives rubber-band selection in the track view. While dragging, it redraws the selection
 * rectangle and feeds the pointer to drag scrolling. On release it selects or toggles the parts
 * and breakpoints inside the rectangle, refreshes the views and returns to Idle. Losing capture
 * ends the rectangle without applying it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewRectangleSelectBehavior : TrackViewBehaviorBase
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
            if (Mode != BehaviorMode.RectangleSelect) return;
            // The guide rectangle uses xGuideCanvas coordinates with a press point in the same
            // space. Drag scrolling then reads the pointer again, relative to the track view.
            var ptDragTo = args.GetPosition(AssociatedObject.xGuideCanvas);
            AssociatedObject.UpdateRectangleSelection(ptDragTo, _s_PtDownTrackViewGuideCanvas);
            ptDragTo = args.GetPosition(AssociatedObject);
            _vm.HorizontalDragScroll = ptDragTo.X;
            _vm.VerticalDragScroll   = ptDragTo.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.RectangleSelect) return;

            AssociatedObject.EndRectangleSelection();

            var ptUpAt = args.GetPosition(AssociatedObject);
            // Hit testing uses the track view press point. A Rect built from two points normalizes
            // them, so dragging up or left works the same as dragging down or right.
            var rect = new Rect(_s_PtDownTrackView, ptUpAt);
            var uiPartsInRect = (from ctrl in AssociatedObject.FindUIControls(rect)
                                 where ctrl is UIPartBase
                                 select ((UIPartBase)ctrl).Part).ToList();

            var uiBreakPointsInRect = AssociatedObject.FindUIBreakPoints(rect);

            // Without Ctrl, items inside the rectangle are added to the selection, and anything
            // selected outside it stays selected. With Ctrl, each item inside flips its state.
            if (!_s_IsPressedCtrlKey)
            {
                foreach (var uiPart in uiPartsInRect) uiPart.IsSelected = true;
                foreach (var uiBreakPoint in uiBreakPointsInRect) uiBreakPoint.BreakPoint.IsSelected = true;
            }
            else
            {
                foreach (var uiPart in uiPartsInRect) uiPart.IsSelected = !uiPart.IsSelected;
                foreach (var uiBreakPoint in uiBreakPointsInRect) uiBreakPoint.BreakPoint.IsSelected = !uiBreakPoint.BreakPoint.IsSelected;
            }

            // Part selection is pushed to the view model. The track volume and panpot selection
            // views are then redrawn, since breakpoints in those lanes may have changed.
            _vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
            _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelection);
            _vm.DoUpdateView(this, UpdateViewTypeFlag.PanpotSelection);
            _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);

            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
            // Mode is already Idle when capture is released, so the LostMouseCapture handler
            // returns early instead of repeating the cleanup.
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.RectangleSelect) return;
            // A lost capture still recomputes the active part and track from the current
            // selection, but nothing from the rectangle is applied.
            _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
            AssociatedObject.EndRectangleSelection();
            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
        }
    }
}
