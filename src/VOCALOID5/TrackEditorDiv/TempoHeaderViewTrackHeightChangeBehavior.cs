/*
 * Active while the shared mode is TrackHeightChange. Each mouse move sets the tempo track height
 * to the starting height plus the vertical offset from the press point, never below the sequence
 * minimum. It then raises a TempoTrackHeight update, which the header answers through
 * UpdateTrackHeight. Releasing the button or losing capture returns the mode to Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
    /// <summary>
    /// テンポトラックの高さ変更モード
    /// </summary>
    public class TempoHeaderViewTrackHeightChangeBehavior : TempoHeaderViewBehaviorBase {
        #region イベントハンドリング
        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching() {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args) {
            if (_s_Mode != BehaviorMode.TrackHeightChange) { return; }

            Point pt = args.GetPosition(AssociatedObject);
            // With a starting height of 80 and a press at y = 100, moving to y = 130 gives 110.
            // Moving to y = 20 gives 0, which is clamped to MinHeightTempoTrack.
            double height = Math.Max(_s_TrackHeight + (pt.Y - _s_PtButtonDown.Y), WIVSMSequence.MinHeightTempoTrack);
            _vm.Sequence.HeightTempoTrack = height;
            _vm.DoUpdateView(this, UpdateViewTypeFlag.TempoTrackHeight);
        }

        /// <summary>
        /// The mode is set to Idle before releasing capture, so the LostMouseCapture handler then
        /// finds Idle and returns.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args) {
            if (_s_Mode != BehaviorMode.TrackHeightChange) { return;  }

            AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// Capture lost any other way also ends the drag. The last height written is kept.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args) {
            if (_s_Mode != BehaviorMode.TrackHeightChange) { return; }

            AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
        }
        #endregion
    }
}
