/*
 * Runs the drag phase of reordering or duplicating track headers, using state set when the drag
 * begins: the shared mode, the header pressed, the selected tracks, the down point and the
 * adorners. While the mode is TracksDrag, each mouse move slides the drag adorner vertically,
 * places an insertion marker above or below the header under the pointer, and passes the pointer Y
 * on for drag scrolling. Holding Alt switches from move to copy. Releasing the button moves or
 * duplicates all selected tracks inside one transaction, while a lost capture only clears the
 * shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class HeaderViewTracksDragBehavior : HeaderViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            // Handling LostMouseCapture lets a drag that ends without a button release still reset
            // the shared state and adorners.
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
            // Each handler here returns unless the shared mode is TracksDrag, so other behaviors
            // on the same view can react to the same events in their own modes.
            if (_s_Mode != BehaviorMode.TracksDrag) {
                return;
            }

            var ptHeaderView = args.GetPosition(AssociatedObject);
            var ptScreen = AssociatedObject.PointToScreen(ptHeaderView);

            // Alt is checked on every move and again on release, so pressing or releasing it
            // mid-drag switches between move and copy.
            var isCopy = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;

            // 見た目が移動先を示すように Adorner.DragItem の位置は移動させ、ドロップの挙動は今までと同等にしたいので、
            // X だけ MouseDown 時の時の座標にしておく。
            var ptDownScreen = AssociatedObject.PointToScreen(_s_PtDownHeaderView);
            _s_DragAdorner.SetScreenPosition(new Point(ptDownScreen.X, ptScreen.Y));

            var findResult = AssociatedObject.FindHeaderControl(ptHeaderView);

            // Over a header, that header is the target. Inside the view but past the headers, for
            // example in the empty space under the last track, the last header is the target.
            // Outside the view there is no target.
            var dropTarget = findResult.IsInsideView ? (findResult.HeaderControl ?? AssociatedObject.xHeaderStackPanel.Children.OfType<HeaderControlBase>().Last()) : null;

            if (dropTarget == null) {
                _s_InsertionAdorner?.Detach();
                _s_InsertionAdorner = null;
            } else {
                var oldIndex = AssociatedObject.xHeaderStackPanel.Children.IndexOf(_s_HeaderControl);
                var newIndex = AssociatedObject.xHeaderStackPanel.Children.IndexOf(dropTarget);

                // The adorner's second argument is false for the above case and true for the below
                // case, as its pairing with IsUpperOfHeaderControl shows. A target earlier in the
                // list gets the marker above it, a later one below it, and the dragged header
                // itself uses the half under the pointer.
                if (isCopy) {
                    // In copy mode the marker is rebuilt on every move, because the pointer can
                    // cross from the upper to the lower half of the same target.
                    _s_InsertionAdorner?.Detach();
                    _s_InsertionAdorner = (newIndex == oldIndex) ?
                        (findResult.IsUpperOfHeaderControl ? new HeaderInsertionAdorner(dropTarget, false) :
                            new HeaderInsertionAdorner(dropTarget, true)) :
                        ((newIndex < oldIndex) ? new HeaderInsertionAdorner(dropTarget, false) :
                            new HeaderInsertionAdorner(dropTarget, true));
                }
                else if (!dropTarget.Equals(_s_InsertionAdorner?.AdornedElement)) {
                    // In move mode the marker is rebuilt only when the target changes. Dropping
                    // onto the dragged header itself shows no marker.
                    _s_InsertionAdorner?.Detach();
                    _s_InsertionAdorner = (newIndex == oldIndex) ? null :
                        ((newIndex < oldIndex) ? new HeaderInsertionAdorner(dropTarget, false) :
                            new HeaderInsertionAdorner(dropTarget, true));
                }
            }

            AssociatedObject.Cursor = isCopy ? VocCursors.Duplicate : Cursors.Hand;

            // Passes the pointer's Y in header view coordinates to the view model on each move.
            _vm.VerticalDragScroll = ptHeaderView.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.TracksDrag) {
                return;
            }

            var ptHeaderView = args.GetPosition(AssociatedObject);

            var findResult = AssociatedObject.FindHeaderControl(ptHeaderView);

            // Uses the same target rule as OnMouseMove, so the drop lands where the marker last
            // pointed.
            var dropTarget = findResult.IsInsideView ? (findResult.HeaderControl ?? AssociatedObject.xHeaderStackPanel.Children.OfType<HeaderControlBase>().Last()) : null;

            if (dropTarget != null) {
                var isCopy = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
                if (isCopy) {
                    var fromIndex = _vm.Sequence.IndexOf(_s_HeaderControl.Track);
                    var toIndex = _vm.Sequence.IndexOf(dropTarget.Track);
                    // On the dragged header itself, the half under the pointer decides the
                    // direction; otherwise the copies go above when the target comes earlier in
                    // the sequence.
                    var isDuplicateUpper = (toIndex == fromIndex) ? findResult.IsUpperOfHeaderControl : (toIndex < fromIndex);

                    var duplicatedTracks = new List<WIVSMTrack>();

                    using (var t = new Transaction(_vm.Sequence, true)) {
                        // Upward, the tracks are copied first to last at the target's current
                        // index, and each copy pushes the target down. With A and B selected and T
                        // at 5, A' goes to 5 and B' to 6, giving A', B', T. Downward, the tracks
                        // are copied last to first at T+1, giving T, A', B'.
                        var i = isDuplicateUpper ? 0 : _s_Tracks.Count - 1;
                        Func<int, bool> isContinue = iTrack => isDuplicateUpper ? iTrack < _s_Tracks.Count : iTrack >= 0;
                        Func<int, int> inc = iTrack => isDuplicateUpper ? iTrack + 1 : iTrack - 1;

                        // dropTarget の次にトラックが複製される存在となるようにしたいので、
                        // toIndex が isDuplicateUpper で 上 or 下 どっちになるか決める必要がある。
                        for (var iTrack = i; isContinue(iTrack); iTrack = inc(iTrack)) {
                            // The index is re-read on each pass because every copy placed above
                            // the target shifts it.
                            toIndex = _vm.Sequence.IndexOf(dropTarget.Track);
                            var to = isDuplicateUpper ? toIndex : toIndex + 1;

                            var track = _vm.Sequence.DuplicateTrack(to, _s_Tracks[iTrack]);
                            if (track != null) {
                                duplicatedTracks.Add(track);
                            }
                            else {
                                // A null copy marks the transaction as failed, stops the remaining
                                // copies and leads to the error message below.
                                t.Result = false;
                                break;
                            }
                        }

                        // On success, the selection moves from the original tracks to the new
                        // copies.
                        if (t.Result) {
                            _s_Tracks.ForEach(track => {
                                track.IsSelected = false;
                            });
                            duplicatedTracks.ForEach(track => {
                                track.IsSelected = true;
                            });
                        }
                        else {
                            MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Duplicate_Track_Error);
                        }
                    }
                    // Sent after the transaction block on both success and failure, so the view
                    // shows whatever selection resulted.
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
                }
                else {
                    var fromIndex = _vm.Sequence.IndexOf(_s_HeaderControl.Track);
                    var toIndex = _vm.Sequence.IndexOf(dropTarget.Track);
                    var isMoveUpper = (toIndex == fromIndex) ? findResult.IsUpperOfHeaderControl : (toIndex < fromIndex);

                    using (var t = new Transaction(_vm.Sequence, true)) {
                        // Moves use a fixed toIndex. Upward, with A at 8, B at 9 and T at 2, B
                        // moves to 2 and A is pushed to 9, then A moves to 2, giving A, B, T.
                        // Downward, the tracks are processed first to last, and T shifts up ahead
                        // of them.
                        var i = isMoveUpper ? _s_Tracks.Count - 1 : 0;
                        Func<int, bool> isContinue = iTrack => isMoveUpper ? iTrack >= 0 : iTrack < _s_Tracks.Count;
                        Func<int, int> inc = iTrack => isMoveUpper ? iTrack - 1 : iTrack + 1;

                        // dropTarget からみて 上 のトラックから順に（下に）移動していく。結果として _s_Tracks の順のまま移動ができる。
                        for (var iTrack = i; isContinue(iTrack); iTrack = inc(iTrack)) {
                            fromIndex = _vm.Sequence.IndexOf(_s_Tracks[iTrack]);
                            // A track already at the target index is skipped, since moving it
                            // would change nothing.
                            if (fromIndex != toIndex) {
                                t.Result = _vm.Sequence.MoveTrack(fromIndex, toIndex);
                                if (!t.Result) {
                                    break;
                                }
                            }
                        }

                        // Only the error is shown here, because the move path sends no view update
                        // of its own.
                        if (!t.Result) {
                            MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Move_Track_Error);
                        }
                    }
                }
            }

            _s_HeaderControl = null;
            _s_Tracks = null;
            _s_DragAdorner?.Detach();
            _s_DragAdorner = null;
            _s_InsertionAdorner?.Detach();
            _s_InsertionAdorner = null;
            AssociatedObject.Cursor = null;

            // The mode becomes Idle before the capture is released, so the LostMouseCapture raised
            // by the release returns at its mode check instead of cleaning up a second time.
            _s_Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// Drops the drag state and adorners without touching the sequence. It does not release
        /// capture, because capture is already lost.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.TracksDrag) {
                return;
            }

            _s_HeaderControl = null;
            _s_Tracks = null;
            _s_DragAdorner?.Detach();
            _s_DragAdorner = null;
            _s_InsertionAdorner?.Detach();
            _s_InsertionAdorner = null;
            AssociatedObject.Cursor = null;

            _s_Mode = BehaviorMode.Idle;
        }
    }
}
