/*
 * Regenerates phonemes for the selected MIDI parts across all tracks of the current sequence. The
 * command is enabled when at least one selected MIDI part exists in any track. Running it resets
 * the phonemes of each such part that has notes and a G2PA manager. Each part is reset in its own
 * Transaction on its sequence.
 */
using System;
using System.Windows;

using VP = Ralleria.VOCALOID.VSM;
using VCSL = Ralleria.VOCALOID.VCSLib;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;
using Ralleria.VOCALOID.G2PA;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class ConvertPhoneticSymbolsCommand : DelegateCommand
    {
        public ConvertPhoneticSymbolsCommand() {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// Null parts are skipped. Notes are not checked here, so a selected MIDI part with no
        /// notes still enables the command.
        /// </summary>
        private bool CanExecuteBody(object parameter) {
            MainWindow mainwin = Application.Current?.MainWindow as MainWindow;
            MainViewModel vm = mainwin?.DataContext as MainViewModel;
            if (vm?.Sequence == null) {
                return false;
            }

            foreach (var track in vm.Sequence.Tracks) {
                for (ulong i = 0; i < track.NumParts; ++i) {
                    var part = track.GetPart(i);
                    if (part == null) {
                        continue;
                    }
                    if (part is VP.WIVSMMidiPart midi && part.IsSelected) {
                        return true;
                    }
                }
            }
            return false;
        }

        //音素化を実行する
        private void ExecuteBody(object parameter) {
            MainWindow mainwin = Application.Current?.MainWindow as MainWindow;
            MainViewModel vm = mainwin?.DataContext as MainViewModel;
            MusicalEditorViewModel musicalvm = mainwin?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;

            if (vm?.Sequence == null || musicalvm == null) {
                return;
            }

            foreach (var track in vm.Sequence.Tracks) {
                for (ulong i = 0; i < track.NumParts; ++i) {
                    var part = track.GetPart(i);
                    if (part == null) {
                        continue;
                    }
                    // Parts with no notes are skipped even when selected.
                    if (part is VP.WIVSMMidiPart midi && part.IsSelected && midi.NumNotes > 0) {
                        G2PAManager g2paManager = musicalvm.GetG2PAManager(midi);
                        if (g2paManager != null) {
                            string err_string1 = null, err_string2 = null;
                            // The lyric error strings are not used.
                            musicalvm.GetLyrics(midi, out err_string1, out err_string2);
                            // The transaction's Result receives the value returned by
                            // ResetPhonemes for this part.
                            using (Transaction transaction = new Transaction(midi.Sequence, true)) {
                                transaction.Result = g2paManager.ResetPhonemes((IntPtr)midi);
                            }
                        }
                    }
                }
            }
        }
    }
}
