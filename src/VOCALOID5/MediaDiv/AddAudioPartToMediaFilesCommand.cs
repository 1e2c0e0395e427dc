/*
 * Saves the one selected audio part of the current sequence as a user clip in the media library,
 * then asks the media view to reinitialize. Execution takes a phrase name and type and genre tags
 * from a dialog, then has the audio engine render temporary wave files. It builds a mutable clip
 * whose filter holds the tags and whose audio part holds a wave path plus every effect with its
 * bypass state and values, and saves that clip. The rendered effect preview is then moved into an
 * audio folder beside the saved clip. The first step that returns false stops the chain, and the
 * user sees one general save error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Resources = Ralleria.VOCALOID.VOCALOID5.Properties.Resources;
using System.Windows;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.MediaDiv;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    /// <summary>
    /// The command is enabled only when exactly one audio part is selected and that part's wave
    /// file exists on disk.
    /// </summary>
    public class AddAudioPartToMediaFilesCommand : DelegateCommand
    {
        public AddAudioPartToMediaFilesCommand()
        {
            // Registers the two private bodies as this command's can-execute test and its action.
            Set(
                new Func<object, bool>(this.CanExecuteBody),
                new Action<object>(this.ExecuteBody)
                );
        }

        /// <summary>
        /// Reads the selection from the main window's view model on every query, so the result
        /// follows the current selection. A missing window, view model, sequence or selection list
        /// disables the command.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            // Count of select Parts of current sequence();
            var parts = (Application.Current?.MainWindow?.DataContext as MainViewModel)?.Sequence?.SelectedAudioParts;
            if (parts == null)
                return false;
            // Zero selected parts and several selected parts both disable the command.
            if (parts.Count != 1)
                return false;

            WIVSMAudioPart part = parts[0];
            if (part == null)
                return false;

            // Can execute this command when such a wave file exists.
            string wavePath = part.GetWaveFilePath();
            // A part with no wave path is never offered for saving, even before the existence
            // check.
            if (String.IsNullOrEmpty(wavePath))
                return false;

            // Check for existence
            return File.Exists(wavePath);
        }

        /// <summary>
        /// Repeats the selection checks from CanExecuteBody because the selection may have changed
        /// since that check ran. The wave-file existence test is not repeated here.
        /// </summary>
        private void ExecuteBody(Object parameter)
        {
            // Without a media manager nothing happens and no error message is shown.
            if (App.MediaManager == null)
                return;

            var parts = (Application.Current?.MainWindow?.DataContext as MainViewModel)?.Sequence?.SelectedAudioParts;
            if (parts == null)
                return;
            if (parts.Count != 1)
                return;

            WIVSMAudioPart part = parts[0];


            // The selected part becomes the dialog's data context, and the main window is set as
            // its owner.
            AddPartToMediaDlg dlg = new AddPartToMediaDlg() { DataContext = part, Owner = Application.Current.MainWindow, Title = Resources.AddAudioPartToMediaDlg_Title };
            if (dlg == null)
                return;

            // A cancelled dialog (false or null) saves nothing and shows no message.
            if (dlg.ShowDialog() == true)
            {
                // ret carries success through each stage. Once it is false, later stages are
                // skipped and a single error message is shown at the end.
                Boolean ret = true;

                // Get phrase name from AddAudioPartToMediaDlg(Dialog)
                String phraseName = dlg.GetSavePhraseName();
                // An empty phrase name is treated as a failure, so the user gets the save error
                // and no clip is created.
                if (String.IsNullOrEmpty(phraseName))
                    ret = false;

                // Get Selected Type Tag from AddAudioPartToMediaDlg(Dialog)
                List<String> selectedTypeTags = new List<String>();
                if (ret == true)
                {
                    selectedTypeTags = dlg.GetSelectedTypeTags();
                    // An empty tag list is accepted and simply adds no tags. Only a null list
                    // fails.
                    if (selectedTypeTags == null)
                        ret = false;
                }

                // Get Selected Genre Tag from AddAudioPartToMediaDlg(Dialog)
                List<String> selectedGenreTags = new List<String>();
                if (ret == true)
                {
                    selectedGenreTags = dlg.GetSelectedGenreTags();
                    if (selectedGenreTags == null)
                        ret = false;
                }

                if (ret == true)
                {
                    ret = SaveAudioPartToMediaFiles(
                        App.MediaManager, part, phraseName, selectedTypeTags, selectedGenreTags);
                }

                if (ret == true)
                {
                    // Update Media Div
                    ret = UpdateMediaDiv(Application.Current.MainWindow as MainWindow);
                }

                if (!ret)
                {
                    // Failed for save or update.
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Resources.MsgBox_Save_Media_Error);
                }
            }
        }

        /// <summary>
        /// Returns false when the main window has no media div or the div's data context is not a
        /// MediaViewModel. Otherwise it requests an InitializeMediaView update and returns true.
        /// </summary>
        private Boolean UpdateMediaDiv(MainWindow mainwin)
        {
            if (mainwin?.xMediaDiv == null)
                return false;
            MediaViewModel vm = mainwin?.xMediaDiv?.DataContext as MediaViewModel;
            if (vm == null)
                return false;
            vm.UpdateViewNotified(UpdateViewTypeFlag.InitializeMediaView);

            return true;
        }

        /// <summary>
        /// Runs the numbered steps in order, and each step depends on the one before. The first
        /// false return ends the save. Temporary files left behind by an early return are deleted
        /// at the start of the next run, because both temp paths are fixed names.
        /// </summary>
        private Boolean SaveAudioPartToMediaFiles(MediaManager mediaManager, WIVSMAudioPart part, String phraseName, List<String> selectedTypeTags, List<String> selectedGenreTags)
        {
            if (mediaManager == null || part == null || selectedTypeTags == null || selectedGenreTags == null)
                return false;

            // 仮ファイルと評価ファイル名を一元管理するためにリストを用意する
            List<String> removePaths = new List<String>();

            // (1) Excute the effect audition.
            //	   Save the default effect and no effect wav file to the temp folder.
            String dirPath = Path.GetTempPath();
            // Both renders use fixed names in the system temp folder, so every run reuses the same
            // paths.
            String filePath = Path.Combine(dirPath, "preview_effect.wav");
            removePaths.Add(filePath);
            String filePath2 = null;
            // Only a part of type Audio gets the second render path. For any other part, filePath2
            // stays null and step 3 uses the part's own wave file.
            if (part.Type == VSMPartType.Audio)
            {
                filePath2 = Path.Combine(dirPath, "preview_noeffect.wav");
                removePaths.Add(filePath2);
            }
            // Files left from an earlier run are deleted before rendering instead of being
            // overwritten. A null second path is skipped.
            DeletePaths(removePaths);

            // A failed render ends the save before any clip is created.
            if (!App.AudioEngine.MakeAuditionAndClipAudioFile(part, filePath, filePath2))
            {
                return false;
            }

            // (2) Make Mutable Clip and Filter.

            MutableClip mutableClip = mediaManager.CreateMutableClip();
            if (mutableClip == null)
                return false;

            // A clip that the manager does not report as its own is rejected before anything is
            // written into it.
            if (mediaManager.HasMutableClip(mutableClip) == false)
                return false;

            // Tags go into the filter before the audio part is built. A null or empty tag, or a
            // tag the filter rejects, fails the whole save.
            if (!SetMutableFilter(part, mutableClip, selectedTypeTags, selectedGenreTags))
                return false;

            // (3) Make Mutable Audio from WIVSMAudioPart.
            if (!SetMutableAudioPart(part, mutableClip, filePath2))
                return false;

            // (4) Save the Mutable Clip.
            VMMError err = VMMError.None;
            // A null clip and an error other than None are checked separately, and either one
            // counts as failure.
            UserClip resClip = mutableClip.Save(phraseName, true, out err);
            if (resClip == null)
                return false;

            if (err != VMMError.None)
                return false;

            if (mediaManager.HasUserClip(resClip) == false)
                return false;

            // (5) Move Preview File
            // Move it to the audio folder beside the saved clip.
            String audioPath = Path.Combine(Path.GetDirectoryName(resClip.ClipPath), "audio");
            if (String.IsNullOrEmpty(audioPath))
                return false;
            // The audio folder is created beside the clip's file the first time it is needed.
            if( !Directory.Exists(audioPath))
                Directory.CreateDirectory(audioPath);

            try
            {       
                // Move <temp>\preview_effect.wav to the audioPath
                String destinationPath = Path.Combine(audioPath, MediaViewModel.PreviewFile);
                if (String.IsNullOrEmpty(destinationPath))
                    return false;

                // Any exception from the move, for example a file already at the destination, is
                // caught below and reported as a failed save. The clip stored in step 4 remains.
                File.Move(filePath, destinationPath);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes each existing path and skips nulls. A delete that throws is swallowed, so the
        /// remaining paths are still tried.
        /// </summary>
        private static void DeletePaths(List<String> paths)
        {
            // 評価ファイルの上書きではなく消して対応する
            foreach (String path in paths)
            {
                if (path != null)
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// When a path is given, the effect-free render is renamed to the part's wave file name
        /// inside the same temp folder, and that file goes to the clip. For example, if the part's
        /// wave is take.wav, the file becomes &lt;temp&gt;\take.wav. Without a path, the part's own
        /// wave file is referenced directly. After that, the part's effects are copied onto the new
        /// audio part.
        /// </summary>
        private Boolean SetMutableAudioPart(WIVSMAudioPart part, MutableClip mutableClip, String path)
        {
            if (part == null || mutableClip == null)
                return false;

            MutableAudioPart mutableAudioPart = mutableClip.CreateAudioPart;
            if (mutableAudioPart == null)
                return false;

            if (!String.IsNullOrEmpty(path))
            {
                // Effect 情報のないファイルを、part の wave ファイル名で置き直す

                String extractFolderPath = Path.GetDirectoryName(path);
                String waveName = Path.GetFileName(part.GetWaveFilePath());

                String waveFilePath = Path.Combine(extractFolderPath, waveName);

                // Any file already at the target name is removed first, because File.Move does not
                // overwrite an existing file.
                DeletePaths(new List<String>() { waveFilePath });

                try
                {
                    File.Move(path, waveFilePath);
                }
                catch (Exception e)
                {
                    return false;
                }

                if (!mutableAudioPart.SetWavFilePath(waveFilePath))
                    return false;
            }
            else
            {
                if (!mutableAudioPart.SetWavFilePath(part.GetWaveFilePath()))
                    return false;
            }

            if (!SetMutableAudioEffect(part, mutableAudioPart)) 
                return false;

            return true;
        }

        /// <summary>
        /// Copies the part's audio effects in order, inserting each at the same index it has in the
        /// source chain. A chain with zero effects succeeds at once. A missing effect or an empty
        /// id stops the copy and fails the save.
        /// </summary>
        private Boolean SetMutableAudioEffect(WIVSMAudioPart part, MutableAudioPart mutableAudioPart)
        {
            if (part == null || mutableAudioPart == null)
                return false;

            WIVSMEffectManager manager = part.EffectManager;

            if (manager == null)
                return false;

            UInt64 idx_max = manager.NumAudioEffect;

            for (UInt64 idx = 0; idx < idx_max; idx++)
            {
                WIVSMAudioEffect effect = manager.GetAudioEffect(idx);
                if (effect == null)
                    return false;

                if (String.IsNullOrEmpty(effect.Id))
                    return false;

                MutableAudioEffect mutableAudioEffect = mutableAudioPart.InsertAudioEffect(idx, effect.Id);

                if (mutableAudioEffect == null)
                    return false;

                // Bypass is written before the effect's own values, as a parameter named Bypass.
                if (!SetMutableEffectBypass(effect, mutableAudioEffect))
                    return false;

                if (!SetMutableEffectParameter(effect, mutableAudioEffect))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the bypass flag as an integer parameter named Bypass: BypassInfo.Status.ON when
        /// the effect is bypassed, OFF otherwise.
        /// </summary>
        private Boolean SetMutableEffectBypass(WIVSMEffect vsmEffect, MutableEffect mutableEffect)
        {
            if (vsmEffect == null || mutableEffect == null)
                return false;

            BypassInfo.Status bypassInfoStatus = BypassInfo.Status.OFF;
            if (vsmEffect.IsBypassed)
                bypassInfoStatus = BypassInfo.Status.ON;

            MutableEffectParameter mutableEffectParameter = mutableEffect.AddParameter("Bypass");
            if (mutableEffectParameter == null)
                return false;

            mutableEffectParameter.SetValueInt((int)bypassInfoStatus);

            return true;
        }

        /// <summary>
        /// Copies each value of the effect as a parameter with the same name, choosing the setter
        /// from the value's type. Int, Float and String values are handled, and any other type
        /// fails the whole save.
        /// </summary>
        private Boolean SetMutableEffectParameter(WIVSMEffect vsmEffect, MutableEffect mutableEffect)
        {
            if (vsmEffect == null || mutableEffect == null)
                return false;

            UInt64 idx_max = vsmEffect.NumValue;

            for (UInt64 idx = 0; idx < idx_max; idx++)
            {
                WIVSMEffectValue vsmEffectValue = vsmEffect.GetValueByIndex(idx);
                if (vsmEffectValue == null)
                    return false;

                // A value without a name cannot become a parameter, so it fails the copy.
                if (String.IsNullOrEmpty(vsmEffectValue.Name))
                    return false;

                MutableEffectParameter mutableEffectParameter = mutableEffect.AddParameter(vsmEffectValue.Name);

                if (mutableEffectParameter == null)
                    return false;

                switch (vsmEffectValue.Type)
                {
                    case VSMEffectValueType.Int:
                        mutableEffectParameter.SetValueInt(vsmEffectValue.RawInt);
                        break;

                    case VSMEffectValueType.Float:
                        mutableEffectParameter.SetValueFloat(vsmEffectValue.RawFloat);
                        break;

                    case VSMEffectValueType.String:
                        // A null string fails the copy, but an empty string is accepted and
                        // stored.
                        if (vsmEffectValue.RawString == null) return false;
                        mutableEffectParameter.SetValueString(vsmEffectValue.RawString);
                        break;

                    default:
                        return false;
                }
            }

            return true;
        }

        // VMM::MutableFilter の生成
        private Boolean SetMutableFilter(WIVSMAudioPart part, MutableClip mutableClip, List<String> selectedTypeTags, List<String> selectedGenreTags)
        {
            if (part == null || mutableClip == null || selectedTypeTags == null || selectedGenreTags == null)
                return false;

            MutableFilter mutableFilter = mutableClip.Filter;
            if (mutableFilter == null)
                return false;

            // Types are added before genres, so a failure among the types skips the genres
            // entirely.
            if (!SetMutableFilterType(mutableFilter, selectedTypeTags))
                return false;

            if (!SetMutableFilterGenre(mutableFilter, selectedGenreTags))
                return false;

            return true;
        }

        // VMM::MutableFilter::addType()
        private Boolean SetMutableFilterType(MutableFilter mutableFilter, List<String> selectedTypeTags)
        {
            if (mutableFilter == null || selectedTypeTags == null)
                return false;

            // Adds the tags in list order. An empty tag or a rejected AddType stops the loop, and
            // tags added before it stay in the filter.
            foreach (String type in selectedTypeTags)
            {
                // VMM::MutableFilter::addType()
                if (String.IsNullOrEmpty(type))
                    return false;

                if (!mutableFilter.AddType(type))
                    return false;
            }

            return true;
        }

        // VMM::MutableFilter::addGenre()
        private Boolean SetMutableFilterGenre(MutableFilter mutableFilter, List<String> selectedGenreTags)
        {
            if (mutableFilter == null || selectedGenreTags == null)
                return false;

            // Works like the type loop: an empty genre or a rejected AddGenre ends it, and genres
            // added before it remain.
            foreach (String genre in selectedGenreTags)
            {
                // VMM::MutableFilter::addGenre()
                if (String.IsNullOrEmpty(genre))
                    return false;

                if (!mutableFilter.AddGenre(genre))
                    return false;
            }

            return true;
        }
    }
}
