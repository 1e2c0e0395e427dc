/*
 * Opens a project as a WIVSMSequence, built from defaults or loaded from a .vpr, .vsqx or, when
 * asked, MIDI file, and saves it back as a .vpr archive. OpenVocSequence picks the path: a null
 * file name goes through CreateVSMSequence, anything else through LoadVSMSequence, which calls
 * LoadSequenceFile and then patches the loaded sequence so every track and MIDI part has what the
 * editor expects. Both paths give the sequence the app's Lua controller and line up its loop range
 * with App.AudioEngine, in the direction set by the engine's connect mode. SaveSequenceFile zips a
 * Project folder written to a temporary directory, the same layout LoadSequenceFile extracts.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;

using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VEM;
using static Ralleria.VOCALOID.AudioEngine.VEC;
using Ralleria.VOCALOID.VSStyle;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class VocSequence
    {
        /// <summary>
        /// Passed by ref into LoadVSMSequence, which clears it and runs ComplementParameters on
        /// every MIDI part of the loaded sequence.
        /// </summary>
        public ReplaceVoiceHelper replaceVoiceHelper = new ReplaceVoiceHelper();

        /// <summary>
        /// True for a default sequence and for a file read through the .vpr branch; false for
        /// .vsqx.
        /// </summary>
        public bool isVpr = false;

        /// <summary>
        /// A VocSequence returned by OpenVocSequence always has this set: creation throws on a null
        /// sequence and loading returns null instead of an instance.
        /// </summary>
        public WIVSMSequence sequence = null;

        /// <summary>
        /// Closes only an open sequence, so a second call or a call with no sequence does nothing.
        /// </summary>
        public void CloseSequence()
        {
            if (sequence != null && sequence.IsOpen)
            {
                sequence.Close();
            }
        }

        /// <summary>
        /// ファイル名を指定してシーケンスを作る
        /// </summary>
        /// <param name="filePath">nullを渡すとデフォルト設定のシーケンスを作る</param>
        public static VocSequence OpenVocSequence(string filePath)
        {
            VocSequence VocSeq = new VocSequence();

            // A null path builds the default sequence and marks it as VPR.
            if (filePath == null)
            {
                VocSeq.isVpr = true;
                VocSeq.sequence = CreateVSMSequence();
            }
            else if (!LoadVSMSequence(filePath, false, out VocSeq.sequence, out VocSeq.isVpr, ref VocSeq.replaceVoiceHelper))
            {
                // A failed load, an extension LoadSequenceFile does not handle (MIDI included,
                // since isSupportMidiFile is false here) or a failed fix-up all end here with
                // null.
                return null;
            }


            return VocSeq;
        }

        /// <summary>
        /// デフォルト設定のシーケンスを作る
        /// </summary>
        private static WIVSMSequence CreateVSMSequence()
        {
            var sequenceParameters = new VSMSequenceData
            {
                SamplingRate = VSMSamplingRate._44100,
                MaxNumTracks = 32,
                MaxUndoCount = 0,
            };

            // Every failed step below throws ApplicationException rather than returning null, so
            // callers of OpenVocSequence(null) get an exception, not null.
            WIVSMSequence newSequence = App.SequenceManager.CreateSequence(sequenceParameters);
            if (newSequence == null || !newSequence.IsOpen)
            {
                throw new ApplicationException("シーケンスを開くことに失敗した");
            }

            // 最初からテンポのコントロールを有効にしておく
            newSequence.GlobalTempo.IsEnabled = true;

            newSequence.SetLuaController((IntPtr)App.LuaController);   // new された時のハンドルを渡す
            if (!newSequence.InterpolatedMasterVolume())
            {
                throw new ApplicationException("マスターボリューム補間処理に失敗した");
            }

            AudioEngine audioEngine = App.AudioEngine;
            // Standalone: the sequence owns the loop range, set here to 0 to 3840 * 2 ticks and
            // pushed to the engine, whose loop flag then follows the sequence. Otherwise the
            // engine's current range and loop flag are copied into the sequence, and a null range
            // leaves the sequence's own.
            if (audioEngine != null && audioEngine.ConnectMode == eVEAudioEngineConnectMode.StandAlone)
            {
                VSMLoopRange loopRange = new VSMLoopRange(0, 3840 * 2);
                if (newSequence.SetLoopRange(loopRange))
                {
                    App.AudioEngine.VESetLoopRange(newSequence, loopRange);
                }
                else
                {
                    throw new ApplicationException("リピート再生区間の設定に失敗した");
                }
                App.AudioEngine.LoopEnabled = newSequence.IsLoopOn;
            }
            else
            {
                VSMLoopRange? loopRange = App.AudioEngine.LoopRange(newSequence);
                if (loopRange != null)
                {
                    newSequence.SetLoopRange(loopRange.Value);
                }
                newSequence.IsLoopOn = App.AudioEngine.LoopEnabled;
            }

            // デフォルトの拍子イベントと、テンポイベントを積む
            if (newSequence.InsertTimeSig(0, new VSMTimeSigEvent(4, 4)) == null)
            {
                throw new ApplicationException("拍子イベントの追加に失敗した");
            }

            if (newSequence.InsertTempo(VSMRelTick.Zero, WIVSMTempo.DefaultValue) == null)
            {
                throw new ApplicationException("テンポイベントの追加に失敗した");
            }

            // デフォルトの歌声トラックを一本作る。
            var newTrack = newSequence.InsertTrackEx(0, VSMTrackType.Midi, $"{newSequence.NumTrack + 1} VOCALOID") as WIVSMMidiTrack;

            // The name counts from the current track number; with no tracks yet, NumTrack 0 gives
            // "1 VOCALOID".
            if (newTrack == null)
            {
                throw new ApplicationException("MIDIトラックの追加に失敗した");
            }

            // トラックにデフォルトのトラックエフェクトブロックを接続する
            if (!(App.EffectEngine.SetEffectBlock(newTrack) is WTrackEffectBlock))
            {
                throw new ApplicationException("トラックエフェクトブロックの追加に失敗した");
            }

            newTrack.Color = Settings.Default.Application_VOCALOIDTrackColor;

            // デフォルトのパートを一個入れる。

            // パートを追加する
            var newPart = newTrack.InsertPart(VSMAbsTick.Zero, new VSMRelTick(3840 * 2), "");
            // The part starts at tick 0 and is 3840 * 2 ticks long, the same span as the
            // standalone loop range set above.
            if (newPart == null)
            {
                throw new ApplicationException("MIDIパートの追加に失敗した");
            }

            // パートにデフォルトのパートエフェクトブロックを接続する
            if (App.EffectEngine.SetEffectBlock(newPart) == null)
            {
                throw new ApplicationException("パートエフェクトブロックの追加に失敗した");
            }

            // Voice bank, style name and style effects all come from
            // App.DatabaseManager.DefaultVoiceBank; the bank is set on the part before its style
            // is looked up.
            if (!newPart.SetVoiceBankID(App.DatabaseManager.DefaultVoiceBank.CompID))
            {
                throw new ApplicationException("MIDIパートへのボイスバンク追加に失敗した");
            }

            // ボイスバンクに登録されているデフォルトのスタイルにする
            Style defaultStyle = newPart.EffectManager.GetVoiceDefaultStyle(App.DatabaseManager.DefaultVoiceBank);
            newPart.StyleName = defaultStyle.Name;

            newPart.EffectManager.InsertVoiceDefaultStyleEffects(App.DatabaseManager.DefaultVoiceBank);
            // Commits all the inserts above as one change before the sequence is returned.
            newSequence.Commit(false);

            return newSequence;
        }

        /// <summary>
        /// VPRファイル形式のファイルを読み込む
        /// </summary>
        private static bool LoadVSMSequence(string filePath, bool isSupportMidiFile, out WIVSMSequence sequence, out bool isVpr, ref ReplaceVoiceHelper replaceVoiceHelper)
        {
            // isVpr keeps the value LoadSequenceFile gave it even when this method later returns
            // false.
            sequence = LoadSequenceFile(filePath, isSupportMidiFile, out isVpr);
            if (sequence == null)
            {
                return false;
            }

            if (!sequence.IsOpen)
            {
                return false;
            }

            // Stays false on every early return and on any exception, so the finally block closes
            // the sequence on each failure; the out parameter still refers to that closed
            // sequence.
            var isOK = false;
            try
            {
                // シーケンスに LuaController を渡す
                sequence.SetLuaController((IntPtr)App.LuaController);

                // AudioEngine との接続モードによってシーケンスのリピート再生区間を調整する
                AudioEngine audioEngine = App.AudioEngine;
                // Standalone: the loop range stored in the file drives the engine. Otherwise the
                // engine's range and loop flag replace what the file holds, and a null range from
                // the engine keeps the file's range.
                if (audioEngine != null && audioEngine.ConnectMode == eVEAudioEngineConnectMode.StandAlone) // スタンドアローン接続モードの場合
                {
                    VSMLoopRange loopRange = sequence.LoopRange;    // VPR ファイルのリピート再生区間情報を使用する
                    App.AudioEngine.VESetLoopRange(sequence, loopRange);
                    App.AudioEngine.LoopEnabled = sequence.IsLoopOn;
                }
                else // スタンドアローン接続モードではない場合
                {
                    var loopRange = App.AudioEngine.LoopRange(sequence);    // リピート再生区間情報は AudioEngine で保持しているものに変更する
                    if (loopRange != null)
                    {
                        sequence.SetLoopRange(loopRange.Value);
                    }
                    sequence.IsLoopOn = App.AudioEngine.LoopEnabled;
                }

                if (!sequence.InterpolatedMasterVolume())
                {
                    return false;
                }

                // 全トラックに
                //  ・ボリュームコントローラがなければ、t=0 に デフォルト値 のコントロールポイントを挿入する。
                //  ・パンポットコントローラがなければ、t=0 に デフォルト値 のコントロールポイントを挿入する。
                //  ・トラックエフェクトブロックを差し替える  ※本サンプルではデフォルトブロックを使用する。
                foreach (WIVSMTrack track in sequence.Tracks)
                {
                    // ボリュームチェック
                    if (track.NumVolumes == 0u)
                    {
                        if (track.InsertVolume(VSMRelTick.Zero, WIVSMVolume.DefaultValue) == null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Only the first point is checked, so a default point is added only when
                        // the track has none at tick 0.
                        foreach (WIVSMTrackVolume v in track.Volumes)
                        {
                            if (v.RelPosition != 0)
                            {
                                if (track.InsertVolume(VSMRelTick.Zero, WIVSMVolume.DefaultValue) == null)
                                {
                                    return false;
                                }
                            }
                            break;
                        }
                    }


                    // パンポットチェック
                    if (track.NumPanpots == 0u)
                    {
                        if (track.InsertPanpot(VSMRelTick.Zero, WIVSMPanpot.DefaultValue) == null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Same rule as for volumes: only the first panpot point is looked at, and
                        // a default point at tick 0 is added only when that first point lies after
                        // tick 0.
                        foreach (WIVSMPanpot v in track.Panpots)
                        {
                            if (v.RelPosition != 0)
                            {
                                if (track.InsertPanpot(VSMRelTick.Zero, WIVSMPanpot.DefaultValue) == null)
                                {
                                    return false;
                                }
                            }
                            break;
                        }
                    }

                    // トラックエフェクトブロックを設定する
                    if (App.EffectEngine.SetEffectBlock(track) == null)
                    {
                        return false;
                    }
                }

                // 全てのMidiシーケンスパートに
                //  ・旧ボイス（スタイルエフェクトなし）が設定されている場合は新ボイスを設定し、
                //    そのデフォルトスタイルが設定されていれば旧ボイスが使用していたスタイルをもとに差し替える。
                //  ・パートエフェクトブロックを接続する  ※本サンプルではデフォルトブロックに差し替える。
                replaceVoiceHelper.Clear();
                // One part the helper cannot complete aborts the whole load.
                foreach (WIVSMMidiPart part in sequence.MidiParts)
                {
                    if (!replaceVoiceHelper.ComplementParameters(part))
                    {
                        return false;
                    }
                }
                // Commits only when the fix-ups above left staged changes; a sequence needing none
                // counts as loaded without a commit.
                isOK = sequence.IsStaged ? sequence.Commit(false) : true;
            }
            finally
            {
                if (!isOK)
                {
                    sequence?.Close();
                }
            }

            return isOK;
        }

        /// <summary>
        /// Picks the loader by extension, compared lower-cased: .vpr is unzipped first, .vsqx is
        /// opened directly, .mid and .midi only when isSupportMidiFile is true. Any other
        /// extension, a missing .vpr file, or an IOException or InvalidDataException while
        /// unpacking gives null.
        /// </summary>
        public static WIVSMSequence LoadSequenceFile(string filePath, bool isSupportMidiFile, out bool isVpr)
        {
            isVpr = false;
            var dirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var sequenceParameters = new VSMSequenceData
            {
                SamplingRate = VSMSamplingRate._44100,
                MaxNumTracks = 32,
                MaxUndoCount = 0,
            };

            WIVSMSequence newSequence = null;
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ".vpr":
                    string extractDir = null;
                    try
                    {
                        if (!File.Exists(filePath))
                        {
                            return null;
                        }

                        // A random name under the temp folder; an existing folder of that name is
                        // removed first so the extraction starts empty.
                        extractDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                        if (Directory.Exists(extractDir))
                        {
                            Directory.Delete(extractDir, true);
                        }
                        Directory.CreateDirectory(extractDir);
                        ZipFile.ExtractToDirectory(filePath, extractDir);
                        // The archive must hold Project/sequence.json, the layout SaveSequenceFile
                        // writes, and only that file is passed to OpenSequence.
                        filePath = Path.Combine(extractDir, "Project", "sequence.json");
                        newSequence = App.SequenceManager.OpenSequence(filePath, dirPath, sequenceParameters);
                        // Set once OpenSequence returns without throwing, even if it returned
                        // null.
                        isVpr = true;
                    }
                    catch (IOException)
                    {
                    }
                    catch (InvalidDataException)
                    {
                    }
                    finally
                    {
                        // The extracted files are deleted whether or not opening succeeded, so the
                        // sequence must not depend on them after OpenSequence returns.
                        if (!string.IsNullOrEmpty(extractDir) && Directory.Exists(extractDir))
                        {
                            Directory.Delete(extractDir, true);
                        }
                    }
                    break;
                case ".vsqx":
                    newSequence = App.SequenceManager.OpenSequence(filePath, dirPath, sequenceParameters);
                    break;
                case ".mid":
                case ".midi":
                    if (isSupportMidiFile)
                    {
                        newSequence = App.SequenceManager.OpenLegacySequence(filePath, sequenceParameters, 932u, true);
                    }
                    break;
            };

            return newSequence;
        }

        /// <summary>
        /// Returns false for a null sequence, a failed Save or an IOException; on success the
        /// project is written to directoryPath as "{projectName}.vpr", replacing any file of that
        /// name.
        /// </summary>
        public static bool SaveSequenceFile(WIVSMSequence sequence, string directoryPath, string projectName)
        {
            if (sequence == null)
                return false;

            var saveProjSuccess = false;
            // The title set here is also the output file name below.
            sequence.Title = projectName;
            var tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
                Directory.CreateDirectory(tempDir);
                // Save writes a Project folder into tempDir, and only that folder goes into the
                // archive.
                saveProjSuccess = sequence.Save(tempDir, false);
                if (saveProjSuccess)
                {
                    var tempVPRName = Path.GetRandomFileName() + ".vpr";
                    var vprFilePath = Path.Combine(directoryPath, tempVPRName);
                    var projectDir = Path.Combine(tempDir, "Project");
                    // Stored without compression; includeBaseDirectory true puts entries under
                    // "Project/", which LoadSequenceFile expects. The archive is first written
                    // under a random .vpr name in the target folder, so an existing project file
                    // is removed only after the new archive is complete.
                    ZipFile.CreateFromDirectory(projectDir, vprFilePath, CompressionLevel.NoCompression, true);

                    tempVPRName = $"{sequence.Title}.vpr";
                    var realPath = Path.Combine(directoryPath, tempVPRName);
                    // File.Move does not overwrite, so the old file is deleted first.
                    if (File.Exists(realPath))
                    {
                        File.Delete(realPath);
                    }
                    File.Move(vprFilePath, realPath);
                }
            }
            catch (IOException)
            {
                saveProjSuccess = false;
            }
            finally
            {
                // The temporary folder is removed whether the save succeeded or failed.
                Directory.Delete(tempDir, true);
            }

            return saveProjSuccess;
        }
    }
}
