/*
 * Change notification kinds, with Unknown explicitly zero so that a default value names no change.
 * The rest count up by one: DidInsert is 1, DidUpdateSinger 11 and DidUpdateEffectBypass 30.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMNotifyType : int
    {
        Unknown = 0,
        DidInsert,
        DidRemove,
        DidUpdatePos,
        DidUpdateValue,
        DidUpdateName,
        DidUpdateColor,
        DidUpdateDuration,
        DidUpdateStyleName,
        DidUpdateMidiIn,
        DidUpdatePitchSnapMode,
        DidUpdateSinger,                // Part管轄
        DidUpdateNoteNumber,
        DidUpdateNoteVelocity,
        DidUpdateNoteProtection,
        DidUpdateNoteExpression,
        DidUpdateLyric,
        DidUpdatePhonemes,
        DidUpdateHmmWeightDuration,     // 重み付けの曲線のタイミングを変えた
        DidUpdateHmmWeight,             // 重みパラメータを変更した
        DidUpdateConsonantOffset,       // 子音の出だしのタイミングをずらした
        DidUpdateVibratoType,           // ビブラートの種類を変えた
        DidUpdateVibratoDuration,       // ビブラートのデュレーションを変えた
        DidUpdateWaveFile,              // WAVEファイルを差し替えた
        DidUpdateDvqmID,                // DVQM非同期時：IDを更新する
        DidUpdateDvqmName,              // DVQM非同期時：名称を更新する
        DidUpdateDvqmDBID,              // DVQM非同期時：DBIDを更新する
        DidUpdateDvqmNameID,            // DVQM非同期時：NameIDを更新する
        DidUpdateDvqmSpeed,             // DVQM非同期時：Speedを更新する
        DidUpdateDvqmTopFactor,         // DVQM非同期時：TopFactorを更新する
        DidUpdateEffectBypass,          // エフェクトのバイパスを切り替えた

        /// <summary>
        /// These values are implicit, so inserting a member above here renumbers everything after
        /// it, including these two at 31 and 32.
        /// </summary>
        DidUpdateTempoMode,
        DidUpdateGlobalTempo,
    }
}
