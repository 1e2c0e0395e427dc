/*
 * Idle mouse handling for the master header. While the mode is Idle, it shows a vertical-resize
 * cursor when the unpressed pointer is over the header's bottom edge. A left press on that edge
 * captures the mouse, records the press point and the current master volume track height, and
 * switches the mode to TrackHeightChange, the only mode the height-change behavior acts in.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Interop;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class MasterHeaderViewIdleBehavior : MasterHeaderViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeave += OnMouseLeave;
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeave -= OnMouseLeave;
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        private void OnMouseLeave(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.Idle) { return; }

            AssociatedObject.Cursor = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.Idle) { return; }

            // With the left button held, the cursor is cleared even on the edge, so the resize
            // cursor only appears while no button is pressed.
            if (args.LeftButton != MouseButtonState.Pressed)
            {
                var ptOnView = args.GetPosition(AssociatedObject);
                if (AssociatedObject.CheckHeaderBottomEdge(ptOnView))
                {
                    AssociatedObject.Cursor = Cursors.SizeNS;
                    return;
                }
            }
            AssociatedObject.Cursor = null;
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.Idle) { return; }
            if (_vm?.Sequence == null) { return; }

            var ptOnView = args.GetPosition(AssociatedObject);
            if (!AssociatedObject.CheckHeaderBottomEdge(ptOnView)) { return; }


            // Nothing is recorded unless capture succeeds, so the mode never changes without the
            // view holding the mouse.
            if (AssociatedObject.CaptureMouse())
            {
                _s_PtButtonDown = ptOnView;
                // The height-change behavior adds the vertical offset from _s_PtButtonDown to this
                // starting height.
                _s_TrackHeight = _vm.Sequence.HeightMasterVolumeTrack;

                AssociatedObject.Cursor = Cursors.SizeNS;
                _s_Mode = BehaviorMode.TrackHeightChange;
            }
        }
    }
}
