/*
 * Holds a press on a MIDI track until it is clear whether it starts a part insert or is a plain
 * click. Moving the pointer out of the _s_RectAsobiTrackView rectangle begins the insert rectangle
 * at the press X and switches to MIDIPartInsert, which hands the drag to the insert behavior.
 * Releasing the button first switches to SongPositionJump, and losing capture returns to Idle.
 */
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewMIDIPartInsertWaitBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.MIDIPartInsertWait)
            {
                return;
            }

            // While the pointer stays inside this rectangle, in the view's own coordinates, the
            // behavior keeps waiting, so a small wobble during a click is not treated as a drag.
            if (_s_RectAsobiTrackView.Contains(args.GetPosition(this.AssociatedObject)))
            {
                return;
            }

            MIDITrackControl trackControl = _s_TargetTrackControl as MIDITrackControl;
            // With no MIDI track under the press nothing starts, and the mode stays
            // MIDIPartInsertWait.
            if (trackControl?.Track == null)
            {
                return;
            }

            this.AssociatedObject.BeginInsertPartRectangle(trackControl.Track, _s_PtDownTrackControlCanvasGrid.X);
            this.Mode = BehaviorMode.MIDIPartInsert;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (this.Mode != BehaviorMode.MIDIPartInsertWait)
            {
                return;
            }
            // Only the mode changes here; this handler computes no position.
            this.Mode = BehaviorMode.SongPositionJump;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.MIDIPartInsertWait)
            {
                return;
            }
            this.Mode = BehaviorMode.Idle;
        }
    }
}
