/*
 * Resizes the volume lane of the header being dragged while the shared mode is
 * VolumeLaneHeightChange. Each mouse move sets the track's HeightVolumeLane from its height at
 * mouse-down plus the pointer's vertical travel, then broadcasts VolumeLaneHeight so the headers
 * rescale. Releasing the button or losing capture returns to Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class HeaderViewVolumeLaneHeightChangeBehavior : HeaderViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            // PreviewMouseMove をつかむと AdornerLayer を採用するコントロールの EnableMouseMoveEvent を破壊するので変えてはならない。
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
            if (_s_Mode!= BehaviorMode.VolumeLaneHeightChange) {
                return;
            }

            var ptHeaderView = args.GetPosition(AssociatedObject);

            // Pointer travel is divided by zoom to convert it to lane units. Starting at 50 and
            // moving 30 down at zoom 1.5 gives 70, while a large upward drag stops at
            // MinHeightVolumeLane.
            var height = Math.Max(_s_Height + (ptHeaderView.Y - _s_PtDownHeaderView.Y) / _vm.SliderVerticalZoom, WIVSMTrack.MinHeightVolumeLane);
            _s_HeaderControl.Track.HeightVolumeLane = height;
            _vm.DoUpdateView(this, UpdateViewTypeFlag.VolumeLaneHeight, null, _s_HeaderControl.Track);

            _vm.VerticalDragScroll = ptHeaderView.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.VolumeLaneHeightChange) {
                return;
            }

            AssociatedObject.Cursor = null;

            // The mode becomes Idle before the release, so the LostMouseCapture that the release
            // raises returns at its mode check.
            _s_Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.VolumeLaneHeightChange) {
                return;
            }

            AssociatedObject.Cursor = null;

            _s_Mode = BehaviorMode.Idle;
        }
    }
}
