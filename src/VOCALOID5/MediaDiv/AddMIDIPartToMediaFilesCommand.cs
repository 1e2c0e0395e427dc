/*
 * Saves the one selected, fully rendered MIDI part with notes as a user clip in the media library.
 * It also writes a preview audio file for the clip and refreshes the media panel. ExecuteBody
 * shows a dialog for the phrase name, type and genre tags, key and tempo, then calls
 * SaveMidiPartToMediaFiles. That method fills a new mutable clip in a fixed order: search filter,
 * key, tempo, then a full copy of the part's effects, notes and controllers. Every helper returns
 * a bool, and the first false stops the rest of the chain. Any failure surfaces as one general
 * error box, and the main window's view models are fetched again from the WPF application at each
 * use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    /// <summary>
    /// 選択されたVOCALOIDのMIDIパートをMedia Filesに追加するコマンド
    /// </summary>
    public class AddMIDIPartToMediaFilesCommand : DelegateCommand
    {
        /// <summary>
        /// Passes the two private methods below to the base class's Set as the can-execute and
        /// execute delegates.
        /// </summary>
        public AddMIDIPartToMediaFilesCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// Command invoke condition.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            // The view model is reached through the WPF main window's DataContext. With no
            // application, no main window or another DataContext type, the null-conditional chain
            // yields null and the command is disabled.
            MainViewModel model = System.Windows.Application.Current?.MainWindow?.DataContext as MainViewModel;
            List<WIVSMMidiPart> selectedMidiParts = model?.Sequence?.SelectedMidiParts;
            if (null == selectedMidiParts)
            {
                return false;
            }
            // Only a single selection qualifies: with zero or two or more selected parts, part
            // stays null. A part with zero notes is rejected as well, so there is always something
            // to preview.
            WIVSMMidiPart part = 1 == selectedMidiParts.Count ? selectedMidiParts[0] : null;
            if (null == part || 0 == part.NumNotes)
            {
                return false;
            }
            // The command stays disabled while the sequence reports that rendering is not
            // finished.
            if (false == model.Sequence.IsFinishedRendering)
            {
                return false;
            }
            // The part must report a non-empty rendered file path that exists on disk. File.Exists
            // also returns false for an invalid or inaccessible path, so such a path simply
            // disables the command.
            string previewFilePath = part.GetRenderedFilePath();
            if (string.IsNullOrEmpty(previewFilePath))
            {
                return false;
            }
            return File.Exists(previewFilePath);
        }

        /// <summary>
        /// Command invoke body.
        /// </summary>
        private void ExecuteBody(object parameter)
        {
            // Unlike CanExecuteBody, this requires App.MediaManager. It repeats the
            // single-selection and rendering checks but not the note-count or rendered-file
            // checks. Each failed check returns silently, with no message box.
            if (null == App.MediaManager)
            {
                return;
            }
            // Re-resolves the view model instead of caching it, so the selection read here is the
            // current one, not the one seen by CanExecuteBody.
            MainViewModel model = System.Windows.Application.Current?.MainWindow?.DataContext as MainViewModel;
            List<WIVSMMidiPart> selectedMidiParts = model?.Sequence?.SelectedMidiParts;
            if (null == selectedMidiParts)
            {
                return;
            }
            if (1 != selectedMidiParts.Count)
            {
                return;
            }
            if (false == model.Sequence.IsFinishedRendering)
            {
                return;
            }
            WIVSMMidiPart part = selectedMidiParts[0];

            // The dialog is bound to the selected part and owned by the main window, and its title
            // comes from the localized resources.
            AddPartToMediaDlg dlg = new AddPartToMediaDlg()
            {
                DataContext = part,
                Owner = System.Windows.Application.Current.MainWindow,
                Title = Properties.Resources.AddVocaloidPartToMediaDlg_Title,
            };
            if (null == dlg)
            {
                return;
            }
            // ShowDialog returns a nullable bool, so only an explicit true continues. Cancel or
            // closing the dialog does nothing and shows no message.
            if (true == dlg.ShowDialog())
            {
                // ret carries success through the following steps. Each step runs only while ret
                // is still true, so one error box at the end covers all failures.
                bool ret = true;

                // An empty or null phrase name counts as failure, because Save needs it as the
                // clip's name.
                string phraseName = dlg.GetSavePhraseName();
                if (string.IsNullOrEmpty(phraseName))
                {
                    ret = false;
                }

                // The lists start empty, so they are never null when ret stays true. An empty tag
                // selection is valid and just adds no filter entries.
                List<string> selectedTypeTags = new List<string>();
                if (true == ret)
                {
                    // A null list from the dialog fails the save; an empty list does not.
                    selectedTypeTags = dlg.GetSelectedTypeTags();
                    if (null == selectedTypeTags)
                    {
                        ret = false;
                    }
                }

                List<string> selectedGenreTags = new List<string>();
                if (true == ret)
                {
                    selectedGenreTags = dlg.GetSelectedGenreTags();
                    if (null == selectedGenreTags)
                    {
                        ret = false;
                    }
                }
                // Key and tempo are read even after an earlier failure, but they are used only
                // when every earlier step succeeded.
                Key partKey = dlg.PartKey;
                int partTempo = dlg.PartTempoValue;
                if (true == ret)
                {
                    // All clip building and the preview audio happen in this one call. A false
                    // here skips the panel refresh and shows the error box.
                    ret = SaveMidiPartToMediaFiles(part, phraseName, selectedTypeTags, selectedGenreTags, partKey, partTempo);
                }
                if (true == ret)
                {
                    // Refreshes the media panel so the new clip is listed. If this returns false,
                    // the error box still appears, although the clip was already saved by then.
                    ret = UpdateMediaDiv(System.Windows.Application.Current.MainWindow as MainWindow);
                }
                if (false == ret)
                {
                    // The same generic save-error message covers every failure above, from an
                    // empty name to a failed audio render.
                    MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow, Properties.Resources.MsgBox_Save_Media_Error);
                }
            }
        }

        /// <summary>
        /// Returns false only when the window or its xMediaDiv is missing. If the panel's
        /// DataContext is not a MediaViewModel, the notification is skipped and true is still
        /// returned.
        /// </summary>
        private bool UpdateMediaDiv(MainWindow mainwin)
        {
            if (null == mainwin?.xMediaDiv)
            {
                return false;
            }
            (mainwin?.xMediaDiv?.DataContext as MediaViewModel)?.UpdateViewNotified(UpdateViewTypeFlag.InitializeMediaView);
            return true;
        }

        /// <summary>
        /// Builds and saves the clip in this order: filter, key, tempo, MIDI part copy, Save, then
        /// the preview audio. Returns false at the first failing step, without undoing what earlier
        /// steps did.
        /// </summary>
        private bool SaveMidiPartToMediaFiles(WIVSMMidiPart part, string phraseName, List<string> selectedTypeTags, List<string> selectedGenreTags, Key partKey, int partTempo)
        {
            if (null == App.MediaManager)
            {
                return false;
            }
            if (null == part)
            {
                return false;
            }
            if (null == selectedTypeTags)
            {
                return false;
            }
            if (null == selectedGenreTags)
            {
                return false;
            }

            // A fresh mutable clip is taken from the media manager. It must also be known to that
            // manager through HasMutableClip before anything is written into it.
            MutableClip mutableClip = App.MediaManager.CreateMutableClip();
            if (null == mutableClip)
            {
                return false;
            }
            if (false == App.MediaManager.HasMutableClip(mutableClip))
            {
                return false;
            }

            // The filter is filled before key and tempo, and those before the MIDI data. A filter
            // failure therefore stops the method before the clip gets any musical content.
            if (false == SetMutableFilter(part, mutableClip, selectedTypeTags, selectedGenreTags))
            {
                return false;
            }
            if (false == mutableClip.SetPartKey(partKey))
            {
                return false;
            }
            if (false == mutableClip.SetPartTempo(partTempo))
            {
                return false;
            }
            if (false == SetMutableMidiPart(part, mutableClip))
            {
                return false;
            }
            VMMError error = VMMError.None;
            // Save takes the phrase name and a true flag and reports errors through an out value.
            // A null clip, any error other than VMMError.None, or a clip the manager does not list
            // all count as failure.
            UserClip userClip = mutableClip.Save(phraseName, true, out error);
            if (null == userClip)
            {
                return false;
            }
            if (VMMError.None != error)
            {
                return false;
            }
            if (false == App.MediaManager.HasUserClip(userClip))
            {
                return false;
            }

            // When the part has zero notes, no preview audio is written and the method still
            // returns true. CanExecuteBody already rules this out, but ExecuteBody does not check
            // the note count again.
            if (0 < part.NumNotes)
            {
                // The preview goes into an "audio" folder beside the saved clip file. For a clip
                // at D:\lib\p1\clip.dat, the folder is D:\lib\p1\audio.
                string dir = Path.Combine(Path.GetDirectoryName(userClip.ClipPath), "audio");
                if (string.IsNullOrEmpty(dir))
                {
                    return false;
                }
                // The folder is created only when it is missing. Directory.CreateDirectory also
                // creates any missing parent folders.
                if (false == Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // The file name is MediaViewModel.PreviewFile, so the media view can find the
                // preview at a known place under each clip.
                string path = Path.Combine(dir, MediaViewModel.PreviewFile);
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }
                // The audio engine renders the part into that file. If rendering fails, the whole
                // save reports failure, even though the clip itself is already saved.
                if (false == App.AudioEngine.MakeAuditionAndClipAudioFile(part, path, null))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills the clip's filter in this order: singer group, language, singer ID, type tags,
        /// then genre tags. The first failure stops the remaining steps.
        /// </summary>
        private bool SetMutableFilter(WIVSMMidiPart part, MutableClip mutableClip, List<string> selectedTypeTags, List<string> selectedGenreTags)
        {
            if (null == part)
            {
                return false;
            }
            if (null == mutableClip)
            {
                return false;
            }
            if (null == selectedTypeTags)
            {
                return false;
            }
            if (null == selectedGenreTags)
            {
                return false;
            }

            // The filter is reached through the clip's Filter property and written in place; no
            // filter object is created here.
            MutableFilter mutableFilter = mutableClip.Filter;
            if (null == mutableFilter)
            {
                return false;
            }
            if (false == SetMutableFilterSingerGroup(part, mutableFilter))
            {
                return false;
            }
            if (false == SetMutableFilterLanguage(part, mutableFilter))
            {
                return false;
            }
            if (false == SetMutableFilterSingerID(part, mutableFilter))
            {
                return false;
            }
            if (false == SetMutableFilterType(mutableFilter, selectedTypeTags))
            {
                return false;
            }
            if (false == SetMutableFilterGenre(mutableFilter, selectedGenreTags))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The singer group is the name of the database voice bank matched by the part's
        /// VoiceBankID. An unknown ID or a bank with an empty name fails the whole save.
        /// </summary>
        private bool SetMutableFilterSingerGroup(WIVSMMidiPart part, MutableFilter mutableFilter)
        {
            if (null == part)
            {
                return false;
            }
            if (null == mutableFilter)
            {
                return false;
            }
            if (string.IsNullOrEmpty(part.VoiceBankID))
            {
                return false;
            }
            if (null == App.DatabaseManager)
            {
                return false;
            }
            // Looked up with GetVoiceBankByCompID, so VoiceBankID is used as the bank's comp ID.
            VOCALOID.VDM.VoiceBank voiceBank = App.DatabaseManager.GetVoiceBankByCompID(part.VoiceBankID);
            if (null == voiceBank)
            {
                return false;
            }
            if (string.IsNullOrEmpty(voiceBank.Name))
            {
                return false;
            }
            // Only the bank's display name is stored as the singer group, not its ID; the ID is
            // stored separately by SetMutableFilterSingerID.
            if (false == mutableFilter.AddSingerGroup(voiceBank.Name))
            {
                return false;
            }
            return true;
        }

        private bool SetMutableFilterLanguage(WIVSMMidiPart part, MutableFilter mutableFilter)
        {
            if (null == part)
            {
                return false;
            }
            if (null == mutableFilter)
            {
                return false;
            }
            if (string.IsNullOrEmpty(part.VoiceBankID))
            {
                return false;
            }
            // The language comes from the musical editor view model, so this needs the main window
            // and its editor panel to be live. G2PAManagerLangID.NUL is treated as failure.
            VOCALOID.VOCALOID5.MusicalEditorDiv.MusicalEditorViewModel musicalEditorDiv = (System.Windows.Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext as VOCALOID.VOCALOID5.MusicalEditorDiv.MusicalEditorViewModel;
            if (null == musicalEditorDiv)
            {
                return false;
            }
            // GetLangID maps the voice bank to a language. The resulting enum value is stored in
            // the filter as a plain int.
            VOCALOID.G2PA.G2PAManagerLangID langID = musicalEditorDiv.GetLangID(part.VoiceBankID);
            if (VOCALOID.G2PA.G2PAManagerLangID.NUL == langID)
            {
                return false;
            }
            if (false == mutableFilter.AddLanguage((int)langID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the part's raw VoiceBankID string as the singer ID. An empty ID fails here as
        /// well, although SetMutableFilterSingerGroup has already rejected it.
        /// </summary>
        private bool SetMutableFilterSingerID(WIVSMMidiPart part, MutableFilter mutableFilter)
        {
            if (null == part)
            {
                return false;
            }
            if (null == mutableFilter)
            {
                return false;
            }
            if (string.IsNullOrEmpty(part.VoiceBankID))
            {
                return false;
            }
            if (false == mutableFilter.AddSingerID(part.VoiceBankID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds each type tag in list order, and an empty list succeeds with nothing added. A null
        /// or empty tag fails the save, and any tags before it stay in the filter.
        /// </summary>
        private bool SetMutableFilterType(MutableFilter mutableFilter, List<string> selectedTypeTags)
        {
            if (null == mutableFilter)
            {
                return false;
            }
            if (null == selectedTypeTags)
            {
                return false;
            }
            foreach (string typeTag in selectedTypeTags)
            {
                if (string.IsNullOrEmpty(typeTag))
                {
                    return false;
                }
                if (false == mutableFilter.AddType(typeTag))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rules as SetMutableFilterType, applied to the genre tags: list order is kept, an
        /// empty list succeeds, and one blank tag fails the save.
        /// </summary>
        private bool SetMutableFilterGenre(MutableFilter mutableFilter, List<string> selectedGenreTags)
        {
            if (null == mutableFilter)
            {
                return false;
            }
            if (null == selectedGenreTags)
            {
                return false;
            }
            foreach (string genreTag in selectedGenreTags)
            {
                if (string.IsNullOrEmpty(genreTag))
                {
                    return false;
                }
                if (false == mutableFilter.AddGenre(genreTag))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the part into the clip in this order: language, duration, style name, voice bank
        /// ID, audio effects, MIDI effects, notes, then controllers. An empty style name or voice
        /// bank ID stops the copy.
        /// </summary>
        private bool SetMutableMidiPart(WIVSMMidiPart part, MutableClip mutableClip)
        {
            if (null == part)
            {
                return false;
            }
            if (null == mutableClip)
            {
                return false;
            }
            // The MIDI part comes from the CreateMidiPart property, and a null result fails the
            // save.
            MutableMidiPart mutableMidiPart = mutableClip.CreateMidiPart;
            if (null == mutableMidiPart)
            {
                return false;
            }
            if (false == SetMutableMidiPartLangID(mutableMidiPart, part.VoiceBankID))
            {
                return false;
            }
            // The part's length is passed as its tick count.
            VSMRelTick duration = part.Duration;
            if (false == mutableMidiPart.SetDuration(duration.Tick))
            {
                return false;
            }
            if (string.IsNullOrEmpty(part.StyleName))
            {
                return false;
            }
            if (false == mutableMidiPart.SetStyleName(part.StyleName))
            {
                return false;
            }
            if (string.IsNullOrEmpty(part.VoiceBankID))
            {
                return false;
            }
            if (false == mutableMidiPart.SetVoiceBankID(part.VoiceBankID))
            {
                return false;
            }
            if (false == SetMutableAudioEffect(part, mutableMidiPart))
            {
                return false;
            }
            if (false == SetMutableMidiEffect(part, mutableMidiPart))
            {
                return false;
            }
            if (false == SetMutableNote(part, mutableMidiPart))
            {
                return false;
            }
            if (false == SetMutableMidiController(part, mutableMidiPart))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Repeats the GetLangID lookup made for the filter. The same voice bank ID therefore gives
        /// the same language for both the filter and the MIDI part.
        /// </summary>
        private bool SetMutableMidiPartLangID(MutableMidiPart mutableMidiPart, string voiceBankID)
        {
            if (null == mutableMidiPart)
            {
                return false;
            }
            if (string.IsNullOrEmpty(voiceBankID))
            {
                return false;
            }
            VOCALOID.VOCALOID5.MusicalEditorDiv.MusicalEditorViewModel musicalEditorDiv = (System.Windows.Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext as VOCALOID.VOCALOID5.MusicalEditorDiv.MusicalEditorViewModel;
            if (null == musicalEditorDiv)
            {
                return false;
            }
            VOCALOID.G2PA.G2PAManagerLangID langID = musicalEditorDiv.GetLangID(voiceBankID);
            if (VOCALOID.G2PA.G2PAManagerLangID.NUL == langID)
            {
                return false;
            }
            if (false == mutableMidiPart.SetLangID((int)langID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies audio effects by index from 0 to NumAudioEffect minus 1. Each one is inserted at
        /// the same index, so the chain order is kept. Zero effects succeeds, but a missing effect
        /// manager fails.
        /// </summary>
        private bool SetMutableAudioEffect(WIVSMMidiPart part, MutableMidiPart mutableMidiPart)
        {
            if (null == part)
            {
                return false;
            }
            if (null == mutableMidiPart)
            {
                return false;
            }
            WIVSMEffectManager effectManager = part.EffectManager;
            if (null == effectManager)
            {
                return false;
            }
            ulong vsmAudioEffectNumber = effectManager.NumAudioEffect;
            for (ulong i = 0; i < vsmAudioEffectNumber; i++)
            {
                WIVSMAudioEffect vsmAudioEffect = effectManager.GetAudioEffect(i);
                if (null == vsmAudioEffect)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(vsmAudioEffect.Id))
                {
                    return false;
                }
                // The effect is created from its Id alone. Its bypass state and parameter values
                // are set right after by the two shared helpers.
                MutableAudioEffect mutableAudioEffect = mutableMidiPart.InsertAudioEffect(i, vsmAudioEffect.Id);
                if (null == mutableAudioEffect)
                {
                    return false;
                }
                if (false == SetMutableEffectBypass(vsmAudioEffect, mutableAudioEffect))
                {
                    return false;
                }
                if (false == SetMutableEffectParameter(vsmAudioEffect, mutableAudioEffect))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same copy as SetMutableAudioEffect for MIDI effects. The bypass and parameter helpers
        /// take the shared WIVSMEffect and MutableEffect base types, so they serve both kinds.
        /// </summary>
        private bool SetMutableMidiEffect(WIVSMMidiPart part, MutableMidiPart mutableMidiPart)
        {
            if (null == part)
            {
                return false;
            }
            if (null == mutableMidiPart)
            {
                return false;
            }
            WIVSMEffectManager effectManager = part.EffectManager;
            if (null == effectManager)
            {
                return false;
            }
            ulong vsmMidiEffectNumber = effectManager.NumMidiEffect;
            for (ulong i = 0; i < vsmMidiEffectNumber; i++)
            {
                WIVSMMidiEffect vsmMidiEffect = effectManager.GetMidiEffect(i);
                if (null == vsmMidiEffect)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(vsmMidiEffect.Id))
                {
                    return false;
                }
                MutableMidiEffect mutableMidiEffect = mutableMidiPart.InsertMidiEffect(i, vsmMidiEffect.Id);
                if (null == mutableMidiEffect)
                {
                    return false;
                }
                if (false == SetMutableEffectBypass(vsmMidiEffect, mutableMidiEffect))
                {
                    return false;
                }
                if (false == SetMutableEffectParameter(vsmMidiEffect, mutableMidiEffect))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The bypass state is stored as an ordinary parameter named "Bypass", with the int value
        /// of BypassInfo.Status: ON when the effect is bypassed, otherwise OFF.
        /// </summary>
        private bool SetMutableEffectBypass(WIVSMEffect vsmEffect, MutableEffect mutableEffect)
        {
            if (null == vsmEffect)
            {
                return false;
            }
            if (null == mutableEffect)
            {
                return false;
            }
            BypassInfo.Status status = BypassInfo.Status.OFF;
            if (true == vsmEffect.IsBypassed)
            {
                status = BypassInfo.Status.ON;
            }
            // Runs before SetMutableEffectParameter, so "Bypass" is always the effect's first
            // added parameter.
            MutableEffectParameter mutableEffectParam = mutableEffect.AddParameter("Bypass");
            if (null == mutableEffectParam)
            {
                return false;
            }
            // SetValueInt returns nothing that is checked here, so only a null parameter can fail
            // this step.
            mutableEffectParam.SetValueInt((int)status);
            return true;
        }

        /// <summary>
        /// Copies each effect value by index, under its own name. An empty name or an unsupported
        /// value type fails the save.
        /// </summary>
        private bool SetMutableEffectParameter(WIVSMEffect vsmEffect, MutableEffect mutableEffect)
        {
            if (null == vsmEffect)
            {
                return false;
            }
            if (null == mutableEffect)
            {
                return false;
            }
            ulong vsmEffectValueNumber = vsmEffect.NumValue;
            for (ulong i = 0; i < vsmEffectValueNumber; i++)
            {
                WIVSMEffectValue vsmEffectValue = vsmEffect.GetValueByIndex(i);
                if (null == vsmEffectValue)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(vsmEffectValue.Name))
                {
                    return false;
                }
                // The parameter is added before its type is checked. On an unsupported type, the
                // method returns false with that parameter already in the effect but without a
                // value.
                MutableEffectParameter mutableEffectParam = mutableEffect.AddParameter(vsmEffectValue.Name);
                if (null == mutableEffectParam)
                {
                    return false;
                }
                // The value type chooses the setter. Int uses RawInt, Float uses RawFloat, and
                // String uses RawString, which must be non-null but may be empty.
                switch (vsmEffectValue.Type)
                {
                    case VSMEffectValueType.Int:
                        mutableEffectParam.SetValueInt(vsmEffectValue.RawInt);
                        break;
                    case VSMEffectValueType.Float:
                        mutableEffectParam.SetValueFloat(vsmEffectValue.RawFloat);
                        break;
                    case VSMEffectValueType.String:
                        if (null == vsmEffectValue.RawString)
                        {
                            return false;
                        }
                        mutableEffectParam.SetValueString(vsmEffectValue.RawString);
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the notes in index order. Each note needs a non-empty lyric and phonemes. It is
        /// then given its protected flag, note number and velocity, expression, vibrato, Dvqm and
        /// singing skill, in that order.
        /// </summary>
        private bool SetMutableNote(WIVSMMidiPart part, MutableMidiPart mutableMidiPart)
        {
            if (null == part)
            {
                return false;
            }
            if (null == mutableMidiPart)
            {
                return false;
            }
            ulong vsmNoteNumber = part.NumNotes;
            for (ulong i = 0; i < vsmNoteNumber; i++)
            {
                WIVSMNote vsmNote = part.GetNote(i);
                if (null == vsmNote)
                {
                    return false;
                }
                // Position and duration are both taken as ticks, using the note's RelPosition and
                // Duration.
                int position = vsmNote.RelPosition.Tick;
                int duration = vsmNote.Duration.Tick;
                if (string.IsNullOrEmpty(vsmNote.Lyric))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(vsmNote.Phonemes))
                {
                    return false;
                }
                // InsertNote receives only timing and text. Pitch and velocity are set afterwards
                // by SetMutableNoteEvent.
                MutableNote mutableNote = mutableMidiPart.InsertNote(position, duration, vsmNote.Lyric, vsmNote.Phonemes);
                if (null == mutableNote)
                {
                    return false;
                }
                if (false == mutableNote.SetProtected(vsmNote.IsProtected))
                {
                    return false;
                }
                if (false == SetMutableNoteEvent(vsmNote, mutableNote))
                {
                    return false;
                }
                if (false == SetMutableNoteExpression(vsmNote, mutableNote))
                {
                    return false;
                }
                if (false == SetMutableVibrato(vsmNote, mutableNote))
                {
                    return false;
                }
                if (false == SetMutableDvqm(vsmNote, mutableNote))
                {
                    return false;
                }
                if (false == SetMutableSingingSkill(vsmNote, mutableNote))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the note number and velocity into the note that InsertNote created.
        /// </summary>
        private bool SetMutableNoteEvent(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (null == vsmNote)
            {
                return false;
            }
            if (null == mutableNote)
            {
                return false;
            }
            if (false == mutableNote.SetNumber(vsmNote.NoteNumber))
            {
                return false;
            }
            if (false == mutableNote.SetVelocity(vsmNote.NoteVelocity))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies seven expression fields one-to-one from the value returned by GetNoteExpression:
        /// Accent, BendDepth, BendLength, Decay, Opening, FallPort and RisePort.
        /// </summary>
        private bool SetMutableNoteExpression(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (null == vsmNote)
            {
                return false;
            }
            if (null == mutableNote)
            {
                return false;
            }
            VSMNoteExpression noteExpression = vsmNote.GetNoteExpression();
            if (false == mutableNote.SetAccent(noteExpression.Accent))
            {
                return false;
            }
            if (false == mutableNote.SetBendDepth(noteExpression.BendDepth))
            {
                return false;
            }
            if (false == mutableNote.SetBendLength(noteExpression.BendLength))
            {
                return false;
            }
            if (false == mutableNote.SetDecay(noteExpression.Decay))
            {
                return false;
            }
            if (false == mutableNote.SetOpening(noteExpression.Opening))
            {
                return false;
            }
            if (false == mutableNote.SetFallPort(noteExpression.FallPort))
            {
                return false;
            }
            if (false == mutableNote.SetRisePort(noteExpression.RisePort))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the vibrato type, sets the vibrato duration, then copies the Depth and Rate events
        /// into the note's existing Vibrato object.
        /// </summary>
        private bool SetMutableVibrato(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (null == vsmNote)
            {
                return false;
            }
            if (null == mutableNote)
            {
                return false;
            }
            MutableVibrato mutableVibrato = mutableNote.Vibrato;
            if (null == mutableVibrato)
            {
                return false;
            }
            VMMVibratoType vmmType = VMMVibratoType.None;
            // A vibrato type with no mapping fails the save; VSMVibratoType.None is a valid,
            // mapped value.
            if (false == ChangeVibratoType(vsmNote.VibratoType, out vmmType))
            {
                return false;
            }
            if (false == mutableVibrato.SetType(vmmType))
            {
                return false;
            }
            if (false == mutableVibrato.SetDuration(vsmNote.VibratoDuration))
            {
                return false;
            }
            // Walks the event types by casting 0 to Length minus 1 to the enum. It visits the
            // declared members only if they are numbered from zero with no gaps. Every visited
            // value must map, or the save fails.
            int vsmVibratoParameterTypeNumber = Enum.GetValues(typeof(VSMVibratoEventType)).Length;
            for (int i = 0; i < vsmVibratoParameterTypeNumber; i++)
            {
                VSMVibratoEventType vsmVibratoEventType = (VSMVibratoEventType)i;
                VMMVibratoParameterType vmmVibratoParameterType = VMMVibratoParameterType.Depth;
                if (false == GetVibratoParameterType(vsmVibratoEventType, out vmmVibratoParameterType))
                {
                    return false;
                }
                ulong vsmVibratoEventNumber = vsmNote.GetNumVibratoEvent(vsmVibratoEventType);
                for (ulong j = 0; j < vsmVibratoEventNumber; j++)
                {
                    WIVSMVibratoEvent vsmVibratoEvent = vsmNote.GetVibratoEvent(vsmVibratoEventType, j);
                    if (null == vsmVibratoEvent)
                    {
                        return false;
                    }
                    // Each fetched event must also be confirmed by HasVibratoEvent. Its tick
                    // position and value are then inserted under the mapped parameter type.
                    if (false == vsmNote.HasVibratoEvent(vsmVibratoEventType, vsmVibratoEvent))
                    {
                        return false;
                    }
                    int position = vsmVibratoEvent.RelPosition.Tick;
                    if (null == mutableVibrato.InsertParameter(vmmVibratoParameterType, position, vsmVibratoEvent.Value))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A one-to-one mapping of seventeen values: None, plus four levels each of Extreme, Fast,
        /// Normal and Slight. Any other input returns false with vmmType left as None.
        /// </summary>
        private bool ChangeVibratoType(VSMVibratoType vsmType, out VMMVibratoType vmmType)
        {
            vmmType = VMMVibratoType.None;
            switch (vsmType)
            {
                case VSMVibratoType.Extreme_1:
                    vmmType = VMMVibratoType.Extreme1;
                    break;
                case VSMVibratoType.Extreme_2:
                    vmmType = VMMVibratoType.Extreme2;
                    break;
                case VSMVibratoType.Extreme_3:
                    vmmType = VMMVibratoType.Extreme3;
                    break;
                case VSMVibratoType.Extreme_4:
                    vmmType = VMMVibratoType.Extreme4;
                    break;
                case VSMVibratoType.Fast_1:
                    vmmType = VMMVibratoType.Fast1;
                    break;
                case VSMVibratoType.Fast_2:
                    vmmType = VMMVibratoType.Fast2;
                    break;
                case VSMVibratoType.Fast_3:
                    vmmType = VMMVibratoType.Fast3;
                    break;
                case VSMVibratoType.Fast_4:
                    vmmType = VMMVibratoType.Fast4;
                    break;
                case VSMVibratoType.None:
                    vmmType = VMMVibratoType.None;
                    break;
                case VSMVibratoType.Normal_1:
                    vmmType = VMMVibratoType.Normal1;
                    break;
                case VSMVibratoType.Normal_2:
                    vmmType = VMMVibratoType.Normal2;
                    break;
                case VSMVibratoType.Normal_3:
                    vmmType = VMMVibratoType.Normal3;
                    break;
                case VSMVibratoType.Normal_4:
                    vmmType = VMMVibratoType.Normal4;
                    break;
                case VSMVibratoType.Slight_1:
                    vmmType = VMMVibratoType.Slight1;
                    break;
                case VSMVibratoType.Slight_2:
                    vmmType = VMMVibratoType.Slight2;
                    break;
                case VSMVibratoType.Slight_3:
                    vmmType = VMMVibratoType.Slight3;
                    break;
                case VSMVibratoType.Slight_4:
                    vmmType = VMMVibratoType.Slight4;
                    break;
                default:
                    return false;
            }
            return true;
        }
        
        /// <summary>
        /// Only Depth and Rate map. Any other value returns false with the output left as Depth.
        /// </summary>
        private bool GetVibratoParameterType(VSMVibratoEventType vsmEventType, out VMMVibratoParameterType vmmParamType)
        {
            vmmParamType = VMMVibratoParameterType.Depth;
            switch (vsmEventType)
            {
                case VSMVibratoEventType.Depth:
                    vmmParamType = VMMVibratoParameterType.Depth;
                    break;
                case VSMVibratoEventType.Rate:
                    vmmParamType = VMMVibratoParameterType.Rate;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Fails unless App.DatabaseManager and the track editor view model are both present. It
        /// then runs twice: pass 0 with isDynamics true, and pass 1 with isDynamics false.
        /// </summary>
        private bool SetMutableDvqm(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (null == vsmNote)
            {
                return false;
            }
            if (null == mutableNote)
            {
                return false;
            }
            VOCALOID.VOCALOID5.TrackEditorDiv.TrackEditorViewModel trackEditorDiv = (System.Windows.Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as VOCALOID.VOCALOID5.TrackEditorDiv.TrackEditorViewModel;
            if (null == App.DatabaseManager || null == trackEditorDiv)
            {
                return false;
            }

            int dvqmTypeNumber = 2;
            for (int i = 0; i < dvqmTypeNumber; i++)
            {
                bool isDynamics = false;
                if (0 == i)
                {
                    isDynamics = true;
                }
                // Both the note's Dvqm and the target's Dvqm must exist for each pass. The source
                // must also be confirmed by HasDvqm, or the save fails.
                WIVSMDvqm vsmDvqm = vsmNote.GetDvqm(isDynamics);
                if (null == vsmDvqm)
                {
                    return false;
                }
                if (false == vsmNote.HasDvqm(vsmDvqm))
                {
                    return false;
                }
                MutableDvqm mutableDvqm = mutableNote.GetDvqm(isDynamics);
                if (null == mutableDvqm)
                {
                    return false;
                }
                // When the database has no entry for DBID, or no property for NameID, that Dvqm is
                // skipped without a comp ID, level names or settings. The method still succeeds.
                VOCALOID.VDM.DvqmDB dvqmDB = App.DatabaseManager.GetDvqmDBByID(vsmDvqm.DBID);
                if (null != dvqmDB)
                {
                    mutableDvqm.SetCompID(dvqmDB.CompID);
                    VOCALOID.VDM.DvqmProperty dvqmProperty = dvqmDB.GetDvqmPropertyByID(isDynamics, vsmDvqm.NameID);
                    if (null != dvqmProperty)
                    {
                        // Level names are copied in index order, and an empty name fails the save.
                        // SetProtect's result is not checked, but Speed and TopFactor are.
                        ulong levelNum = dvqmProperty.NumLevelNames;
                        for (ulong j = 0; j < levelNum; j++)
                        {
                            string levelName = dvqmProperty.GetLevelName(j);
                            if (string.IsNullOrEmpty(levelName))
                            {
                                return false;
                            }
                            if (false == mutableDvqm.AddLevelName(levelName))
                            {
                                return false;
                            }
                        }
                        mutableDvqm.SetProtect(vsmDvqm.IsProtect);
                        if (false == mutableDvqm.SetSpeed(vsmDvqm.Speed))
                        {
                            return false;
                        }
                        if (false == mutableDvqm.SetTopFactor(vsmDvqm.TopFactor))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies three values into the note's SingingSkill object: HmmWeightDuration as its
        /// duration, PreHmmWeight as the pre weight and PostHmmWeight as the post weight.
        /// </summary>
        private bool SetMutableSingingSkill(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (null == vsmNote)
            {
                return false;
            }
            if (null == mutableNote)
            {
                return false;
            }
            MutableSingingSkill mutableSingingSkill = mutableNote.SingingSkill;
            if (null == mutableSingingSkill)
            {
                return false;
            }
            if (false == mutableSingingSkill.SetDuration(vsmNote.HmmWeightDuration))
            {
                return false;
            }
            if (false == mutableSingingSkill.SetPreWeight(vsmNote.PreHmmWeight))
            {
                return false;
            }
            if (false == mutableSingingSkill.SetPostWeight(vsmNote.PostHmmWeight))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks the controller types with the same enum cast as the vibrato loop. Here, types
        /// without a mapping are skipped with continue instead of failing the save.
        /// </summary>
        private bool SetMutableMidiController(WIVSMMidiPart part, MutableMidiPart mutableMidiPart)
        {
            if (null == part)
            {
                return false;
            }
            if (null == mutableMidiPart)
            {
                return false;
            }

            int vsmControllerTypeNumber = Enum.GetValues(typeof(VSMControllerType)).Length;
            for (int i = 0; i < vsmControllerTypeNumber; i++)
            {
                VSMControllerType vsmType = (VSMControllerType)i;
                VMMMidiControllerType vmmType = VMMMidiControllerType.Air;
                if (false == ChangeMidiControllerType(vsmType, out vmmType))
                {
                    continue;
                }
                // A controller is added for every mapped type, even when the part has no events of
                // that type. The clip therefore gets one controller per mapped type, some possibly
                // empty.
                MutableMidiController mutableMidiController = mutableMidiPart.AddMidiController(vmmType);
                if (null == mutableMidiController)
                {
                    return false;
                }
                ulong vsmMidiControllerEvent = part.GetNumController(vsmType);
                for (ulong j = 0; j < vsmMidiControllerEvent; j++)
                {
                    WIVSMMidiController vsmMidiControllerEvents = part.GetController(vsmType, j);
                    if (null == vsmMidiControllerEvents)
                    {
                        return false;
                    }
                    int position = vsmMidiControllerEvents.RelPosition.Tick;
                    // Each event is inserted with its tick position and value, in index order. A
                    // null source event or a failed insert stops the whole save.
                    if (null == mutableMidiController.InsertEvent(position, vsmMidiControllerEvents.Value))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Maps eleven controller types one-to-one: Air, Breathiness, Brightness, Character,
        /// Clearness, Dynamics, Exciter, Growl, PitchBend, PitchBendSens and Portamento. Any other
        /// type returns false, which the caller treats as skip.
        /// </summary>
        private bool ChangeMidiControllerType(VSMControllerType vsmType, out VMMMidiControllerType vmmType)
        {
            vmmType = VMMMidiControllerType.Air;
            switch (vsmType)
            {
                case VSMControllerType.Air:
                    vmmType = VMMMidiControllerType.Air;
                    break;
                case VSMControllerType.Breathiness:
                    vmmType = VMMMidiControllerType.Breathiness;
                    break;
                case VSMControllerType.Brightness:
                    vmmType = VMMMidiControllerType.Brightness;
                    break;
                case VSMControllerType.Character:
                    vmmType = VMMMidiControllerType.Character;
                    break;
                case VSMControllerType.Clearness:
                    vmmType = VMMMidiControllerType.Clearness;
                    break;
                case VSMControllerType.Dynamics:
                    vmmType = VMMMidiControllerType.Dynamics;
                    break;
                case VSMControllerType.Exciter:
                    vmmType = VMMMidiControllerType.Exciter;
                    break;
                case VSMControllerType.Growl:
                    vmmType = VMMMidiControllerType.Growl;
                    break;
                case VSMControllerType.PitchBend:
                    vmmType = VMMMidiControllerType.PitchBend;
                    break;
                case VSMControllerType.PitchBendSens:
                    vmmType = VMMMidiControllerType.PitchBendSens;
                    break;
                case VSMControllerType.Portamento:
                    vmmType = VMMMidiControllerType.Portamento;
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
