/*
 * Implements the arrow tool's idle state in the piano roll. Hovering sets the cursor from what
 * FindObject reports. A left press records the press point and the hit in static fields of
 * PianorollViewBehaviorBase and switches Mode to a pending state such as NoteMoveWait,
 * SongPositionJump or NoteShiftSelect; a right press switches straight to NoteSingleSelect. Once
 * Mode leaves Idle, the handlers here return early until it is Idle again.
 */
namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	using System.Windows;
	using System.Windows.Input;
	using Ralleria.VOCALOID.VSM;
	using static Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv.PianorollView;

	public class PianorollViewArrowIdleBehavior : PianorollViewIdleBehaviorBase
	{
		protected override void OnAttached()
		{
			// After the base subscriptions, a synthetic MouseMove sets the cursor for whatever is
			// already under the pointer.
			base.OnAttached();
			AssociatedObject.MouseMove						+= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown            += OnMouseLeftButtonDown;
			AssociatedObject.MouseRightButtonDown           += OnMouseRightButtonDown;
			AssociatedObject.KeyDown						+= OnKeyDown;
			var mouseEventArgs								= new MouseEventArgs(Mouse.PrimaryDevice, 0);
			mouseEventArgs.RoutedEvent						= Mouse.MouseMoveEvent;
			AssociatedObject.RaiseEvent(mouseEventArgs);
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.MouseMove						-= OnMouseMove;
			AssociatedObject.MouseLeftButtonDown			-= OnMouseLeftButtonDown;
			AssociatedObject.MouseRightButtonDown			-= OnMouseRightButtonDown;
			AssociatedObject.KeyDown						-= OnKeyDown;
		}

		void OnMouseMove(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.Idle) return;

			var pianorollView								= AssociatedObject;
			Point ptMousePointInCanvas						= args.GetPosition(pianorollView);
			FindObjectArgs findObjectArgs					= pianorollView.FindObject(ptMousePointInCanvas, true);
			if (findObjectArgs.TargetNote == null) {
				pianorollView.Cursor						= null;
				return;
			} else {
				// Edges take priority over the body: either edge shows the resize cursor, and the
				// rest of the note shows the hand.
				if (findObjectArgs.IsEdgeLeft || findObjectArgs.IsEdgeRight) {
					pianorollView.Cursor				= Cursors.SizeWE;
                    return;
				}
				pianorollView.Cursor					= Cursors.Hand;
			}
		}

		void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.Idle) return;

			var viewModel									= AssociatedObject.DataContext as MusicalEditorViewModel;
			if (viewModel == null) return;

			if (AssociatedObject.CaptureMouse()) {
				
				// These fields are accessed through the type name, so they are static and shared
				// by every behavior that reads them.
				PianorollViewBehaviorBase._s_PtDownPianorollView	= args.GetPosition(AssociatedObject);
				FindObjectArgs findObjectArgs						= AssociatedObject.FindObject(PianorollViewBehaviorBase._s_PtDownPianorollView, true);
				// Empty space clears the recorded target and deselects all control parameters
				// unless Ctrl is held. It then makes the part at the press point active and enters
				// SongPositionJump.
				if (findObjectArgs.TargetNote == null) {
					PianorollViewBehaviorBase._s_targetNote 		= null;
					PianorollViewBehaviorBase._s_HitObjectType		= HitObjectTypeEnum.None;
					PianorollViewBehaviorBase._s_IsNoteEdgeLeft     = false;
                    PianorollViewBehaviorBase._s_IsNoteEdgeRight 	= false;
					if ((Keyboard.Modifiers & ModifierKeys.Control) == 0) {
						viewModel.SelectAllControlParameters(false);
                        viewModel.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection, null, null);
                    }
					viewModel.ChangeActivePart(PianorollViewBehaviorBase._s_PtDownPianorollView);
					Mode											= BehaviorMode.SongPositionJump;
				} else {
					PianorollViewBehaviorBase._s_targetNote 		= findObjectArgs.TargetNote;
					PianorollViewBehaviorBase._s_IsNoteEdgeLeft		= findObjectArgs.IsEdgeLeft;
					PianorollViewBehaviorBase._s_IsNoteEdgeRight 	= findObjectArgs.IsEdgeRight;
					// Keeps the selection state the note had before this press.
					PianorollViewBehaviorBase._s_OrgIsSelected      = PianorollViewBehaviorBase._s_targetNote.Note.IsSelected;
					if (findObjectArgs.HitObjectType == HitObjectTypeEnum.Note) {
						PianorollViewBehaviorBase._s_HitObjectType	= HitObjectTypeEnum.Note;
						// Shift is checked before Ctrl, so Ctrl+Shift enters NoteShiftSelect; only
						// the Ctrl and plain paths play the guide sound.
						if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) {
							Mode									= BehaviorMode.NoteShiftSelect;
							AssociatedObject.Cursor					= null;
						} else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
							App.AudioEngine?.NoteGuideAudio(viewModel.ActivePart, findObjectArgs.TargetNote.Note.NoteNumber, findObjectArgs.TargetNote.Note.Phonemes);
							Mode									= BehaviorMode.NoteCtrlSelect;
							AssociatedObject.Cursor					= null;
						} else {
							// A plain press on an unselected note replaces the selection with that
							// note; on an already selected note the selection is left as it is.
							if (!PianorollViewBehaviorBase._s_targetNote.Note.IsSelected) {
								viewModel.SelectAllNotes(false);
								PianorollViewBehaviorBase._s_targetNote.Note.IsSelected = true;
							}
							App.AudioEngine?.NoteGuideAudio(viewModel.ActivePart, findObjectArgs.TargetNote.Note.NoteNumber, findObjectArgs.TargetNote.Note.Phonemes);
							// The left edge is tested before the right, so a note flagged on both
							// edges enters NoteResizeLeftWait.
							if (PianorollViewBehaviorBase._s_IsNoteEdgeLeft) {
								Mode								= BehaviorMode.NoteResizeLeftWait;
							} else if (PianorollViewBehaviorBase._s_IsNoteEdgeRight) {
								Mode								= BehaviorMode.NoteResizeRightWait;
							} else {
								Mode								= BehaviorMode.NoteMoveWait;
							}
						}
						// Set on every note-press path, including Shift, which played no sound.
						AssociatedObject.LastGuideSoundNumber   = findObjectArgs.TargetNote.Note.NoteNumber;
					} else if (findObjectArgs.HitObjectType == HitObjectTypeEnum.Lyric) {
						PianorollViewBehaviorBase._s_HitObjectType	= HitObjectTypeEnum.Lyric;
						// A lyric hit enters IsDoubleClick; other hit types leave Mode at Idle.
						Mode									= BehaviorMode.IsDoubleClick;
					}
				}
			}
		}

		void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.Idle) return;
			// Switches to NoteSingleSelect with no hit test and no capture.
			Mode											= BehaviorMode.NoteSingleSelect;
		}
		
		void OnKeyDown(object sender, KeyEventArgs args)
		{
			// While the mouse is captured, every key is marked handled so it does not route
			// further; Escape also releases the capture.
			if (AssociatedObject.IsMouseCaptured) {
				if (args.Key == Key.Escape) {
					AssociatedObject.ReleaseMouseCapture();
				}
				args.Handled						= true;
			}
		}
	}
}
