/*
 * Handles piano-roll input for any tool while no drag is under way: wheel zoom and scroll,
 * keyboard-row highlighting, arrow-key selection and transposition, and pausing auto-scroll on a
 * press during playback. The mouse handlers act only while the shared Mode is Idle. The key
 * handler acts only while the view does not hold mouse capture, so a drag started by a derived
 * behavior is left alone. Selection changes end with DoUpdateView using the NoteSelection flag.
 * Pitch changes run inside a Transaction on the sequence and then play a guide tone for the head
 * selected note.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{

	public class PianorollViewIdleBehaviorBase:PianorollViewBehaviorBase
	{
		protected override void OnAttached()
		{
			// Derived tool behaviors call base.OnAttached and then add their own handlers for the
			// same events, so this class's private handlers and theirs both run.
			this.AssociatedObject.MouseWheel += new MouseWheelEventHandler(this.OnMouseWheel);
			this.AssociatedObject.MouseMove += new MouseEventHandler(this.OnMouseMove);
			this.AssociatedObject.KeyDown += new KeyEventHandler(this.OnKeyDown);
			this.AssociatedObject.MouseLeftButtonDown+=new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
		 	this.AssociatedObject.MouseLeave+= new MouseEventHandler(this.OnMouseLeave);
		}
		protected override void OnDetaching()
		{
			// A newly created delegate removes the one added in OnAttached, because delegates with
			// the same target and method compare equal.
			this.AssociatedObject.MouseWheel -= new MouseWheelEventHandler(this.OnMouseWheel);
			this.AssociatedObject.MouseMove -= new MouseEventHandler(this.OnMouseMove);
			this.AssociatedObject.KeyDown -= new KeyEventHandler(this.OnKeyDown);
			this.AssociatedObject.MouseLeftButtonDown-=new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
			this.AssociatedObject.MouseLeave-= new MouseEventHandler(this.OnMouseLeave);
		}

		private void OnMouseWheel(Object sender, MouseWheelEventArgs args)
		{
			if (this.Mode != BehaviorMode.Idle)
				return;
			MusicalEditorViewModel vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
			if (vm == null)
				return;
			// During playback, when not recording and with auto-scroll On, a wheel turn first
			// switches the main view model's auto-scroll to TemporaryOff.
			if (App.AudioEngine.IsPlaying && vm.IsRecording() == false && vm.AutoScrollMode == AutoScrollMode.On)
			{
				MainViewModel mainViewModel = (System.Windows.Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
				if (mainViewModel != null)
				{
					mainViewModel.AutoScrollMode = AutoScrollMode.TemporaryOff;
				}
			}

			// Ctrl+Shift is tested first because the Ctrl-only branch would otherwise catch it;
			// with no modifier the event is left unhandled.
			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
			{
				// Each notch steps horizontal zoom by HorizontalZoomOffset, clamped to the minimum
				// and maximum; at 9 with offset 2 and maximum 10, an upward turn gives Min(10, 11)
				// = 10.
				vm.SliderHorizontalZoom = (args.Delta > 0) ? Math.Min(vm.HorizontalZoomMaximum, vm.SliderHorizontalZoom + vm.HorizontalZoomOffset) : Math.Max(vm.HorizontalZoomMinimum, vm.SliderHorizontalZoom - vm.HorizontalZoomOffset);
				args.Handled = true;
			}
			else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
			{
				vm.SliderVerticalZoom = (args.Delta > 0) ? Math.Min(vm.VerticalZoomMaximum, vm.SliderVerticalZoom + vm.VerticalZoomOffset) : Math.Max(vm.VerticalZoomMinimum, vm.SliderVerticalZoom - vm.VerticalZoomOffset);
				args.Handled = true;
			}
			else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
			{
				MainWindow mainWindow = System.Windows.Application.Current?.MainWindow as MainWindow;
				if (mainWindow != null)
				{
					if (mainWindow.xMusicalEditorDiv?.xRulerViewer != null)
					{
						// Ruler and piano roll scroll by the same amount so they stay aligned; a
						// Delta of 120 moves each offset 120 toward the start.
						mainWindow.xMusicalEditorDiv.xRulerViewer.ScrollToHorizontalOffset(mainWindow.xMusicalEditorDiv.xRulerViewer.ContentHorizontalOffset - args.Delta);
					}
				}
				if (mainWindow != null)
				{
					if (mainWindow.xMusicalEditorDiv?.xPianorollViewer != null)
					{
						mainWindow.xMusicalEditorDiv.xPianorollViewer.ScrollToHorizontalOffset(mainWindow.xMusicalEditorDiv.xPianorollViewer.ContentHorizontalOffset - args.Delta);
					}
				}
				args.Handled = true;
			}
		}



		private void OnMouseMove(Object sender, MouseEventArgs args)
		{
			if (this.Mode != BehaviorMode.Idle)
				return;

			MusicalEditorViewModel vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
			if (vm == null)
				return;

			Point ptScreen = args.GetPosition(this.AssociatedObject);
			// The pointer's vertical position and the view's actual height give the note number
			// whose keyboard row is highlighted.
			int nNoteNumber = vm.GetNoteNumber(this.AssociatedObject.ActualHeight, ptScreen);

			vm.UpdateKeyboardHighlight(nNoteNumber);
		}

		private void OnKeyDown(Object sender, KeyEventArgs args)
		{
			MusicalEditorViewModel vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
			if (vm == null)
				return;

      // Arrow keys are ignored while the view holds mouse capture, which the pencil behavior takes
      // on a press; Mode is not checked here.
      if(! this.AssociatedObject.IsMouseCaptured) { 
			  switch(args.Key) {
                    case Key.Left:
              
				     // Shift+Left grows or shrinks a run anchored at LastFocusedNote. With no
				     // focused note and nothing selected, it selects the part's last note.
				     // Otherwise it first drops selected notes outside the straight run from the
				     // focused note, then acts on the count.
				     if((Keyboard.Modifiers & ModifierKeys.Shift) != 0){
              //未選択に対してはこんな処理
              if(vm.LastFocusedNote == null) {
                        if(vm.GetNumSelectedNote()==0) { 
                            if (0  < vm.ActivePart.NumNotes) {
                                  vm.ActivePart.GetNote(vm.ActivePart.NumNotes - 1).IsSelected = true;
                            }
                        }
              }
              else { 
					     vm.DeselectOutOfStraightSelection(vm.LastFocusedNote);
             
						     // With exactly one note selected, the note before the focused note is
						     // added.
						     if(vm.GetNumSelectedNote() == 1) {
						       if (vm.LastFocusedNote.Prev != null) {
							       vm.LastFocusedNote.Prev.IsSelected = true;
						       }
               }
					     else if (1 < vm.GetNumSelectedNote()) {
                // A run ending at the focused note extends left past its head, and any other run
                // shrinks by its tail; for notes A B C D with C focused, B..C becomes A..C and
                // C..D becomes C.
                if(vm.GetTailSelectedNote().Equals(vm.LastFocusedNote)){
                  Ralleria.VOCALOID.VSM.WIVSMNote noteNext=vm.GetHeadSelectedNote();
                   if (noteNext.Prev != null) {
                    noteNext.Prev.IsSelected = true;
                   } 
                }
                else {
                  vm.GetTailSelectedNote().IsSelected = false;
                }
					     }else {
						     // With nothing selected, the focused note and its predecessor are
						     // selected together.
						     vm.LastFocusedNote.IsSelected = true;
						     if (vm.LastFocusedNote.Prev != null) {
							     vm.LastFocusedNote.Prev.IsSelected = true;
						     }
					     }
              }
				              }
            else {
                  // Plain Left selects the part's last note when nothing is selected. Otherwise it
                  // leaves only the note before the head selected, and the selection stays
                  // unchanged at the first note.
                  if (vm.GetNumSelectedNote() == 0) {
                        if (0  < vm.ActivePart.NumNotes) {
                            vm.ActivePart.GetNote(vm.ActivePart.NumNotes - 1).IsSelected = true;
                        }
                    }
                    else {
                        Ralleria.VOCALOID.VSM.WIVSMNote headNote=vm.GetHeadSelectedNote();

                        if(headNote!=null && headNote.Prev !=null) { 
                          vm.SelectAllNotes(false);
                          headNote.Prev.IsSelected = true;
                        }
                    }
            }
					  // Views refresh and the key is marked handled even when the selection did
					  // not change.
					  vm.DoUpdateView(this,UpdateViewTypeFlag.NoteSelection);
					  args.Handled = true; 
					  break; 
            case Key.Right:
				      // Shift+Right mirrors Shift+Left: it starts from the first note, extends
				      // through Next, and shrinks a run by its head.
				      if((Keyboard.Modifiers & ModifierKeys.Shift) != 0){
              //未選択に対してはこんな処理
              if(vm.LastFocusedNote == null) {
                      if(vm.GetNumSelectedNote()==0) { 
                        if (0  < vm.ActivePart.NumNotes) {
                              vm.ActivePart.GetNote(0).IsSelected = true;
                        }
                      }
              }
              else { 

					     //左側に選択音符を認めない
					     vm.DeselectOutOfStraightSelection(vm.LastFocusedNote);
             
               if (vm.GetNumSelectedNote() == 1) {
                if (vm.LastFocusedNote.Next != null) {
                 vm.LastFocusedNote.Next.IsSelected = true;
                }
              }
              else if (1 < vm.GetNumSelectedNote()) {

                if(vm.GetHeadSelectedNote().Equals(vm.LastFocusedNote)){
                   Ralleria.VOCALOID.VSM.WIVSMNote noteNext=vm.GetTailSelectedNote();
                   if (noteNext.Next != null) {
                      noteNext.Next.IsSelected = true;
                   }
                }
                else {
                  vm.GetHeadSelectedNote().IsSelected = false;
                }
              }
              else {
						    vm.LastFocusedNote.IsSelected = true;
						       if (vm.LastFocusedNote.Next != null) {
							        vm.LastFocusedNote.Next.IsSelected = true;
						       }
              }
            }
				}
          else {
            // Plain Right selects the first note when nothing is selected. Otherwise it leaves
            // only the note after the tail selected, and stays unchanged at the last note.
            if (vm.GetNumSelectedNote() == 0) {
                        if (0  < vm.ActivePart.NumNotes) {
                            vm.ActivePart.GetNote(0).IsSelected = true;
                        }
                    }
                    else {
                        Ralleria.VOCALOID.VSM.WIVSMNote tailNote=vm.GetTailSelectedNote();

                        if(tailNote!=null && tailNote.Next !=null) { 
                          vm.SelectAllNotes(false);
                          tailNote.Next.IsSelected = true;
                        }
                    }


                }
					  vm.DoUpdateView(this,UpdateViewTypeFlag.NoteSelection);
					  args.Handled = true;
					  break;
					case Key.Up:
					{	
                		// Selected notes move by one semitone, or by 12 with Shift.
                		int nSemitone=0;

				    	if((Keyboard.Modifiers & ModifierKeys.Shift) != 0){
							nSemitone=12;
						}else{
							nSemitone=1;
						}

						if (0 < vm.GetNumSelectedNote()){
							using (Transaction tr = new Transaction(vm.Sequence, true)) {

                				VSM.WIVSMNote note=vm.ActivePart.GetNote(0);
								// The walk goes from the part's first note through Next and stops
								// at the first SetNoteNumber that reports failure, leaving that
								// false in tr.Result.
								while(note!=null){
									if (note.IsSelected) {
										tr.Result = note.SetNoteNumber(note.NoteNumber+nSemitone);
										if (!tr.Result) {
											break;
										}    
									}
                  					note=note.Next;
								}

                				// The guide tone uses the head selected note's current number and
                				// phonemes; a null audio engine skips it.
                				Ralleria.VOCALOID.VSM.WIVSMNote headnote=vm.GetHeadSelectedNote();
                				App.AudioEngine?.NoteGuideAudio(vm.ActivePart,headnote.NoteNumber,headnote.Phonemes);
							}
						}
           		args.Handled=true;
				break;
				}
				case Key.Down:
				{
                		int nSemitone=0;

				    	if((Keyboard.Modifiers & ModifierKeys.Shift) != 0){
							nSemitone=12;
						}else{
							nSemitone=1;
						}

						if (0 < vm.GetNumSelectedNote()){
							using (Transaction tr = new Transaction(vm.Sequence, true)) {

                				VSM.WIVSMNote note=vm.ActivePart.GetNote(0);
								while(note!=null){

									if (note.IsSelected) {
										tr.Result = note.SetNoteNumber(note.NoteNumber-nSemitone);

										if (!tr.Result) {
											break;
										}
									}
                  					note=note.Next;
								}

                				Ralleria.VOCALOID.VSM.WIVSMNote headnote=vm.GetHeadSelectedNote();
                				App.AudioEngine?.NoteGuideAudio(vm.ActivePart,headnote.NoteNumber,headnote.Phonemes);
							}
						}
                		args.Handled = true;
					break;
				}

			}
			}

      }


		private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs args)
		{
			if (this.Mode != BehaviorMode.Idle)
				return;
			MusicalEditorViewModel vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
			if (vm == null)
				return;

			// In Idle, a left press only pauses auto-scroll during playback; note editing on a
			// press is left to derived behaviors.
			if (App.AudioEngine.IsPlaying && vm.IsRecording() == false && vm.AutoScrollMode == AutoScrollMode.On)
			{
				MainViewModel mainViewModel = (System.Windows.Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
				if (mainViewModel != null)
				{
					mainViewModel.AutoScrollMode = AutoScrollMode.TemporaryOff;
				}
			}
		}




		private void OnMouseLeave(Object sender, MouseEventArgs args)
		{
			if (this.Mode != BehaviorMode.Idle)
				return;

			MusicalEditorViewModel vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
			if (vm == null)
				return;

			// On leave, -1 is passed in place of a note number taken from the pointer.
			vm.UpdateKeyboardHighlight(-1);
		}
	}
}
