/*
 * Applies a voice bank's default style to an effect manager. It picks the style, inserts each of
 * the style's MIDI and audio effects that the manager lacks at the style's index, and fills their
 * parameters from the style's stored values. GetVoiceDefaultStyle chooses between one fixed system
 * style and a style whose ID matches the bank's DefaultStyleID. MIDI singing-skill and robot-voice
 * effects also get a Lua script path and timing from App.LuaManager, and audio effects are loaded
 * briefly into an effect block so their values can be normalized. Failures return false or null at
 * the first problem, and effects already inserted stay in place.
 */
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VSStyle;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public static class WIVSMEffectManagerExtension
    {
        /// <summary>
        /// 声音库默认效果器風格逐一添加
        /// </summary>
        /// <param name="effectMgr"></param>
        /// <param name="voiceBank"></param>
        /// <returns></returns>
        public static bool InsertVoiceDefaultStyleEffects(this WIVSMEffectManager effectMgr, VoiceBank voiceBank)
        {
            // Returns false for a null voice bank, an unresolvable style or a style with an empty
            // name. MIDI effects are applied before audio effects, and a MIDI failure leaves audio
            // effects untouched.
            if (voiceBank == null) return false ;

            Style vsstyle = GetVoiceDefaultStyle(effectMgr, voiceBank);
            if (vsstyle == null) return false;
            // An unnamed style counts as no style, so nothing is inserted.
            if(string.IsNullOrEmpty(vsstyle.Name)) return false;
            //MIDI Effectの追加・設定
            if (!SetVoiceDefaultStyleMidiEffects(effectMgr, voiceBank, vsstyle)) return false;
            //Audio Effectの追加・設定
            if(!SetVoiceDefaultStyleAudioEffects(effectMgr, vsstyle)) return false ;

            return true ;
        }

        /// <summary>
        /// 声音库默认效果器風格MIDI Effect逐一添加
        /// </summary>
        /// <param name="effectMgr"></param>
        /// <param name="voiceBank"></param>
        /// <returns></returns>
        public static bool InsertVoiceDefaultStyleMidiEffects(this WIVSMEffectManager effectMgr, VoiceBank voiceBank)
        {
            // Same checks and MIDI step as InsertVoiceDefaultStyleEffects, but audio effects are
            // left as they are.
            if (voiceBank == null) return false;

            Style vsstyle = GetVoiceDefaultStyle(effectMgr, voiceBank);
            if (vsstyle == null) return false;
            if (string.IsNullOrEmpty(vsstyle.Name)) return false;
            //MIDI Effectの追加・設定
            if (!SetVoiceDefaultStyleMidiEffects(effectMgr, voiceBank, vsstyle)) return false;

            return true;
        }

        /// <summary>
        /// VSStyleの情報から、WIVSMMidiEffectデータを設定する
        /// </summary>
        /// <param name="effectMgr">EffectManagerオブジェクト.追加先の設定を行う</param>
        /// <param name="voiceBank">VoiceBankオブジェクト</param>
        /// <param name="styleMidiEffect">設定を行うMIDI Effectの規定値が入っているデータ</param>
        /// <param name="midiEffect">設定を行うMIDI EffectのVSMフォーマットでのデータ</param>
        /// <param name="isUpdate">既存パラメータを更新する場合true</param>
        /// <returns></returns>
        public static bool SetMidiEffectByStyle(this WIVSMEffectManager effectMgr, VoiceBank voiceBank, MidiEffect styleMidiEffect, WIVSMMidiEffect midiEffect,bool isUpdate)
        {
            // Parameters are copied first, then extra setup is chosen by the effect's ID. The
            // singing-skill effect gets its script path and timing from App.LuaManager. The
            // robot-voice effect gets a script picked by its Mode value plus BeforeRendering
            // timing. Any other ID gets parameters only. App.LuaManager must be set even when no
            // script is needed, or the call returns false.
            if (App.LuaManager == null) return false;
            if (voiceBank == null) return false;
            if (styleMidiEffect == null)    return false ;
            if (midiEffect == null)  return false ;
            if (!SetMidiEffectParameters(effectMgr, voiceBank, styleMidiEffect, midiEffect, isUpdate)) return false ;

            //スクリプトパスを追加
            if (midiEffect.Id == effectMgr.GetMidiEffectID(VSMMidiEffectType.SingingSkill))
            {
                if (!App.LuaManager.SetScriptFilePathToMidiEffectSingingSkill(midiEffect)) return false;
                if (!App.LuaManager.SetTimingToMidiEffectSingingSkill(midiEffect)) return false;
            }
            if (midiEffect.Id == effectMgr.GetMidiEffectID(VSMMidiEffectType.RobotVoice))
            {
                // Mode is read after the parameter copy, so a Mode value from the style, when it
                // has one, decides the script. An effect without Mode fails the call.
                WIVSMEffectValue v = midiEffect.GetValueByName("Mode");
                if (v == null) return false;
                string path = App.LuaManager.GetRobotVoiceScriptPath((VSMRobotVoiceModeType)v.RawInt);
                if (string.IsNullOrEmpty(path)) return false;
                midiEffect.ScriptFilePath = path;
                midiEffect.Timing = VSMMidiEffectTiming.BeforeRendering;
            }

            return true;
        }

        /// <summary>
        /// VSStyleの情報から、WIVSMAudioEffectデータを設定する
        /// </summary>
        /// <param name="effectMgr">EffectManagerオブジェクト.追加先の設定を行う</param>
        /// <param name="styleAudioEffect">設定を行うAudio Effectの規定値が入っているデータ</param>
        /// <param name="vsmAudioEffect">設定を行うAudio EffectのVSMフォーマットでのデータ</param>
        /// <returns></returns>
        public static bool SetAudioEffectByStyle(this WIVSMEffectManager effectMgr, VSStyle.AudioEffect styleAudioEffect, WIVSMAudioEffect vsmAudioEffect)
        {
            // The effect is loaded into the part's effect block, and added if not already loaded,
            // only to learn which parameters are editable and to convert plain values to
            // normalized floats. The finally block unloads it by the VSM effect's ID whatever the
            // outcome. Every style parameter must be Int: one of any other type fails the whole
            // call, even when it is not editable.
            if (effectMgr == null) return false;
            if (App.EffectEngine == null) return false;
            if (styleAudioEffect == null) return false;
            if (string.IsNullOrEmpty(styleAudioEffect.Id)) return false;
            if (vsmAudioEffect == null) return false;

            WPartEffectBlock block = null;
            try
            {
                block = App.EffectEngine.SetEffectBlock(effectMgr.Parent) as WPartEffectBlock;
                WEffectController controller = block.EffectController(vsmAudioEffect.Id);
                if (controller == null)
                {
                    controller = block.AddLoadEffect(vsmAudioEffect.Id);
                    if(controller == null) return false ;
                }

                //最初にControllerのパラメータの設定を行う
                if (!PrepareSetStyle(styleAudioEffect, controller)) return false; 

                for (ulong i = 0; i < styleAudioEffect.NumParameter; i++)
                {
                    Parameter styleParameter = styleAudioEffect.Parameter(i);
                    if (styleParameter == null) return false;
                    if (styleParameter.Type != VSStyleEffectParameterType.Int) return false;

                    // Parameters the controller reports as not editable are skipped without error
                    // and never reach the VSM effect.
                    if (controller.IsEditableParameter(styleParameter.Name))
                    {
                        int defaultValue = styleParameter.ValueInt;
                        string parameterID = styleParameter.Name;
                        if (string.IsNullOrEmpty(parameterID)) return false;

                        //Bypassは外から設定できる
                        if (parameterID == "Bypass")
                        {
                            // Bypass becomes a flag: 1 bypasses and any other value does not. No
                            // Bypass value is stored.
                            vsmAudioEffect.IsBypassed = (defaultValue == 1) ? true : false;
                        }
                        else
                        {
                            // Other values are normalized through the block, keyed on the style
                            // effect's ID, and added as floats. A failed add stops the call.
                            float normalizedDefaultValue = block.ToNormalized(styleAudioEffect.Id, parameterID, defaultValue);

                            //パラメータをsetany
                            if (vsmAudioEffect.AddValueFloat(parameterID, normalizedDefaultValue) == null) return false;
                        }
                    }
                }
            }
            finally
            {
                // Also runs on every early false return, so the temporary load is undone. The null
                // check covers SetEffectBlock throwing before block is assigned.
                block?.UnloadEffect(vsmAudioEffect.Id);
            }
            return true;
        }
        
        /// <summary>
        ///  Effectの設定
        /// </summary>
        /// <param name="effect"></param>
        /// <returns></returns>
        private static bool PrepareSetStyle(VSStyle.AudioEffect effect, WEffectController controller)
        {
            // Only for chorus, reverb and phaser effects, copies the style's value for one
            // fixed-index controller parameter, the room type, onto the controller. The match is
            // made by the controller's name for that index. Other effect IDs do nothing and return
            // true, and so does a style lacking that parameter.
            if (effect == null) return false;
            if (controller == null) return false;

            string effectGUID = effect.Id;
            if (string.IsNullOrEmpty(effectGUID)) return false;
            ulong numParam = effect.NumParameter;

            int roomType = int.MinValue;
            if (effectGUID == WEffectController.GetGuid(WEffectController.Type.CHORUS)) roomType = 18; //CHORUS-> <- RoomType
            else if (effectGUID == WEffectController.GetGuid(WEffectController.Type.REVERB)) roomType = 11; //REVERB->Reverb <- RoomType
            else if (effectGUID == WEffectController.GetGuid(WEffectController.Type.PHASER)) roomType = 18; //PHASER-> <- RoomType

            //ルームタイプのレンジが変更される可能性もあるので setparamを行わないと
            //styleのルームタイプが表示されるのがおかしくなる
            if (roomType != int.MinValue)
            {
                // The controller, not the style, supplies the name to look for, so the match
                // follows the plugin's own parameter naming.
                string name = controller.ParameterName((ulong)roomType);
                if (string.IsNullOrEmpty(name)) return false;

                for (ulong i = 0; i < numParam; i++)
                {
                    Parameter param = effect.Parameter(i);
                    if (param == null) return false;
                    // The type check comes before the name check, so any non-Int parameter ahead
                    // of the match fails the call, even an unrelated one.
                    if (param.Type != VSStyleEffectParameterType.Int) return false;
                    if (param.Name == name)
                    {
                        // The conversion uses the controller's own plain-to-normalized mapping at
                        // the same index. Only the first matching parameter is applied.
                        float value = controller.PlainParamToNormalized((ulong)roomType, param.ValueInt);
                        if (!controller.SetParamNormalized((ulong)roomType, value)) return false;
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 声音库默认効果器のデータ取得
        /// </summary>
        /// <returns>設定対象の風格VSStyleデータ.
        /// 　　　・VST2の声音库の場合　　：　 規定の風格.
        /// 　　　・VST3の声音库で風格IDと値の一致するVSStyle無 ：　　規定の風格.
        /// 　　　・取得できない場合 ：　　null.</returns>
        public static Style GetVoiceDefaultStyle(this WIVSMEffectManager effectMgr, VoiceBank voiceBank)
        {
            // The fixed plain style must exist even when another style will be returned; without
            // it the result is null. Banks with major version 4 or lower get the plain style.
            // Newer banks get the style from GetAllStyles whose Id equals DefaultStyleID, or the
            // plain style when the ID is empty or matches none. For example, version 5.x with an
            // unknown ID gives the plain style, and version 4.x gives it whatever the ID.
            if (App.StyleManager == null) return null;
            if (voiceBank == null) return null;

            Style vsstyle = GetPlainStyle(effectMgr);
            if (vsstyle == null) return null;
            //vst2の場合（VoiceBankのVersionの最大値が4）
            //声音库からバージョン取得
            int major = 0, minor = 0, release = 0;
            // A bank whose version can't be read yields null, not the plain style.
            if (!voiceBank.Version(ref major, ref minor, ref release)) return null;

            Style applyStyle = null;
            if (major <= 4)
            {
                applyStyle = vsstyle;
            }
            else
            {
                string defaultID = voiceBank.DefaultStyleID;

                //声音库默认风格登録していたら
                if (!string.IsNullOrEmpty(defaultID))
                {
                    //vst3で声音库固有の風格を登録していたら_effectMgr.VSStyleMgr.SystemStyle(x).Id == defaultID の風格
                    //声音库固有の風格を登録していなかったら規定のStyle
                    System.Collections.Generic.List<Style> styles = App.StyleManager.GetAllStyles();
                    if (styles == null) return null;
                    foreach (Style st in styles)
                    {
                        // A null entry met before the match ends the lookup with null instead of
                        // being skipped.
                        if (st == null) return null ;
                        if (defaultID == st.Id)
                        {
                            applyStyle = st;
                            break;
                        }
                    }
                }
                //声音库固有の風格を登録していない場合、または目的の風格がみつからなかった場合
                if (applyStyle == null)
                {
                    applyStyle = vsstyle;
                }
            }
            return applyStyle;
        }

        /// <summary>
        /// 声音库に何も風格データが存在せず、規定値がどの風格にも当てはまらなかった場合の規定値取得
        /// </summary>
        /// <returns>規定値：　null以外　/  見つからなかったら,    null</returns>
        private static Style GetPlainStyle(this WIVSMEffectManager effectMgr)
        {
            // Walks the system styles in index order and returns the one with a fixed Id, or null
            // when none matches. A null or unnamed style met before that match also ends the walk
            // with null.
            if (App.StyleManager == null) return null;
            Style s = null;
            for (ulong i = 0; i < App.StyleManager.NumSystemStyle; i++)
            {
                Style style = App.StyleManager.SystemStyle(i);
                if (style == null) return null;
                if (string.IsNullOrEmpty(style.Name)) return null;

                if (style.Id.Equals("0c29827a-4289-495d-94d2-e23602d346c6"))
                {
                    s = style;
                    break;
                }
            }
            return s;
        }

        /// <summary>
        /// 声音库默认風格逐一添加
        /// </summary>
        /// <param name="effectMgr"></param>
        /// <param name="voiceBank"></param>
        /// <returns></returns>
        private static bool SetVoiceDefaultStyleMidiEffects(this WIVSMEffectManager effectMgr, VoiceBank voiceBank, Style vsstyle)
        {
            // Walks the style's MIDI effects in order. Each ID the manager does not have yet is
            // inserted at index i, its position in the style, and filled with isUpdate false so
            // values are added rather than set. IDs already in the manager are neither moved nor
            // updated.
            if (voiceBank == null) return false;
            if (vsstyle == null) return false;
       
            System.Collections.Generic.List<string> effectIDList = effectMgr.GetMidiEffectIDs();
            if (effectIDList == null) return false;

            // MIDI Effectsの追加
            for (ulong i = 0; i < vsstyle.NumMidiEffect; ++i)
            {
                MidiEffect m = vsstyle.MidiEffect(i) as MidiEffect;
                // The as-cast gives null for an entry that is not a MidiEffect, which fails here
                // just like an empty ID.
                if (string.IsNullOrEmpty(m?.Id)) return false;
                if (!effectIDList.Contains(m.Id))
                {
                    // idからMIDI EffectのVSMフォーマットでのデータ作成　i番目に入れる
                    WIVSMMidiEffect v = effectMgr.InsertMidiEffect(i, m.Id);
                    if (v == null) return false;
                    if (!SetMidiEffectByStyle(effectMgr,voiceBank,m,v,false)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// AudioEffectを風格に従って設定
        /// </summary>
        /// <param name="effectMgr"></param>
        /// <param name="vsstyle"></param>
        /// <returns></returns>
        private static bool SetVoiceDefaultStyleAudioEffects(this WIVSMEffectManager effectMgr, Style vsstyle)
        {
            // Audio counterpart of SetVoiceDefaultStyleMidiEffects: missing IDs are inserted at
            // the style's index and filled by SetAudioEffectByStyle, and existing ones are
            // skipped.
            if (vsstyle == null) return false;

            System.Collections.Generic.List<string> updIDList = effectMgr.GetAudioEffectIDs();
            if (updIDList == null) return false;

            // Audio Effectsの追加
            for (ulong i = 0; i < vsstyle.NumAudioEffect; ++i)
            {
                VSStyle.AudioEffect e = vsstyle.AudioEffect(i) as VSStyle.AudioEffect;
                // As with MIDI, a non-AudioEffect entry or an empty ID fails the whole call, and
                // effects inserted so far stay.
                if (string.IsNullOrEmpty(e?.Id)) return false;
                if (!updIDList.Contains(e.Id))
                {
                    // idからAudio EffectのVSMフォーマットでのデータ作成　i番目に入れる
                    WIVSMAudioEffect v = effectMgr.InsertAudioEffect(i, e.Id);
                    if (v == null) return false;
                    if (!SetAudioEffectByStyle(effectMgr, e, v)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// WIVSMMidiEffectのパラメータ設定
        /// </summary>
        /// <param name="effectMgr">エフェクト管理クラスのインスタンス</param>
        /// <param name="voiceBank">VoiceBankオブジェクト</param>
        /// <param name="plainMidiEffect">風格のMidiEffect</param>
        /// <param name="midiEffect">設定先のMIDI Effect</param>
        /// <param name="isUpdate">Updateフラグ</param>
        /// <returns></returns>
        private static bool SetMidiEffectParameters(this WIVSMEffectManager effectMgr, VoiceBank voiceBank, MidiEffect plainMidiEffect, WIVSMMidiEffect midiEffect, bool isUpdate)
        {
            // Copies each style parameter onto the effect by name, in style order. Bypass sets
            // IsBypassed and must be Int. VoiceBID is skipped on the voice-color effect only, and
            // VoiceBlend on every effect. Other parameters go through SetParameter* when isUpdate
            // is true, or AddValue* when it is false, as for freshly inserted effects. A type
            // other than Int, Float or String, an empty name, or a failed set or add returns
            // false, with earlier parameters already applied.
            if (voiceBank == null) return false ;
            if (plainMidiEffect == null) return false;
            if (midiEffect == null) return false;
            if (string.IsNullOrEmpty(midiEffect.Id)) return false;

            ulong numParameter = plainMidiEffect.NumParameter;
            //パラメータ数のループ
            for (ulong j = 0; j < numParameter; j++)
            {
                Parameter parameter = plainMidiEffect.Parameter(j);
                if (string.IsNullOrEmpty(parameter.Name)) return false;

                // Bypassは外から設定できる
                if (parameter.Name == "Bypass")
                {
                    if (parameter.Type != VSStyleEffectParameterType.Int) return false;
                    if (parameter.ValueInt == 1)
                        midiEffect.IsBypassed = true;
                    else
                        midiEffect.IsBypassed = false;
                }
                // VoiceColor含むのはVoiceBIDだけ今VoiceBIDは除く処理
                else if (parameter.Name == "VoiceBID" && (midiEffect.Id == effectMgr.GetMidiEffectID(VSMMidiEffectType.VoiceColor)))
                {
                }
                else if (parameter.Name == "VoiceBlend")
                {
                    //VoiceBlend は無視
                }
                else
                {
                    // SetParam文
                    if (isUpdate)
                    {
                        bool ret = false;
                        switch (parameter.Type)
                        {
                            case VSStyleEffectParameterType.Int:
                                ret = midiEffect.SetParameterInt(parameter.Name, parameter.ValueInt);
                                break;
                            case VSStyleEffectParameterType.Float:
                                ret = midiEffect.SetParameterFloat(parameter.Name, parameter.ValueFloat);
                                break;
                            case VSStyleEffectParameterType.String:
                                ret = midiEffect.SetParameterString(parameter.Name, parameter.ValueString);
                                break;
                            default:
                                return false;
                        }
                        if (!ret) return false;
                    }
                    else
                    {
                        // 独自追加
                        WIVSMEffectValue v = null;
                        switch (parameter.Type)
                        {
                            case VSStyleEffectParameterType.Int:
                                v = midiEffect.AddValueInt(parameter.Name, parameter.ValueInt);
                                break;
                            case VSStyleEffectParameterType.Float:
                                v = midiEffect.AddValueFloat(parameter.Name, parameter.ValueFloat);
                                break;
                            case VSStyleEffectParameterType.String:
                                v = midiEffect.AddValueString(parameter.Name, parameter.ValueString);
                                break;
                            default:
                                return false;
                        }
                        if (v == null) return false;
                    }
                }
            }
            return true;
        }
    }
}
