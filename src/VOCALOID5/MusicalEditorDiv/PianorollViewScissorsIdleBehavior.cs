/*
 * Scissors tool: it shows a split preview over note bodies, and a left press on one enters
 * NoteDivide with the target and press point stored in the shared static fields. Hit-testing
 * passes false to FindObject, unlike the pencil tool. No mouse capture is taken here.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	public class PianorollViewScissorsIdleBehavior:PianorollViewIdleBehaviorBase
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			this.AssociatedObject.MouseMove += new MouseEventHandler(this.OnMouseMove);
			this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnMouseLeftButtonDown);

			// A synthetic MouseMove refreshes the cursor and split preview as soon as the tool is
			// attached.
			MouseEventArgs mouseDummy = new MouseEventArgs(Mouse.PrimaryDevice, 0);
            mouseDummy.RoutedEvent = Mouse.MouseMoveEvent;
            this.AssociatedObject.RaiseEvent(mouseDummy);
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			this.AssociatedObject.MouseMove -= new MouseEventHandler(this.OnMouseMove);
			this.AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
		}

		private void OnMouseMove(Object sender, MouseEventArgs args)
		{
			if (this.Mode != BehaviorMode.Idle)
				return;
			Point ptScreen = args.GetPosition(this.AssociatedObject);
			PianorollView.FindObjectArgs findObjectArgs = this.AssociatedObject.FindObject(ptScreen, false);
		  if (findObjectArgs.TargetNote != null){
				// Only a note body gets the scissors cursor and an active preview; other parts of
				// a note and empty space reset the cursor and pass false.
				if (findObjectArgs.HitObjectType == PianorollView.HitObjectTypeEnum.Note) {
					this.AssociatedObject.Cursor = VocCursors.Scissors;
				this.AssociatedObject.UpdateSplitObjectThumbnail(ptScreen, findObjectArgs.TargetNote.Note, true);
          }
				else {
				this.AssociatedObject.Cursor = null;
				this.AssociatedObject.UpdateSplitObjectThumbnail(ptScreen, findObjectArgs.TargetNote.Note, false);
        }
      }
			else {
				this.AssociatedObject.Cursor = null;
				this.AssociatedObject.UpdateSplitObjectThumbnail(ptScreen, null, false);
      }
		}

		private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs args)
		{
			if (this.Mode != BehaviorMode.Idle)
				return;

			// The split preview and cursor are cleared on any Idle press, even when it misses a
			// note.
			this.AssociatedObject.xDivideNoteRectangle.Visibility = Visibility.Hidden;
			this.AssociatedObject.Cursor = null;
			_s_PtDownPianorollView = args.GetPosition(this.AssociatedObject);
			PianorollView.FindObjectArgs findObjectArgs = this.AssociatedObject.FindObject(_s_PtDownPianorollView, false);
			if (findObjectArgs.TargetNote != null) {
				_s_targetNote = findObjectArgs.TargetNote;
				_s_IsNoteEdgeLeft = findObjectArgs.IsEdgeLeft;
				_s_IsNoteEdgeRight = findObjectArgs.IsEdgeRight;
                // A hit on a note's non-body part stores the target and edge flags but leaves Mode
                // Idle.
                if (findObjectArgs.HitObjectType == PianorollView.HitObjectTypeEnum.Note) {
                	_s_HitObjectType = PianorollView.HitObjectTypeEnum.Note;
					this.Mode = BehaviorMode.NoteDivide;
                }
			}
		}
	}
}
