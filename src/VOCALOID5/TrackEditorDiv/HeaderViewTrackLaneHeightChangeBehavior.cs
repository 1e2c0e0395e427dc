/*
 * Resizes the track lane of the pressed header while _s_Mode is TrackLaneHeightChange.
 * TrackDragWait enters this state after storing the starting height in _s_Height and the pressed
 * control in _s_HeaderControl. Each move sets the height from the vertical distance to the press
 * point. The state ends on release or lost capture and leaves the last height in place.
 */
using System;
using Ralleria.VOCALOID.VSM;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class HeaderViewTrackLaneHeightChangeBehavior
        : HeaderViewBehaviorBase
    {
        /// <summary>
        /// アタッチ/デタッチ
        /// </summary>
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

        /// <summary>
        /// マウスが移動した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.TrackLaneHeightChange)
            {
                return;
            }

            System.Windows.Point pos = args.GetPosition(AssociatedObject);
            // The pointer's travel is divided by the vertical zoom to give lane units, added to
            // the starting height, and floored at MinHeightTrackLane. For example, a start of 80
            // and a 20 pixel upward drag at zoom 2 give 70, and dragging far enough up stops at
            // the minimum.
            double height = Math.Max(_s_Height + ((pos.Y - _s_PtDownHeaderView.Y) / _vm.SliderVerticalZoom), WIVSMTrack.MinHeightTrackLane);
            _s_HeaderControl.Track.HeightTrackLane = height;

            _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackLaneHeight, null, _s_HeaderControl.Track);

            _vm.VerticalDragScroll = pos.Y;
        }

        /// <summary>
        /// マウスの左ボタンを離した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.TrackLaneHeightChange)
            {
                return;
            }

            AssociatedObject.Cursor = null;
            // Idle is set before the release, so the LostMouseCapture the release raises is
            // ignored.
            _s_Mode = BehaviorMode.Idle;

            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// マウスキャプチャーを失った時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.TrackLaneHeightChange)
            {
                return;
            }

            // Capture lost in some other way, such as Escape in the idle behavior, ends the resize
            // and keeps the height already applied.
            AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
        }
    }

}
