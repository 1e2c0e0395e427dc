/*
 * Waits after a press on a note's right edge, acting only while Mode is NoteResizeRightWait and
 * using the press point and target note recorded in _s_PtDownPianorollView and _s_targetNote. The
 * first mouse move calls PrepareResizeNote, puts a UIThumbNote for every selected note on the
 * thumbnail canvas, shows the horizontal resize cursor and switches Mode to NoteResizeRight. A
 * release without a move switches Mode to NoteSingleSelect, and losing mouse capture returns to
 * Idle.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// Waiting state after pressing on a note's right edge; the first move starts the resize and a
    /// release without moving becomes a single select.
    /// </summary>
    public class PianorollViewNoteResizeRightWaitBehavior : PianorollViewBehaviorBase
    {
        /// <summary>
        /// All three handlers check Mode first, so the behavior can stay attached with the others
        /// and react only in its own state.
        /// </summary>
        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// Removes exactly the handlers OnAttached added.
        /// </summary>
        protected override void OnDetaching() {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.NoteResizeRightWait) {
                return;
            }
            // Without a MusicalEditorViewModel the move is ignored and Mode stays at the waiting
            // state, so the next move tries again.
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null) {
                return;
            }
            // The resize needs the note pressed at mouse down; without one the handler throws
            // before any thumb is built or Mode changes.
            if (_s_targetNote != null) {
                // The first argument is false for the right edge.
                AssociatedObject.PrepareResizeNote(false, _s_PtDownPianorollView, _s_targetNote);
            } else {
                throw new System.ApplicationException("想定外の動作");
            }

            UINote note = null;
            UIThumbNote thumb = null;
            // Only selected notes get a thumb, so the right-edge resize covers the whole
            // selection, not just the pressed note.
            foreach (UIControl child in AssociatedObject.xCanvasNote.VirtualChildren) {
                note = child as UINote;
                // Children that are not UINote, or have no Note, give null here and are skipped.
                if (note?.Note != null && note.Note.IsSelected) {
                    // Current and Original values start equal. For example, a note at relative
                    // tick 480 with length 240 gets Time and OriginalTime 480 and Length and
                    // OriginalLength 240.
                    thumb = new UIThumbNote {
                        Note = note.Note,
                        Time = note.Note.RelPosition.Tick,
                        OriginalTime = note.Note.RelPosition.Tick,
                        Length = note.Note.Duration.Tick,
                        OriginalLength = note.Note.Duration.Tick,
                        Number = note.Note.NoteNumber,
                        OriginalNumber = note.Note.NoteNumber,
                        Width = note.Width,
                        Height = note.Height,
                        Background = note.Note.GetOverlayFillBrush(),
                        SnapsToDevicePixels = false,
                        ViewHeight = AssociatedObject.ActualHeight,
                        WidthPerTick = vm.WidthPerTick,
                    };
                    AssociatedObject.xCanvasThumbnail.Children.Add(thumb);
                }
            }
            // Mode is changed last, after the thumbs and the cursor are ready.
            AssociatedObject.Cursor = Cursors.SizeWE;
            // Switching Mode hands later events over to the NoteResizeRight behavior.
            Mode = BehaviorMode.NoteResizeRight;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args) {
            if (Mode != BehaviorMode.NoteResizeRightWait) {
                return;
            }
            // A release with no move is treated as a click. Mode moves to NoteSingleSelect, and
            // mouse capture is not released here.
            if (_s_targetNote != null) {
                Mode = BehaviorMode.NoteSingleSelect;
            } else {
                throw new System.ApplicationException("想定外の動作");
            }
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.NoteResizeRightWait) {
                return;
            }
            // Losing capture while waiting drops the gesture; no thumbs were built yet.
            Mode = BehaviorMode.Idle;
        }
    }
}
