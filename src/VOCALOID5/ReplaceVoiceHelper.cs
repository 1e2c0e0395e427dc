/*
 * Resolves the voice bank referenced by a MIDI part, substituting one from the database when the
 * referenced ID is not installed. Each substitution is remembered, so parts with the same missing
 * ID get the same replacement, and the list is shown to the user afterwards. ComplementParameters
 * applies the chosen bank, then repairs breath, robot-voice and singing-skill effects. Clear
 * resets both records between loads.
 */
using System.Collections.Generic;
using System.Windows;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class ReplaceVoiceHelper
    {
        public void Clear()
        {
            _replaceVoices.Clear();
            _replaceDic.Clear();
        }

        /// <summary>
        /// 歌手の有効をチェックし、設定のリプレースを行う
        /// </summary>
        /// <param name="midiPart">歌手のチェック対象のパート</param>
        /// <returns>リプレース後の歌手（リプレース不要の場合は設定済みの歌手）</returns>
        public VoiceBank CheckVoice(WIVSMMidiPart midiPart)
        {
            if (midiPart == null)
            {
                return null;
            }

            // A null ID becomes "" so it can serve as a dictionary key. A cached replacement is
            // returned directly, without checking the database again.
            var compID = midiPart.VoiceBankID ?? "";
            if (_replaceDic.ContainsKey(compID))
            {
                return App.DatabaseManager?.GetVoiceBankByCompID(_replaceDic[compID]);
            }

            VoiceBank hit = CheckVoiceBankID(compID, midiPart.LangID);
            // A replacement is recorded only when the resolved bank differs from the referenced
            // one. For example, a part naming an uninstalled "X" that resolves to "Y" records X to
            // Y, and later parts naming "X" take the cached path.
            if (hit != null && compID != hit.CompID)
            {
                _replaceVoices.Add(new ReplaceVoiceInfo(compID, midiPart.VoiceName, hit.CompID, hit.Name));
                _replaceDic[compID] = hit.CompID;
            }

            return hit;
        }

        /// <summary>
        /// VoiceBankIDの変更をチェックし、このDBにないならリプレース先に変更、リプレース先もないならデフォルト系歌手に変更
        /// </summary>
        private VoiceBank CheckVoiceBankID(string voiceBankID, int langID)
        {
            DatabaseManager dbManager = App.DatabaseManager;
            if (dbManager == null)
            {
                return null;
            }

            // Fallback order: the exact CompID first, then the bank that GetVoiceBankByBSPC
            // returns for the part's language with 0, then the database default.
            VoiceBank vb = dbManager.GetVoiceBankByCompID(voiceBankID);
            if (vb != null)
            {
                return vb;
            }

            vb = dbManager.GetVoiceBankByBSPC(langID, 0);
            if (vb != null)
            {
                return vb;
            }

            // VoiceBasesに登録されていない場合は、DefaultVoiceBankが返される
            return dbManager.DefaultVoiceBank;
        }

        /// <summary>
        /// 存在しない歌手が参照されていた時に、設定済みのパラメータから特殊系を除き補完する
        /// </summary>
        public bool ComplementParameters(WIVSMMidiPart midiPart)
        {
            VoiceBank vb = CheckVoice(midiPart);
            if (vb == null)
            {
                return false;
            }
            // SetVoiceBankAndDefaultStyle runs only when the part must actually switch banks.
            if ((midiPart.VoiceBankID ?? "") != vb.CompID)
            {
                if (!midiPart.SetVoiceBankAndDefaultStyle(vb))
                {
                    return false;
                }
            }
            // Comparing with != true treats both a false result and a missing EffectManager as
            // failure.
            if (midiPart.EffectManager?.InsertVoiceDefaultStyleMidiEffects(vb) != true)
            {
                return false;
            }
            // The effect count is read once, so the loop runs over the effects present at this
            // point. A null EffectManager gives 0 iterations.
            ulong me_i_max = midiPart.EffectManager?.NumMidiEffect ?? 0;
            for (ulong me_i = 0; me_i < me_i_max; ++me_i)
            {
                var me = midiPart.EffectManager?.GetMidiEffect(me_i);
                switch (me?.Id)
                {
                    case "Breath":
                        if (!me.ComplementBreathParameters())
                        {
                            return false;
                        }
                        break;
                    case "RobotVoice":
                        var robotVoice = me.GetValueByName("Mode");
                        if (robotVoice == null)
                        {
                            break;
                        }
                        // The stored Mode integer is cast to the mode type and used to pick a
                        // robot-voice script. Script and timing are overwritten only when a path
                        // comes back.
                        var mode = App.LuaManager?.GetRobotVoiceScriptPath((VSMRobotVoiceModeType)robotVoice.RawInt);
                        if (!string.IsNullOrEmpty(mode))
                        {
                            me.ScriptFilePath = mode;
                            me.Timing = VSMMidiEffectTiming.BeforeRendering;

                            // 歌唱スキルからロボットボイスへの切り替え時は、
                            // 歌唱スキルとして元々設定されていた値をそのまま使うように
                            // しなければいけないのでreturnしない
                        }
                        break;
                    case "SingingSkill":
                        var singingSkillGuid = me.GetParameterNameSingingSkill(VSMSingingSkillParameterType.Name);
                        bool isSet = false;
                        // The skill is kept only if its stored GUID resolves to an installed
                        // skill's name. Otherwise the default GUID is written before the script
                        // and timing are set.
                        if (me.GetParameterString(singingSkillGuid, out string guid))
                        {
                            var singingSkillName = App.LuaManager?.GetSingingSkillNameByGuid(guid);
                            isSet = string.IsNullOrEmpty(singingSkillName) == false;
                        }

                        if (isSet == false)
                        {
                            // ハードロボットボイスから切り替えた時にスクリプトがnilになってるケースがある
                            if (me.SetParameterString(singingSkillGuid, App.LuaManager?.DefaultSingingSkillGuid)
                                == false)
                            {
                                return false;
                            }
                        }
                        // With a null LuaManager, both comparisons yield null rather than false,
                        // so the effect is left as is and the loop continues.
                        if (App.LuaManager?.SetScriptFilePathToMidiEffectSingingSkill(me) == false
                            || App.LuaManager?.SetTimingToMidiEffectSingingSkill(me) == false)
                        {
                            return false;
                        }
                        break;
                    default:
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// 歌唱クリスタルの記録にある歌手名からないものについて表示する
        /// </summary>
        public void ShowReplaceVoices(Window window, object context)
        {
            // The dialog appears only when at least one replacement was recorded since the last
            // Clear.
            if (0 < _replaceVoices.Count)
            {
                var dlg = new VoiceChangedDlg(_replaceVoices) { Owner = window, DataContext = context };
                dlg?.ShowDialog();
            }
        }

        /// <summary>
        /// リプレース先のデータ
        /// </summary>
        private List<ReplaceVoiceInfo> _replaceVoices = new List<ReplaceVoiceInfo>();

        /// <summary>
        /// リプレースの結果
        /// </summary>
        private Dictionary<string, string> _replaceDic = new Dictionary<string, string>();
    }
}
