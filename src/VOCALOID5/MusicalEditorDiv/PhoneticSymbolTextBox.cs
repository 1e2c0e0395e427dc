/*
 * Text box for editing the phonemes of the single selected note. Enter, Tab and losing keyboard
 * focus commit the text through the part's G2PA manager inside a Transaction. Escape restores the
 * note's current phonemes. After Enter, Tab or Escape, focus moves to the enclosing
 * AttackReleaseEffectView, and that focus loss also commits the text.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public partial class PhoneticSymbolTextBox : TextBox
    {
        public double ViewActualHeight { get; set; }

        public PhoneticSymbolTextBox()
        {
            GotFocus += (sender, e) =>
            {
                // Selecting all is posted to the Dispatcher so it runs after the focus change has
                // been processed. Otherwise, for example, a mouse click placing the caret could
                // undo the selection.
                Dispatcher.InvokeAsync(() => { Task.Delay(0); ((TextBox)sender).SelectAll(); });
            };

            // The final true means handled events still arrive, so a commit on focus loss happens
            // even when another handler marked the event handled.
            AddHandler(LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnLostKeyboardFocus), true);
            KeyDown += OnKeyDown;
        }

        private void OnKeyDown(object sender, KeyEventArgs args)
        {
            // Key.Return and Key.Enter are the same enum value, so this branch covers the Enter
            // key once.
            if (args.Key == Key.Return || args.Key == Key.Enter)
            {
                SetPhonemes();
                RemoveFocus();
            }
            else if (args.Key == Key.Tab)
            {
                // Tab commits and leaves the box just like Enter.
                SetPhonemes();
                RemoveFocus();
            }
            else if (args.Key == Key.Escape)
            {
                var mainWindow = Application.Current?.MainWindow as MainWindow;
                var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                if (mehvm == null)
                {
                    return;
                }

                if (mehvm.GetNumSelectedNote() != 1)
                {
                    return;
                }

                var selectedNote = mehvm.GetHeadSelectedNote();
                if (selectedNote == null)
                {
                    return;
                }

                // Escape copies the note's phonemes back into Text before focus leaves. The commit
                // that follows on focus loss then finds no change and returns early.
                this.Text = selectedNote.Phonemes;
                this.RemoveFocus();
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
        {
            SetPhonemes();
        }

        private void SetPhonemes()
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;

            if (mehvm == null)
            {
                return;
            }

            // Phonemes are edited only when exactly one note is selected. Zero or several selected
            // notes leave everything untouched.
            if (mehvm.GetNumSelectedNote() != 1)
            {
                return;
            }

            var note = mehvm.GetHeadSelectedNote();
            if (note == null)
            {
                return;
            }

            // Unchanged text returns early. This also stops the second commit that focus loss
            // triggers after Enter or Tab when the note's phonemes now equal the box text.
            if (this.Text.CompareTo(note.Phonemes) == 0)
            {
                return;
            }

            // Without a G2PA manager for the active part, the text is neither applied nor
            // reverted.
            var g2paManager = mehvm.GetG2PAManager(mehvm.ActivePart);
            if (g2paManager != null)
            {
                using (var transaction = new Transaction(mehvm.Sequence, true))
                {
                    // Protection is cleared before the G2PA calls change the note's phonemes.
                    if (note.IsProtected)
                    {
                        note.IsProtected = false;
                    }

                    // Result starts false, so any early return below leaves the transaction with
                    // Result false.
                    transaction.Result = false;

                    // Empty text asks for phonemes from the lyric: the current lyric is set again,
                    // then the parent part's phonemes are reset.
                    if (string.IsNullOrEmpty(this.Text))
                    {
                        transaction.Result = g2paManager.SetLyrics((IntPtr)note, note.Lyric);
                        if (!transaction.Result)
                        {
                            return;
                        }

                        var midiPart = note.Parent;
                        if (midiPart == null)
                        {
                            return;
                        }

                        transaction.Result = g2paManager.ResetPhonemes((IntPtr)midiPart);
                        if (!transaction.Result)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Non-empty text is applied as the note's phonemes. Only on success is the
                        // note marked protected.
                        transaction.Result = g2paManager.SetPhonemes((IntPtr)note, this.Text);
                        if (!transaction.Result)
                        {
                            return;
                        }

                        note.IsProtected = true;
                    }

                    // After a successful edit, the selection is narrowed to this note alone.
                    mehvm.SelectAllNotes(false);
                    note.IsSelected = true;
                }
            }
        }

        private void RemoveFocus()
        {
            // Focus goes to the nearest enclosing AttackReleaseEffectView. If there is none, view
            // is null and focus stays in the box.
            var view = this.FindAncestor<AttackReleaseEffectView>();
            view?.Focus();
        }
    }
}
