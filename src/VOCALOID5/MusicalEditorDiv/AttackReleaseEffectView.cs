/*
 * The view builds its three child controls in code and does nothing until a Loaded event finds a
 * MusicalEditorViewModel as DataContext. It then subscribes to the view model's UpdateViewEvent.
 * Changes of singer, active part or effect manager reload the effect list for the active part's
 * voice bank and rebuild both palettes before refreshing from the selection. Note and selection
 * changes only refresh.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// The panel under the piano roll: the lyric and phonetic symbol boxes of the selected note
    /// and its attack and release effects. It follows the note selection: the boxes show the
    /// lyric and phonemes when one note is selected, and each effect palette shows the effect and
    /// strength of the first selected note (a dash when the selected notes' strengths differ),
    /// hidden when no note is selected. The lyric boxes return focus here when they are done.
    /// </summary>
    public class AttackReleaseEffectView : ViewBase
    {
        private readonly LetterPhoneticControl _letterPhonetic = new LetterPhoneticControl();
        private readonly AttackReleaseEffectControl _attack = new AttackReleaseEffectControl { IsAttack = true };
        private readonly AttackReleaseEffectControl _release = new AttackReleaseEffectControl { IsAttack = false };

        public AttackReleaseEffectView()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_letterPhonetic);
            panel.Children.Add(_attack);
            panel.Children.Add(_release);
            Content = panel;
            Loaded += OnAttackReleaseEffectViewLoaded;
        }

        private void OnAttackReleaseEffectViewLoaded(object sender, RoutedEventArgs args)
        {
            // Without the view model the handler stays attached, so a later Loaded tries again.
            if (!(DataContext is MusicalEditorViewModel vm))
            {
                return;
            }
            // Detached first, so later Loaded events cannot subscribe UpdateView a second time.
            Loaded -= OnAttackReleaseEffectViewLoaded;
            vm.UpdateViewEvent += UpdateView;
            // With no active part, the manager is loaded with a null voice bank ID.
            vm.AttackReleaseEffectManager.Load(vm.ActivePart?.VoiceBankID);
            _attack.UpdateEffectIcon();
            _release.UpdateEffectIcon();
            UpdateSelectedNote(vm);
        }

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (!(DataContext is MusicalEditorViewModel vm))
            {
                return;
            }
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.AttackReleaseEffectManager:
                case UpdateViewTypeFlag.Singer:
                case UpdateViewTypeFlag.ActivePart:
                    // The reload comes before the palettes are rebuilt, and both come before the
                    // selection is restored on them.
                    vm.AttackReleaseEffectManager.Load(vm.ActivePart?.VoiceBankID);
                    _attack.UpdateEffectIcon();
                    _release.UpdateEffectIcon();
                    UpdateSelectedNote(vm);
                    break;
                case UpdateViewTypeFlag.Sequence:
                case UpdateViewTypeFlag.NoteSelection:
                case UpdateViewTypeFlag.AllParameterSelection:
                case UpdateViewTypeFlag.Note:
                case UpdateViewTypeFlag.AttackReleaseEffect:
                    UpdateSelectedNote(vm);
                    break;
            }
        }

        private void UpdateSelectedNote(MusicalEditorViewModel vm)
        {
            List<WIVSMNote> notes = vm.GetSelectedNotes();
            // With two or more notes selected, both boxes are emptied, just as with none selected.
            WIVSMNote single = notes.Count == 1 ? notes[0] : null;
            _letterPhonetic.xLetterTextBox.Text = single?.Lyric ?? string.Empty;
            _letterPhonetic.xPhoneticSymbolTextBox.Text = single?.Phonemes ?? string.Empty;

            UpdateEffect(_attack, notes);
            UpdateEffect(_release, notes);
        }

        private static void UpdateEffect(AttackReleaseEffectControl control, List<WIVSMNote> notes)
        {
            if (notes.Count == 0)
            {
                control.Hide();
                return;
            }
            control.Show();
            // The effect shown comes from the first selected note only; a note without effect data
            // leaves the palette visible with its previous selection.
            WIVSMDvqm dvqm = notes[0].GetDvqm(control.IsAttack);
            if (dvqm == null)
            {
                return;
            }
            // An empty effect clears all four category lists before the restore, so no earlier
            // selection stays highlighted.
            if (dvqm.IsEmpty)
            {
                control.xListboxPIT.UnselectAll();
                control.xListboxDYN.UnselectAll();
                control.xListboxTON.UnselectAll();
                control.xListboxORN.UnselectAll();
            }
            control.RestoreSelectAttackReleaseEffect(dvqm);
            // Exists also visits notes[0], which always matches. Example: strengths 0.5, 0.5 and
            // 0.8 give isMixed true; a note without effect data compares as null and also counts
            // as mixed.
            bool isMixed = notes.Exists(note => note.GetDvqm(control.IsAttack)?.TopFactor != dvqm.TopFactor);
            control.SetInitializeValue(dvqm.TopFactor, isMixed);
        }
    }
}
