/*
 * Turns a press on a note into a drag once the mouse moves. While the mode is NoteMoveWait, the
 * first move prepares the drag from the stored press point and target note. It then adds one
 * UIThumbNote for each selected note in xCanvasNote.VirtualChildren and switches the mode to
 * NoteMove. A release without movement switches to NoteSingleSelect instead, and lost capture
 * returns to Idle.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class PianorollViewNoteMoveWaitBehavior : PianorollViewBehaviorBase
    {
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
            if (Mode != BehaviorMode.NoteMoveWait) {
                return;
            }
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null) {
                return;
            }
            if (_s_targetNote != null) {
                // A null target note in this mode is treated as an impossible state and raised as
                // an ApplicationException rather than ignored.
                AssociatedObject.PrepareDragNote(_s_PtDownPianorollView, _s_targetNote);
            } else {
                throw new System.ApplicationException("想定外の動作");
            }

            UINote note = null;
            UIThumbNote thumb = null;
            // Only notes present in VirtualChildren get thumbnails, and the later move works from
            // the thumbnails alone.
            foreach (UIControl child in AssociatedObject.xCanvasNote.VirtualChildren) {
                note = child as UINote;
                if (note?.Note != null && note.Note.IsSelected) {
                    // Time and Number start equal to OriginalTime and OriginalNumber; the move
                    // release adds offsetTick and offsetNumber to the Original values, so those
                    // must keep the note's starting position.
                    thumb = new UIThumbNote {
                        Note = note.Note,
                        Time = note.Note.RelPosition.Tick,
                        OriginalTime = note.Note.RelPosition.Tick,
                        Length = note.Note.Duration.Tick,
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
            AssociatedObject.Cursor = Cursors.Hand;
            // Switching to NoteMove hands the following mouse events to the NoteMove behavior,
            // whose handlers check for that mode.
            Mode = BehaviorMode.NoteMove;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args) {
            if (Mode != BehaviorMode.NoteMoveWait) {
                return;
            }
            if (_s_targetNote != null) {
                // A press and release without movement becomes a single-note selection; this
                // handler changes only the mode and does not release capture.
                Mode = BehaviorMode.NoteSingleSelect;
            } else {
                throw new System.ApplicationException("想定外の動作");
            }
        }

        /// <summary>
        /// No thumbnails exist yet in this mode, so only the mode needs resetting.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.NoteMoveWait) {
                return;
            }
            Mode = BehaviorMode.Idle;
        }
    }
}
