/*
 * Ends a click on a note in NoteSingleSelect mode. A left release clears the selection and selects
 * _s_targetNote. A right release hit-tests the release point and selects that note alone only if
 * it is not already selected. Both buttons record the focused note and redraw the selection when
 * something changed, then go Idle and release capture. Losing capture just returns to Idle.
 */
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// A click on a note without a drag: the left button makes the target note the only selected
    /// one; the right button selects the note under the pointer only when it is not selected
    /// yet, so a context menu on a selected group keeps the group.
    /// </summary>
    public class PianorollViewNoteSingleSelectBehavior : PianorollViewBehaviorBase
    {
        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonUp += OnMouseRightButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching() {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonUp -= OnMouseRightButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args) {
            if (Mode != BehaviorMode.NoteSingleSelect) {
                return;
            }
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            // The selection changes only with an active part and a target note, but the mode reset
            // below runs either way.
            if (vm?.ActivePart != null && _s_targetNote?.Note != null) {
                // Clearing everything first makes the target the only selected note.
                vm.SelectAllNotes(false);
                _s_targetNote.Note.IsSelected = true;
                vm.LastFocusedNote = _s_targetNote.Note;
                vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);
            }
            // Idle is set before ReleaseMouseCapture so the resulting LostMouseCapture does
            // nothing.
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs args) {
            if (Mode != BehaviorMode.NoteSingleSelect) {
                return;
            }
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm?.ActivePart != null) {
                // The right button uses the note under the release point, not the note recorded at
                // mouse down.
                PianorollView.FindObjectArgs findArgs = AssociatedObject.FindObject(args.GetPosition(AssociatedObject));
                // Releasing over empty space or over a selected note changes nothing, so a right
                // click on a selected group keeps the group.
                if (findArgs.TargetNote?.Note != null && !findArgs.TargetNote.Note.IsSelected) {
                    vm.SelectAllNotes(false);
                    findArgs.TargetNote.Note.IsSelected = true;
                    vm.LastFocusedNote = findArgs.TargetNote.Note;
                    vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);
                }
            }
            Mode = BehaviorMode.Idle;
            // Unlike the left-button path, the cursor is not reset here.
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.NoteSingleSelect) {
                return;
            }
            Mode = BehaviorMode.Idle;
        }
    }
}
