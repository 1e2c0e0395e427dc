/*
 * Applies a master track height drag. While the mode is TrackHeightChange, each mouse move sets
 * the sequence's master volume track height to the height recorded at press plus the vertical
 * distance from the press point, never below WIVSMSequence.MinHeightMasterVolumeTrack, and asks
 * the view model to refresh. Button release or loss of capture ends the drag and returns to Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class MasterHeaderViewTrackHeightChangeBehavior : MasterHeaderViewBehaviorBase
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
            if (_s_Mode != BehaviorMode.TrackHeightChange) { return; }

            Point ptOnView = args.GetPosition(AssociatedObject);
            // For example, with a height of 80 at press and a press Y of 100, pointer Y 130 gives
            // 110, while pointer Y 10 gives the minimum.
            double h = Math.Max((double)_s_TrackHeight + (ptOnView.Y - _s_PtButtonDown.Y), WIVSMSequence.MinHeightMasterVolumeTrack);
            _vm.Sequence.HeightMasterVolumeTrack = h;
            _vm.DoUpdateView(this, UpdateViewTypeFlag.MasterTrackHeight);
        }
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.TrackHeightChange) { return; }

            AssociatedObject.Cursor = null;
            // The mode becomes Idle before capture is released, so the LostMouseCapture this
            // raises finds Idle and returns early.
            _s_Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.TrackHeightChange) { return; }

            AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
