/*
 * Resizes the panpot lane of the pressed track's header while _s_Mode is PanpotLaneHeightChange.
 * TrackDragWait enters this state after storing the starting lane height in _s_Height and the
 * pressed control in _s_HeaderControl. The height follows the vertical distance from the press
 * point, and the state ends on button release or loss of capture.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class HeaderViewPanpotLaneHeightChangeBehavior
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
            if (_s_Mode != BehaviorMode.PanpotLaneHeightChange)
            {
                return;
            }

            System.Windows.Point pos = args.GetPosition(AssociatedObject);
            // The pointer's vertical travel since the press is divided by the vertical zoom to
            // give lane units, added to the starting height, and floored at the minimum. For
            // example, a start of 40, a 30 pixel downward drag and zoom 1.5 give 60. Each move
            // measures from the press point, so the result does not depend on how many move events
            // arrived.
            double height = Math.Max(_s_Height + ((pos.Y - _s_PtDownHeaderView.Y) / _vm.SliderVerticalZoom), WIVSMTrack.MinHeightPanpotLane);
            _s_HeaderControl.Track.HeightPanpotLane = height;

            _vm.DoUpdateView(this, UpdateViewTypeFlag.PanpotLaneHeight, null, _s_HeaderControl.Track);

            _vm.VerticalDragScroll = pos.Y;
        }

        /// <summary>
        /// マウスの左ボタンを離した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.PanpotLaneHeightChange)
            {
                return;
            }

            AssociatedObject.Cursor = null;
            // Idle is set before the capture is released, so the LostMouseCapture that the release
            // raises finds another mode and does nothing.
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
            if (_s_Mode != BehaviorMode.PanpotLaneHeightChange)
            {
                return;
            }

            // Reached when capture is lost in some other way, such as Escape in the idle behavior;
            // the height already applied is kept.
            AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
