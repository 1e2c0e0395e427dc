/*
 * Handles input on the header view while no gesture is in progress, and starts each gesture by
 * moving _s_Mode to the next state. A left press captures the mouse and stores the press point,
 * the modifier keys and a dead-zone rectangle in the base-class fields. It applies the selection
 * change at once, then hands over to the track-drag-wait or double-click-space state, whose
 * behavior carries on from there. Every handler here does nothing unless _s_Mode is Idle. Hovering
 * shows a resize cursor over lane bottom edges, Ctrl plus the wheel zooms vertically, and Escape
 * cancels a capture.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class HeaderViewIdleBehavior
        : HeaderViewBehaviorBase
    {
        /// <summary>
        /// アタッチ/デタッチ
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseWheel += OnMouseWheel;
            AssociatedObject.MouseLeave += OnMouseLeave;
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseWheel -= OnMouseWheel;
            AssociatedObject.MouseLeave -= OnMouseLeave;
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        /// <summary>
        /// マウスホイールを回転させた時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMouseWheel(object sender, MouseWheelEventArgs args)
        {
            // Without Ctrl the event is left unhandled, so other handlers on the route still
            // receive the wheel turn.
            if (_s_Mode != BehaviorMode.Idle)
            {
                return;
            }

            // Ctrl キーが押されていたら垂直ズーム
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Only the sign of Delta counts: each event moves the zoom by VerticalZoomOffset
                // in the wheel's direction and clamps it to the range. For example, zoom 1.0,
                // offset 0.25 and maximum 1.1 give 1.1 on a positive delta, not 1.25.
                _vm.SliderVerticalZoom = args.Delta > 0 ? Math.Min(_vm.VerticalZoomMaximum, _vm.SliderVerticalZoom + _vm.VerticalZoomOffset) : Math.Max(_vm.VerticalZoomMinimum, _vm.SliderVerticalZoom - _vm.VerticalZoomOffset);
                // Marking the event handled keeps handlers further along the route from acting on
                // the same zoom gesture.
                args.Handled = true;
            }
        }

        /// <summary>
        /// マウスがビューから離れた時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMouseLeave(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.Idle)
            {
                return;
            }
            // Clearing Cursor lets the view fall back to its default cursor, undoing any resize
            // cursor set while hovering.
            AssociatedObject.Cursor = null;
        }

        /// <summary>
        /// マウスが移動した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.Idle)
            {
                return;
            }
            // The edge cursor is offered only while the left button is up; in every other case the
            // cursor is cleared at the end.
            if (args.LeftButton == MouseButtonState.Released)
            {
                Point point = args.GetPosition(AssociatedObject);

                // The hit test works in view coordinates, but the edge checks need the point in
                // the found control's own coordinates, hence the second GetPosition.
                HeaderView.FindHeaderControlArgs findHeaderControlArguments = AssociatedObject.FindHeaderControl(point);
                HeaderControlBase headerControl = findHeaderControlArguments.HeaderControl;

                if (headerControl != null)
                {
                    point = args.GetPosition(headerControl);
                    // These are the same three edge checks TrackDragWait uses to choose which lane
                    // to resize, so the cursor shown here predicts what a drag will do.
                    if (headerControl.CheckTrackBottomEdge(point) || headerControl.CheckVolumeBottomEdge(point) || headerControl.CheckPanpotBottomEdge(point))
                    {
                        AssociatedObject.Cursor = Cursors.SizeNS;
                        return;
                    }
                }
            }
            AssociatedObject.Cursor = null;
        }

        /// <summary>
        /// マウスの左ボタンを押した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.Idle)
            {
                return;
            }

            // トラックが無かったら何も出来ない
            if (_vm?.Sequence == null)
            {
                return;
            }

            // The press is processed only if capture succeeds. Capture keeps later move and
            // release events coming to this view while the button is held, and the later states
            // release it when they end.
            if (AssociatedObject.CaptureMouse())
            {
                // The modifier state at press time is kept in shared fields because later states,
                // such as track drag wait and rectangle select, decide on it after the keys may
                // have changed.
                _s_IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
                _s_IsPressedShiftKey = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
                _s_PtDownHeaderView = args.GetPosition(AssociatedObject);

                // 押した場所の周りで反応する手動スクロールを開始する場所を生成する。
                _s_RectAsobiHeaderView = new System.Windows.Rect(_s_PtDownHeaderView.X, _s_PtDownHeaderView.Y, 0, 0);
                // Inflating by _s_SizeAsobi turns the zero-size rectangle at the press point into
                // a dead zone; the drag-wait states ignore moves inside it, so a slightly shaky
                // click is not taken as a drag.
                _s_RectAsobiHeaderView.Inflate(_s_SizeAsobi);

                HeaderView.FindHeaderControlArgs findHeaderControlArguments = AssociatedObject.FindHeaderControl(_s_PtDownHeaderView);
                HeaderControlBase headerControl = findHeaderControlArguments.HeaderControl;

                // 押したのが TrackTab 部分のとき
                if (headerControl != null)
                {
                    // Stored for the following states, which resize or drag this control's track.
                    _s_HeaderControl = headerControl;

                    // トラック上で押したので、押された時点の座標を取得
                    _s_PtDownHeaderControl = args.GetPosition(headerControl);

                    // The control's position in the header stack panel serves as the track index,
                    // both for LastSelectedTrackIndex and for range selection.
                    ulong index = (ulong)AssociatedObject.xHeaderStackPanel.Children.IndexOf(headerControl);

                    if (_s_IsPressedCtrlKey)
                    {
                        // Ctrl toggles only this track and makes it the anchor for a later Shift
                        // range.
                        headerControl.Track.IsSelected = !headerControl.Track.IsSelected;
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
                        _vm.LastSelectedTrackIndex = index;
                    }
                    else if (_s_IsPressedShiftKey)
                    {
                        // Shift selects every track from the anchor to the clicked one, both ends
                        // included. It clears no other track and does not move the anchor, so
                        // repeated Shift clicks extend from the same track.
                        ulong base_index = _vm.LastSelectedTrackIndex;

                        // move steps upward when the anchor is at or before the clicked index, and
                        // downward otherwise. For anchor 5 and click 2 the loop visits 5, 4, 3, 2;
                        // when the anchor equals the click it visits that track once.
                        Func<ulong, ulong> move = (ui64) => base_index <= index ? ui64 + 1 : ui64 - 1;

                        bool bModified = false;
                        for (ulong i64 = base_index; ; i64 = move(i64))
                        {
                            _vm.Sequence.GetTrack(i64).IsSelected = true;
                            bModified = true;

                            // The stop test depends on the direction, so the loop ends exactly on
                            // the clicked index.
                            if ((base_index <= index) ? (index <= i64) : (i64 <= index))
                            {
                                break;
                            }
                        }

                        if (bModified)
                        {
                            _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
                        }
                    }
                    else
                    {
                        // A plain click on an unselected track makes it the only selection. On an
                        // already selected track the selection is kept so the group can be
                        // dragged, and TrackDragWait narrows it to this track if the button is
                        // released without dragging.
                        if (headerControl.Track.IsSelected == false)
                        {
                            _vm.SelectAllTracks(false);
                            headerControl.Track.IsSelected = true;
                            _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
                            _vm.LastSelectedTrackIndex = index;
                        }
                    }
                    // The mouse stays captured; TrackDragWait decides from the next events whether
                    // this becomes a resize, a drag or a plain click.
                    _s_Mode = BehaviorMode.TrackDragWait;
                    return;
                }

                // ビューの範囲内をクリックした
                _s_HeaderControl = null;

                // A press on empty space inside the view clears the selection unless Ctrl is held.
                // It then waits for the click count to show a single or a double click.
                if (findHeaderControlArguments.IsInsideView)
                {
                    if (_s_IsPressedCtrlKey == false && _vm.Sequence.HasSelectedTrack)
                    {
                        _vm.SelectAllTracks(false);
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
                    }
                    _s_Mode = BehaviorMode.IsDoubleClickSpace;
                    return;
                }
                // A press outside the view and outside every header control ends the gesture at
                // once and gives back the capture.
                AssociatedObject.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// マウスの右ボタンを押した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.Idle)
            {
                return;
            }

            // トラックが無かったら何も出来ない
            var list = _vm?.Sequence?.SelectedTracks;
            // Null here means there is no view model, no sequence or no selected-track list.
            if (list == null)
            {
                return;
            }

            // 既に 2 トラック以上選択していたら、何もしない
            if (2 <= list.Count())
            {
                return;
            }

            Point point = args.GetPosition(AssociatedObject);

            HeaderView.FindHeaderControlArgs findHeaderControlArguments = AssociatedObject.FindHeaderControl(point);
            HeaderControlBase headerControl = findHeaderControlArguments.HeaderControl;

            // 押したのが TrackTab 部分のとき
            if (headerControl != null)
            {
                // With zero or one selected track, a right press on a header makes that track the
                // only selection without capturing the mouse; with two or more, the selection is
                // left alone.
                _vm.SelectAllTracks(false);
                headerControl.Track.IsSelected = true;
                _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
            }
        }

        /// <summary>
        /// キー押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnKeyDown(object sender, KeyEventArgs args)
        {
            // While a gesture holds the capture, every key is marked handled. Escape releases the
            // capture, which raises LostMouseCapture, and the active state's handler for that
            // event returns _s_Mode to Idle.
            if (AssociatedObject.IsMouseCaptured == true)
            {
                if (args.Key == Key.Escape)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }
                args.Handled = true;
            }
        }
    }
}
