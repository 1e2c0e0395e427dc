using System;
using System.Collections.Generic;
using System.Windows;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// Job menu, Insert Lyrics: opens InsertLyricsDlg with the lyrics of the selected notes and
    /// writes the entered words to the selected notes in order, one word per note, in one
    /// transaction. Words beyond the last selected note are dropped; notes beyond the last word
    /// keep their lyric.
    /// </summary>
    public class InsertLyricsCommand : DelegateCommand
    {
        public InsertLyricsCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            var mehvm = (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            return mehvm?.ActivePart != null && mehvm.HasSelectedNote();
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (mehvm?.ActivePart == null)
            {
                return;
            }

            var dlg = new InsertLyricsDlg { Owner = mainWindow, Lyrics = mehvm.ExtractInsertLyricsString() };
            if (dlg.ShowDialog() != true)
            {
                return;
            }
            ApplyLyrics(mehvm, dlg.Lyrics);
        }

        private static void ApplyLyrics(MusicalEditorViewModel mehvm, string lyrics)
        {
            string[] words = (lyrics ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            List<WIVSMNote> notes = mehvm.GetSelectedNotes();
            G2PAManager g2paManager = mehvm.GetG2PAManager(mehvm.ActivePart);
            if (words.Length == 0 || notes.Count == 0 || g2paManager == null)
            {
                return;
            }

            using (Transaction transaction = new Transaction(mehvm.Sequence, true))
            {
                for (int i = 0; i < notes.Count && i < words.Length; i++)
                {
                    transaction.Result = g2paManager.SetLyrics((IntPtr)notes[i], words[i]);
                    if (!transaction.Result)
                    {
                        break;
                    }
                }
            }
        }
    }
}
