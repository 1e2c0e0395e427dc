/*
 * Decides what a press on a track header turns into while _s_Mode is TrackDragWait. Once the
 * pointer leaves the dead zone, the press point is checked against the bottom edges of the track,
 * volume and panpot lanes, in that order. The first match starts that lane's height change, with
 * the starting height in _s_Height. Otherwise, a press on a selected track starts dragging all
 * selected tracks under a drag adorner. Releasing without moving finishes a plain click, narrowing
 * the selection to the pressed track when no modifier was held.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class HeaderViewTrackDragWaitBehavior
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
            if (_s_Mode != BehaviorMode.TrackDragWait)
            {
                return;
            }

            System.Windows.Point point = args.GetPosition(AssociatedObject);

            // 押した場所の周りは、一見移動していても無視する
            if (_s_RectAsobiHeaderView.Contains(point))
            {
                return;
            }

            // The edge checks use the press point in header-control coordinates, not the current
            // pointer, so the result reflects where the button went down even though the pointer
            // has moved off the edge.
            if (_s_HeaderControl.CheckTrackBottomEdge(_s_PtDownHeaderControl))
            {
                // The starting lane height is stored so the resize state can add the drag distance
                // to it.
                _s_Height = _s_HeaderControl.Track.HeightTrackLane;
                AssociatedObject.Cursor = Cursors.SizeNS;
                _s_Mode = BehaviorMode.TrackLaneHeightChange;
                return;
            }
            if (_s_HeaderControl.CheckVolumeBottomEdge(_s_PtDownHeaderControl))
            {
                _s_Height = _s_HeaderControl.Track.HeightVolumeLane;
                AssociatedObject.Cursor = Cursors.SizeNS;
                _s_Mode = BehaviorMode.VolumeLaneHeightChange;
                return;
            }
            if (_s_HeaderControl.CheckPanpotBottomEdge(_s_PtDownHeaderControl))
            {
                _s_Height = _s_HeaderControl.Track.HeightPanpotLane;
                AssociatedObject.Cursor = Cursors.SizeNS;
                _s_Mode = BehaviorMode.PanpotLaneHeightChange;
                return;
            }
            // A track that is not selected here, such as one just toggled off with Ctrl, cannot be
            // dragged, and the code below ends the gesture.
            if ((_s_HeaderControl != null) && _s_HeaderControl.Track.IsSelected)
            {
                StackPanel stack = AssociatedObject.xHeaderStackPanel;

                // タブ上で押したので、ドラッグモードへ移行。

                //　選択されているかどうかは、_vm.Sequence.SelectedTracks を使う
                _s_Tracks = _vm.Sequence.SelectedTracks;
                // The header controls are collected in stack-panel order, and only those whose
                // track is among the selected tracks kept in _s_Tracks.
                HeaderControlBase[] controls = stack.Children.OfType<HeaderControlBase>().Where(c => (_s_Tracks.Contains(c.Track) == true)).ToArray();

                // 押した位置をヘッダーコントロールの座標に変換する。
                Point pos = AssociatedObject.PointToScreen(_s_PtDownHeaderView);
                // The press point goes from view coordinates to screen coordinates and then to
                // header-control coordinates, so the adorner gets the grab position within the
                // pressed header.
                Point ptDownTabControl = _s_HeaderControl.PointFromScreen(pos);

                // Any earlier drag adorner is detached before the new one is made, and any
                // insertion marker is removed, so at most one of each remains.
                _s_DragAdorner?.Detach();
                _s_DragAdorner = new DragUserControlAdorner(stack, controls, ptDownTabControl); 

                // 影を消す
                _s_InsertionAdorner?.Detach();
                _s_InsertionAdorner = null;

                // カーソル形状を変形
                AssociatedObject.Cursor = (((Keyboard.Modifiers & ModifierKeys.Alt) != 0) ? VocCursors.Duplicate : Cursors.Hand);

                // トラックドラッグ中モードへ
                _s_Mode = BehaviorMode.TracksDrag;

                return;
            }

            // Reached for a press that hit neither a lane edge nor a selected track: the gesture
            // ends and the capture is released.
            _s_Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// マウスの左ボタンを離した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.TrackDragWait)
            {
                return;
            }

            // A plain press on a track that was already part of a multiple selection kept that
            // selection so it could be dragged. Releasing without dragging now makes the track the
            // only selection and the Shift anchor. With Ctrl or Shift, the press already set the
            // selection.
            if (!_s_IsPressedCtrlKey && !_s_IsPressedShiftKey)
            {
                _vm.SelectAllTracks(false);
                _s_HeaderControl.Track.IsSelected = true;
                _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
                _vm.LastSelectedTrackIndex = (ulong)AssociatedObject.xHeaderStackPanel.Children.IndexOf(_s_HeaderControl);
            }

            // Idle is set first, so the LostMouseCapture raised by the release is ignored.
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
            if (_s_Mode != BehaviorMode.TrackDragWait)
            {
                return;
            }
            // Lost capture before any move or release leaves the selection as the press made it.
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
