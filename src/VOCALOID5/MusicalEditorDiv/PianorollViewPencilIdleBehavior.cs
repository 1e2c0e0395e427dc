/*
 * Pencil tool: it sets the cursor from what lies under the pointer, and on a left press it
 * captures the mouse, records the press and picks the next Mode. An empty spot leads to insertion,
 * a note body to moving, a note edge to resizing, and a lyric to double-click editing. Shift and
 * Ctrl lead to range or toggle selection instead. The press point, tick, target note, edge flags
 * and original selection go into the shared static fields for the behavior that handles the chosen
 * mode. While capture is held, keys are swallowed and Escape releases it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{

	public class PianorollViewPencilIdleBehavior:PianorollViewIdleBehaviorBase
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			this.AssociatedObject.MouseMove += new MouseEventHandler(this.OnMouseMove);
			this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
			this.AssociatedObject.MouseRightButtonDown += new MouseButtonEventHandler(this.OnMouseRightButtonDown);
			this.AssociatedObject.KeyDown += new KeyEventHandler(this.OnKeyDown);

			// A synthetic MouseMove is raised so the cursor matches what is under the pointer as
			// soon as the tool is attached; it reaches the base handler as well as this one.
			MouseEventArgs mouseDummy = new MouseEventArgs(Mouse.PrimaryDevice, 0);
            mouseDummy.RoutedEvent = Mouse.MouseMoveEvent;
            this.AssociatedObject.RaiseEvent(mouseDummy);
		}
		protected override void OnDetaching()
		{
			base.OnDetaching();
			this.AssociatedObject.MouseMove -= new MouseEventHandler(this.OnMouseMove);
			this.AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
			this.AssociatedObject.MouseRightButtonDown -= new MouseButtonEventHandler(this.OnMouseRightButtonDown);
			this.AssociatedObject.KeyDown -= new KeyEventHandler(this.OnKeyDown);
		}

		private void OnMouseMove(Object sender, MouseEventArgs args)
		{
			if (this.Mode != BehaviorMode.Idle)
				return;

			Point ptScreen = args.GetPosition(this.AssociatedObject);
			PianorollView.FindObjectArgs findObjectArgs = this.AssociatedObject.FindObject(ptScreen, true);
			if (findObjectArgs.TargetNote == null){
				//パートの外か、Noteが無い時はペンカーソルをそのまま
				this.AssociatedObject.Cursor = VocCursors.Pencil;
				return;
				}


				// Over an edge the cursor shows horizontal resizing, and over the rest of a note a
				// hand.
				if (findObjectArgs.IsEdgeLeft || findObjectArgs.IsEdgeRight) {
					this.AssociatedObject.Cursor = Cursors.SizeWE;
					return;
				}

				this.AssociatedObject.Cursor = Cursors.Hand;
		}

		private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs args)
		{
			if (this.Mode != BehaviorMode.Idle)
				return;
			MusicalEditorViewModel vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
			if (vm == null)
				return;

			// Nothing is recorded unless capture succeeds, so a failed capture leaves Mode Idle.
			if (this.AssociatedObject.CaptureMouse()) {
				_s_PtDownPianorollView = args.GetPosition(this.AssociatedObject);
				_s_TickDownPianorollView = vm.CalcViewPositionToTick(_s_PtDownPianorollView.X);
        		// With a track active but no part, the first part whose begin and end ticks
        		// include the press tick (bounds inclusive) becomes active before hit-testing.
        		if (vm.ActiveTrack != null && vm.ActivePart == null) {
          			int nTargetTick = vm.CalcViewPositionToTick(_s_PtDownPianorollView.X, true);
          			foreach (Ralleria.VOCALOID.VSM.WIVSMMidiPart midiPart in vm.ActiveTrack.Parts) {
            			if (midiPart.AbsBegin.Tick <= nTargetTick && nTargetTick <= midiPart.AbsEnd.Tick) {
              				vm.ChangeActivePart(midiPart);
              				break;
            			}
          			}
        		}
				PianorollView.FindObjectArgs findObjectArgs = this.AssociatedObject.FindObject(_s_PtDownPianorollView, true);
				if (findObjectArgs.TargetNote == null) {
					// Clearing the shared target and edge flags keeps stale data from an earlier
					// press out of note insertion.
					_s_targetNote = null;
					_s_HitObjectType = PianorollView.HitObjectTypeEnum.None;
					_s_IsNoteEdgeLeft = false;
					_s_IsNoteEdgeRight = false;
					this.Mode = BehaviorMode.NoteInsertWait;
					return;
				}
				else {
					_s_targetNote = findObjectArgs.TargetNote;
					_s_IsNoteEdgeLeft = findObjectArgs.IsEdgeLeft;
					_s_IsNoteEdgeRight = findObjectArgs.IsEdgeRight;
					// The note's selection before this press is kept so later modes can tell
					// whether the press itself selected it.
					_s_OrgIsSelected = _s_targetNote.Note.IsSelected;
					if (findObjectArgs.HitObjectType == PianorollView.HitObjectTypeEnum.Note) {
						_s_HitObjectType = PianorollView.HitObjectTypeEnum.Note;
				
						// Shift on an edge still resizes, selecting only that note when it was
						// unselected; Shift on the body starts range selection.
						if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) {
							if (findObjectArgs.IsEdgeLeft || findObjectArgs.IsEdgeRight) {
								//Resize Note
								if (!_s_targetNote.Note.IsSelected) {
									vm.SelectAllNotes(false);
									_s_targetNote.Note.IsSelected = true;
								}
								vm.DoUpdateView(this,UpdateViewTypeFlag.NoteSelection);//ローカルプレビュー対応
								if (_s_IsNoteEdgeLeft) {
									this.Mode = BehaviorMode.NoteResizeLeftWait;
								}
								else {
									this.Mode = BehaviorMode.NoteResizeRightWait;
								}
							}
							else {
								//Capture Shift Selection:Select note range
								this.Mode = BehaviorMode.NoteShiftSelect;
								this.AssociatedObject.Cursor = null;//デフォルトに戻す
							}
						}
						else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
							//Capture Ctrl Selection:Toggle note select.
							App.AudioEngine?.NoteGuideAudio(vm.ActivePart, findObjectArgs.TargetNote.Note.NoteNumber,findObjectArgs.TargetNote.Note.Phonemes);
							// Ctrl plays a guide tone for the note and toggles selection in the
							// next mode, leaving the current selection untouched here.
							this.Mode = BehaviorMode.NoteCtrlSelect;
							this.AssociatedObject.Cursor = null;//デフォルトに戻す
						}
						else {
							// A plain press keeps an existing multi-selection so the whole group
							// can move or resize. The left edge is tested before the right.
							if (!_s_targetNote.Note.IsSelected) {
								vm.SelectAllNotes(false);
								_s_targetNote.Note.IsSelected = true;
							}
							if (_s_IsNoteEdgeLeft) {
								this.Mode = BehaviorMode.NoteResizeLeftWait;
							}
							else if (_s_IsNoteEdgeRight) {
								this.Mode = BehaviorMode.NoteResizeRightWait;
							}
							else {
								this.Mode = BehaviorMode.NoteMoveWait;
							}
						}
						return;
					}
					else if (findObjectArgs.HitObjectType == PianorollView.HitObjectTypeEnum.Lyric) {
						//IsDoubleClick:
						_s_HitObjectType = PianorollView.HitObjectTypeEnum.Lyric;
						// A lyric hit keeps the capture and waits in IsDoubleClick for the next
						// press.
						this.Mode = BehaviorMode.IsDoubleClick;
					}
				}
			}
		}
	
		private void OnMouseRightButtonDown(Object sender, MouseButtonEventArgs args)
		{
			if (this.Mode != BehaviorMode.Idle)
				return;
			// A right press anywhere switches to NoteSingleSelect without capturing the mouse or
			// recording a position.
			this.Mode = BehaviorMode.NoteSingleSelect;
		}

		private void OnKeyDown(Object sender, KeyEventArgs args)
		{
			// During a capture every key is marked handled, which also keeps arrow keys from the
			// base handler; Escape only releases capture.
			if (this.AssociatedObject.IsMouseCaptured) {
				if (args.Key == Key.Escape ) {
					//キャンセル
					this.AssociatedObject.ReleaseMouseCapture();
				}
				args.Handled = true;
			}
		}
	}
}
