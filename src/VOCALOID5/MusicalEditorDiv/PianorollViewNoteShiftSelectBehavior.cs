/*
 * On a left release in NoteShiftSelect mode, takes the note returned by GetHeadSelectedNote as the
 * anchor and selects every note of the active part whose absolute tick lies between the anchor and
 * the clicked note, inclusive. Every other note is deselected. It walks the part from GetNote(0)
 * along Next. It then records the focused note, asks the view to redraw the selection, goes Idle
 * and releases capture. Without a view model, active part or target note it only resets to Idle.
 */
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// Shift-click on a note: selects the run of notes between the first selected note and the
    /// clicked one. Extending either way leaves only that run selected. With nothing selected,
    /// only the clicked note is selected.
    /// </summary>
    public class PianorollViewNoteShiftSelectBehavior : PianorollViewBehaviorBase
    {
        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching() {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args) {
            if (Mode != BehaviorMode.NoteShiftSelect) {
                return;
            }
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            WIVSMNote target = _s_targetNote?.Note;
            // A missing part or target cancels the gesture with no change to the selection.
            if (vm?.ActivePart == null || target == null) {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            WIVSMNote anchor = vm.GetHeadSelectedNote();
            // With no anchor only the target's flag is set; other notes are left as they are.
            if (anchor == null) {
                target.IsSelected = true;
            } else if (target.AbsPosition.Tick < anchor.AbsPosition.Tick) {
                // 左側に拡張
                for (WIVSMNote note = vm.ActivePart.GetNote(0); note != null; note = note.Next) {
                    // Both bounds are inclusive. With the anchor at tick 960 and the target at
                    // 480, notes at 480, 720 and 960 end up selected and a note at 1200 is
                    // deselected.
                    note.IsSelected = target.AbsPosition.Tick <= note.AbsPosition.Tick && note.AbsPosition.Tick <= anchor.AbsPosition.Tick;
                }
            } else {
                // 右側に拡張
                for (WIVSMNote note = vm.ActivePart.GetNote(0); note != null; note = note.Next) {
                    // This branch also handles the target and anchor sharing a tick, in which case
                    // only notes at exactly that tick stay selected.
                    note.IsSelected = anchor.AbsPosition.Tick <= note.AbsPosition.Tick && note.AbsPosition.Tick <= target.AbsPosition.Tick;
                }
            }
            vm.LastFocusedNote = target;
            vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);
            // Mode becomes Idle before ReleaseMouseCapture, so the LostMouseCapture that follows
            // is ignored by the guard in OnLostMouseCapture.
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.NoteShiftSelect) {
                return;
            }
            Mode = BehaviorMode.Idle;
        }
    }
}
