/*
 * A lyric entry box that writes its text to the single selected note through the active part's
 * G2PA manager. It does so when Enter or Tab is pressed or when keyboard focus is lost. Escape
 * instead restores the note's current lyric. After committing or restoring, focus moves to the
 * enclosing AttackReleaseEffectView, and that focus change runs SetLyrics once more.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class LetterTextBox : EnableIMETextBox
    {
        public double ViewActualHeight { get; set; }

        public LetterTextBox()
        {
            GotFocus += (sender, e) =>
            {
                // Queued on the dispatcher so that select-all runs after the focus event has
                // finished.
                Dispatcher.InvokeAsync(() =>
                {
                    Task.Delay(0);
                    (sender as TextBox).SelectAll();
                });
            };
            // Registered with handledEventsToo set to true, so the lyric is committed even when
            // another handler has marked the focus change handled.
            AddHandler(LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnLostKeyboardFocus), true);
            PreviewKeyDown += OnPreviewKeyDown;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            if ((args.Key == Key.Return) || (args.Key == Key.Return))
            {
                SetLyrics();
                RemoveFocus();
            }
            else if (args.Key == Key.Tab)
            {
                SetLyrics();
                RemoveFocus();
            }
            else if (args.Key == Key.Escape)
            {
                MusicalEditorViewModel context = (Application.Current?.MainWindow as MainWindow)?
                    .xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                if (null == context)
                {
                    return;
                }
                if (context.GetNumSelectedNote() != 1)
                {
                    return;
                }
                // Text is reset to the note's lyric first. The focus move that follows runs
                // SetLyrics, which then finds the text equal to the lyric and stops.
                VSM.WIVSMNote note = context.GetHeadSelectedNote();
                if (null == note)
                {
                    return;
                }
                Text = note.Lyric;
                RemoveFocus();
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
        {
            SetLyrics();
        }

        private void SetLyrics()
        {
            MusicalEditorViewModel context = (Application.Current?.MainWindow as MainWindow)?
                .xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (null == context)
            {
                return;
            }
            if (context.GetNumSelectedNote() != 1)
            {
                return;
            }
            VSM.WIVSMNote note = context.GetHeadSelectedNote();
            if (null == note)
            {
                return;
            }
            // Compared before trimming, so " la" against "la" still goes on, and the trimmed text
            // is what gets stored.
            if (0 == Text.CompareTo(note.Lyric))
            {
                return;
            }
            Text = Text.Trim();

            G2PA.G2PAManager g2paMgr = context.GetG2PAManager(context.ActivePart);
            if (null != g2paMgr)
            {
                using (Transaction trans = new Transaction(context.Sequence, true))
                {
                    // On failure the method returns early and skips the reselect.
                    trans.Result = g2paMgr.SetLyrics((IntPtr)note, Text);
                    if (!trans.Result)
                    {
                        return;
                    }
                    // Clears the whole selection, then reselects only this note.
                    context.SelectAllNotes(false);
                    note.IsSelected = true;
                }
            }
        }

        private void RemoveFocus()
        {
            // If there is no such ancestor, focus stays where it is.
            AttackReleaseEffectView view = this.FindAncestor<AttackReleaseEffectView>();
            view?.Focus();
        }
    }
}
