/*
 * Wraps one native effect manager, held as the pointer in _cppObjPtr, and forwards queries and
 * edits of its audio and MIDI effect chains to exports of the vsm library, turning non-zero
 * returned pointers into new wrapper objects. Insert, remove and move return null or false for a
 * null argument without calling native code. The helper region builds on the indexed getters: it
 * scans a chain by position and matches effect Id strings against MidiEffectIDList. It then
 * combines the string values of the DefaultLyric MIDI effect with per-language fallback tables to
 * choose a lyric and its phoneme for a note. Equality is native pointer identity, so two wrappers
 * made for the same native object compare equal.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// エフェクトマネージャークラス
    /// </summary>
    public class WIVSMEffectManager
    {
        /// <summary>
        /// Each import takes the native manager pointer first; size_t counts and indices cross as
        /// UIntPtr so their width follows the process bitness, and bool results are marshalled as
        /// one byte through U1.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern VSMResult VIS_VSM_WIVSMEffectManager_lastError(System.IntPtr cppobjptr);
        /// <summary>
        /// The native side hands back the parent's pointer and, through the out parameter, its
        /// object kind; Parent uses the kind to choose which wrapper to build.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VIS_VSM_WIVSMEffectManager_parent(System.IntPtr cppobjptr, out WIVSMUpdateObserver.VSMObjectType type);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.UIntPtr VIS_VSM_WIVSMEffectManager_numAudioEffect(System.IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VIS_VSM_WIVSMEffectManager_audioEffect(System.IntPtr cppobjptr, System.UIntPtr size_t_index);
        /// <summary>
        /// The effect ID crosses as a null-terminated UTF-16 string because of the LPWStr
        /// marshalling.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VIS_VSM_WIVSMEffectManager_insertAudioEffect(System.IntPtr cppobjptr, System.UIntPtr size_t_index, [In, MarshalAs(UnmanagedType.LPWStr)] string id);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMEffectManager_removeAudioEffect(System.IntPtr cppobjptr, System.IntPtr effect);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMEffectManager_moveAudioEffect(System.IntPtr cppobjptr, System.UIntPtr size_t_index, System.IntPtr effect);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMEffectManager_isEnabledMidiEffect(System.IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.UIntPtr VIS_VSM_WIVSMEffectManager_numMidiEffect(System.IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VIS_VSM_WIVSMEffectManager_midiEffect(System.IntPtr cppobjptr, System.UIntPtr size_t_index);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VIS_VSM_WIVSMEffectManager_insertMidiEffect(System.IntPtr cppobjptr, System.UIntPtr size_t_index, [In, MarshalAs(UnmanagedType.LPWStr)] string id);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMEffectManager_removeMidiEffect(System.IntPtr cppobjptr, System.IntPtr effect);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMEffectManager_moveMidiEffect(System.IntPtr cppobjptr, System.UIntPtr size_t_index, System.IntPtr effect);

        /// <summary>
        ///  共通部分の初期化
        /// </summary>
        protected System.IntPtr _cppObjPtr = System.IntPtr.Zero;
        /// <summary>
        /// Equality ignores the wrapper instances and compares only the native pointers, so fresh
        /// wrappers fetched twice for the same object are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            WIVSMEffectManager e = obj as WIVSMEffectManager;
            // The cast to object makes this a plain reference test against null, whatever ==
            // overloads the operand types may have.
            if ((System.Object)e == null)
            {
                return false;
            }

            return _cppObjPtr == e._cppObjPtr;
        }

        public override int GetHashCode()
        {
            // The hash comes from the same pointer Equals compares, so equal wrappers hash alike;
            // in the default unchecked context a 64-bit pointer keeps only its low 32 bits, e.g.
            // 0x100000010 hashes to 0x10.
            return (int)_cppObjPtr.ToInt64();
        }

        // このクラスはVSMライブラリ内でインスタンスが作成されるので外部から作成しない
        internal WIVSMEffectManager(System.IntPtr pManager)
        {
            // A zero pointer is rejected, so every constructed manager wraps a non-zero native
            // pointer; the constructor is internal, so instances come only from code in this
            // assembly.
            if (pManager == default(System.IntPtr))
            {
                throw new System.ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pManager;
        }

        /// <summary>
        /// 直前の処理結果を取得
        /// </summary>
        public VSMResult LastError
        {
            // Reads the status the native object keeps for its previous operation; methods that
            // return null or false before reaching native code do not change it.
            get { return VIS_VSM_WIVSMEffectManager_lastError(_cppObjPtr); }
        }

        /// <summary>
        /// このオブジェクトを管理しているVSMObjectを取得
        /// </summary>
        public System.Object Parent
        {
            get
            {
                WIVSMUpdateObserver.VSMObjectType type;
                // The pointer itself is not inspected here; only the reported kind decides the
                // result type, so callers must test the returned object's type.
                System.IntPtr ptr = VIS_VSM_WIVSMEffectManager_parent(_cppObjPtr, out type);
                switch (type)
                {
                    case WIVSMUpdateObserver.VSMObjectType.Sequence: return new WIVSMSequence(ptr, false);
                    case WIVSMUpdateObserver.VSMObjectType.MidiTrack: return new WIVSMMidiTrack(ptr);
                    case WIVSMUpdateObserver.VSMObjectType.AudioTrack: return new WIVSMAudioTrack(ptr);
                    case WIVSMUpdateObserver.VSMObjectType.MidiPart: return new WIVSMMidiPart(ptr);
                    case WIVSMUpdateObserver.VSMObjectType.AudioPart: return new WIVSMAudioPart(ptr);
                    // Any kind other than the five listed yields null instead of a wrapper.
                    default: return null;
                }
            }
        }

        /// <summary>
        /// オーディオエフェクトの数
        /// </summary>
        public UInt64 NumAudioEffect
        {
            get
            {
                System.UIntPtr result = VIS_VSM_WIVSMEffectManager_numAudioEffect(_cppObjPtr);
                // On a 32-bit process UIntPtr is 4 bytes and is read with ToUInt32, otherwise with
                // ToUInt64; either way a native count of 3 comes back as 3 as UInt64.
                return (UInt64)(System.UIntPtr.Size == 4 ? result.ToUInt32() : result.ToUInt64());
            }
        }

        /// <summary>
        /// MIDIエフェクトが有効か
        /// </summary>
        public bool IsEnabledMidiEffect
        {
            get { return VIS_VSM_WIVSMEffectManager_isEnabledMidiEffect(_cppObjPtr); }
        }

        /// <summary>
        /// MIDIエフェクトの数
        /// </summary>
        public UInt64 NumMidiEffect
        {
            get
            {
                System.UIntPtr result = VIS_VSM_WIVSMEffectManager_numMidiEffect(_cppObjPtr);
                // Same bitness handling as NumAudioEffect, applied to the MIDI chain's count.
                return (UInt64)(System.UIntPtr.Size == 4 ? result.ToUInt32() : result.ToUInt64());
            }
        }

        /// <summary>
        /// オーディオエフェクトの取得
        /// </summary>
        /// <param name="index">オーディオエフェクトのインデクス</param>
        /// <returns></returns>
        public WIVSMAudioEffect GetAudioEffect(UInt64 index)
        {
            // In a 32-bit process the UInt64-to-UIntPtr conversion throws OverflowException for an
            // index above 4294967295, before any native call.
            System.IntPtr ptr = VIS_VSM_WIVSMEffectManager_audioEffect(_cppObjPtr, (System.UIntPtr)index);
            // A zero pointer from the native side becomes null rather than a wrapper, so callers
            // must test the result.
            return (ptr != System.IntPtr.Zero) ? new WIVSMAudioEffect(ptr) : null;
        }

        /// <summary>
        /// オーディオエフェクトの挿入
        /// </summary>
        /// <param name="index">挿入位置</param>
        /// <param name="audioEffectId">オーディオエフェクトプラグインを識別する一意のID</param>
        /// <returns>オーディオエフェクト</returns>
        public WIVSMAudioEffect InsertAudioEffect(UInt64 index, string audioEffectId)
        {
            // A null ID returns null without a native call, so a null result may mean a null ID or
            // a native failure, and only the latter reaches LastError.
            if (audioEffectId == null)
            {
                return null;
            }
            System.IntPtr ptr = VIS_VSM_WIVSMEffectManager_insertAudioEffect(_cppObjPtr, (System.UIntPtr)index, audioEffectId);
            return (ptr != System.IntPtr.Zero) ? new WIVSMAudioEffect(ptr) : null;
        }

        /// <summary>
        /// オーディオエフェクトの削除
        /// </summary>
        /// <param name="audioEffect">オーディオエフェクト</param>
        /// <returns></returns>
        public bool RemoveAudioEffect(WIVSMAudioEffect audioEffect)
        {
            if (audioEffect == null)
            {
                return false;
            }
            // The effect reaches native code through its type's explicit IntPtr conversion; the
            // bool is the native call's own result.
            return VIS_VSM_WIVSMEffectManager_removeAudioEffect(_cppObjPtr, (System.IntPtr)audioEffect);
        }

        /// <summary>
        /// オーディオエフェクトの移動
        /// </summary>
        /// <param name="index">移動先の位置</param>
        /// <param name="audioEffect">オーディオエフェクト</param>
        /// <returns></returns>
        public bool MoveAudioEffect(UInt64 index, WIVSMAudioEffect audioEffect)
        {
            if (audioEffect == null)
            {
                return false;
            }
            // index is the destination position within the audio chain; the result is whatever the
            // native move reports.
            return VIS_VSM_WIVSMEffectManager_moveAudioEffect(_cppObjPtr, (System.UIntPtr)index, (System.IntPtr)audioEffect);
        }

        /// <summary>
        /// MIDIエフェクトの取得
        /// </summary>
        /// <param name="index">MIDIエフェクトのインデクス</param>
        /// <returns></returns>
        public WIVSMMidiEffect GetMidiEffect(UInt64 index)
        {
            System.IntPtr ptr = VIS_VSM_WIVSMEffectManager_midiEffect(_cppObjPtr, (System.UIntPtr)index);
            // Mirrors GetAudioEffect for the MIDI chain: zero pointer gives null.
            return (ptr != System.IntPtr.Zero) ? new WIVSMMidiEffect(ptr) : null;
        }

        /// <summary>
        /// MIDIエフェクトの挿入
        /// </summary>
        /// <param name="index">挿入位置</param>
        /// <param name="midiEffectId">MIDIエフェクトを識別するための一意のID</param>
        /// <returns>MIDIエフェクト</returns>
        public WIVSMMidiEffect InsertMidiEffect(UInt64 index, string midiEffectId)
        {
            // As with audio insertion, a null ID short-circuits to null without touching native
            // state.
            if (midiEffectId == null)
            {
                return null;
            }

            System.IntPtr ptr = VIS_VSM_WIVSMEffectManager_insertMidiEffect(_cppObjPtr, (System.UIntPtr)index,
                midiEffectId);
            return (ptr != System.IntPtr.Zero) ? new WIVSMMidiEffect(ptr) : null;
        }

        /// <summary>
        /// MIDIエフェクトの削除
        /// </summary>
        /// <param name="midiEffect">MIDIエフェクト</param>
        /// <returns></returns>
        public bool RemoveMidiEffect(WIVSMMidiEffect midiEffect)
        {
            if (midiEffect == null)
            {
                return false;
            }
            // Same conversion path as RemoveAudioEffect, applied to a MIDI effect.
            return VIS_VSM_WIVSMEffectManager_removeMidiEffect(_cppObjPtr, (System.IntPtr)midiEffect);
        }

        /// <summary>
        /// MIDIエフェクトの移動
        /// </summary>
        /// <param name="index">移動先の位置</param>
        /// <param name="midiEffect">MIDIエフェクト</param>
        /// <returns></returns>
        public bool MoveMidiEffect(UInt64 index, WIVSMMidiEffect midiEffect)
        {
            if (midiEffect == null)
            {
                return false;
            }
            // index is the destination position within the MIDI chain.
            return VIS_VSM_WIVSMEffectManager_moveMidiEffect(_cppObjPtr, (System.UIntPtr)index, (System.IntPtr)midiEffect);
        }

        #region helper functions

        /// <summary>
        /// オーディオエフェクトの取得(Get IAudioEffect by guid)
        /// Note that this function may take a too long time to execute.
        /// </summary>
        /// <param name="guid">エフェクトのID</param>
        /// <returns>IAudioEffect</returns>
        public WIVSMAudioEffect GetAudioEffect(string guid)
        {
            // IAudioEffectを返す場合、IDを文字列にしてvocaloid.exeのIDと比較する
            // Note that this function make take a long time to execute.
            for (UInt64 i = 0; i < NumAudioEffect; ++i)
            {
                // NumAudioEffect sits in the loop condition, so the native count is queried again
                // on every pass, plus a fetch and an Id read per entry; the first effect whose Id
                // equals guid is returned, and an empty chain or no match gives null.
                WIVSMAudioEffect audioEffect = GetAudioEffect(i);
                string str_id = audioEffect.Id;
                // String == is an ordinal, case-sensitive comparison, so IDs differing only in
                // letter case do not match.
                if (guid == str_id)
                {
                    return audioEffect;
                }
            }

            return null;
        }

        /// <summary>
        /// オーディオエフェクトのインデクスの取得
        /// </summary>
        /// <param name="audioEffect">オーディオエフェクト</param>
        /// <returns></returns>
        public UInt64 IndexOfAudioEffect(WIVSMAudioEffect audioEffect)
        {
            if (audioEffect == null)
            {
                // The string passed here fills the exception's parameter-name slot, since the
                // single-argument ArgumentNullException constructor takes paramName.
                throw new System.ArgumentNullException("AUDIOエフェクトオブジェクト引数がnull");
            }
            for(UInt64 i = 0; i < NumAudioEffect; ++i)
            {
                // Matching uses the argument's Equals against a freshly fetched wrapper at each
                // position; the first position that matches is returned.
                if (audioEffect.Equals(GetAudioEffect(i)))
                {
                    return i;
                }
            }
            // There is no sentinel index: an effect absent from the chain, including any effect
            // when the chain is empty, ends in an ApplicationException.
            throw new System.ApplicationException("エフェクトマネージャーに指定AUDIOエフェクトオブジェクトが存在しない");
        }

        /// <summary>
        /// オーディオエフェクトのID一覧を取得
        /// </summary>
        /// <returns></returns>
        public List<string> GetAudioEffectIDs()
        {
            // このエフェクトマネージャが持つIDの配列
            List<string> effectId = new List<string>();
            // The result is all-or-nothing: if any position yields no effect or an empty Id the
            // whole call returns null, e.g. IDs "A", "", "C" give null rather than two entries,
            // while an empty chain gives an empty list.
            for (UInt64 i = 0; i < NumAudioEffect; ++i)
            {
                // オーディオエフェクトの取得
                string id = GetAudioEffect(i)?.Id;
                if (string.IsNullOrEmpty(id))
                {
                    // このエフェクトマネージャはFixする
                    return null;
                }
                else
                {
                    // 配列に追加
                    effectId.Add(id);
                }
            }

            return effectId;
        }

        /// <summary>
        /// タイプ指定でMIDIエフェクトのIDを取得
        /// </summary>
        /// <param name="type">MIDIエフェクトの種類</param>
        public string GetMidiEffectID(VSMMidiEffectType type)
        {
            // The enum's integer value indexes MidiEffectIDList directly, so the enum order must
            // match the list order; a value cast to 3 selects "DefaultLyric", and a value outside
            // 0 to 4 throws an out-of-range exception.
            return MidiEffectIDList[(int)type];
        }

        /// <summary>
        /// タイプ指定でMIDIエフェクトを取得
        /// </summary>
        /// <param name="type">MIDIエフェクトの種類</param>
        /// <returns></returns>
        public WIVSMMidiEffect GetMidiEffectByType(VSMMidiEffectType type)
        {
            // Unlike the audio helpers, the count is read once before the loop.
            UInt64 numEffect = NumMidiEffect;

            for (UInt64 i = 0; i < numEffect; ++i)
            {
                WIVSMMidiEffect effect = GetMidiEffect(i);
                // A missing effect at any position ends the search with null, even if a later
                // position would have matched.
                if (effect == null)
                {
                    return null;
                }
                else if (GetMidiEffectID(type) == effect.Id)
                {
                    return effect;
                }
            }

            return null;
        }

        /// <summary>
        /// MIDIエフェクトのID一覧を取得
        /// </summary>
        /// <returns></returns>
        public List<string> GetMidiEffectIDs()
        {
            // このエフェクトマネージャが持つIDの配列
            List<string> effectId = new List<string>();

            // MIDIエフェクトの数
            UInt64 nEffect = NumMidiEffect;

            // Same all-or-nothing rule as GetAudioEffectIDs: one missing effect or empty Id turns
            // the whole result into null.
            for (UInt64 i = 0; i < nEffect; ++i)
            {
                // MIDIエフェクトの取得
                string id = GetMidiEffect(i)?.Id;
                if(string.IsNullOrEmpty(id))
                {
                    // このエフェクトマネージャはFixする
                    return null;
                }
                else
                {
                    // 配列に追加
                    effectId.Add(id);
                }
            }

            return effectId;
        }

        /// <summary>
        /// 言語毎デフォルト歌詞リストの要素数を取得
        /// </summary>
        /// <param name="langID"></param>
        /// <returns></returns>
        public int GetLanguageDefaultLyricsListCount(VSMLanguageID langID)
        {
            // The counts follow the tables below, e.g. Japanese 12, English 9, Korean 20, Spanish
            // 15, Chinese 13; -1 marks a language with no table, so callers can tell it apart from
            // an empty table.
            switch (langID)
            {
                case VSMLanguageID.Japanese: return JpnList.Count;
                case VSMLanguageID.English: return EngList.Count;
                case VSMLanguageID.Korean: return KorList.Count;
                case VSMLanguageID.Spanish: return EspList.Count;
                case VSMLanguageID.Chinese: return ChsList.Count;
                default: return -1;
            }
        }

        /// <summary>
        /// デフォルト歌詞と音素を取得
        /// </summary>
        /// <param name="langID">言語ＩＤ</param>
        /// <param name="langAbb">言語略称</param>
        /// <param name="lyric">歌詞</param>
        /// <param name="phoneme">音素</param>
        /// <returns></returns>
        public bool GetDefaultLyrics(VSMLanguageID langID,
                              string langAbb,
                              out string lyric,
                              out string phoneme)
        {
            // Both outputs are cleared first, but a later failure does not clear them again, so
            // lyric can stay set when only the phoneme lookup fails.
            lyric = null;
            phoneme = null;

            //-- 言語略称チェック
            if (string.IsNullOrEmpty(langAbb))
            {
                return false;
            }

            //-- 各言語毎のリストから歌詞（ローマ字）を取得
            lyric = GetDefaultLyric(langID, langAbb);
            if (string.IsNullOrEmpty(lyric))
            {
                return false;
            }

            //-- 各言語毎のリストから音素（ローマ字）を取得
            phoneme = GetDefaultPhoneme(langID, lyric);
            if (string.IsNullOrEmpty(phoneme))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// デフォルト歌詞と音素を取得（動詞リストのIndexを指定して取得）
        /// </summary>
        /// <param name="langID">言語ＩＤ</param>
        /// <param name="index">リストのインデックス</param>
        /// <param name="lyric">歌詞</param>
        /// <param name="phoneme">音素</param>
        /// <returns></returns>
        public bool GetDefaultLyricsByIndex(VSMLanguageID langID,
                              int index,
                              out string lyric,
                              out string phoneme)
        {
            lyric = null;
            phoneme = null;

            // Reads the language table at the given position without consulting any effect, e.g.
            // Japanese index 5 gives "た" and "t a"; an index below 0 or at or beyond Count gives
            // false with both outputs null.
            switch (langID)
            {
                case VSMLanguageID.Japanese:
                    if (index < 0 || JpnList.Count <= index) return false;
                    lyric = JpnList[index].Lyric;
                    phoneme = JpnList[index].Phoneme;
                    break;
                case VSMLanguageID.English:
                    if (index < 0 || EngList.Count <= index) return false;
                    lyric = EngList[index].Lyric;
                    phoneme = EngList[index].Phoneme;
                    break;
                case VSMLanguageID.Korean:
                    if (index < 0 || KorList.Count <= index) return false;
                    lyric = KorList[index].Lyric;
                    phoneme = KorList[index].Phoneme;
                    break;
                case VSMLanguageID.Spanish:
                    if (index < 0 || EspList.Count <= index) return false;
                    lyric = EspList[index].Lyric;
                    phoneme = EspList[index].Phoneme;
                    break;
                case VSMLanguageID.Chinese:
                    if (index < 0 || ChsList.Count <= index) return false;
                    lyric = ChsList[index].Lyric;
                    phoneme = ChsList[index].Phoneme;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// ノートの歌詞と音素を取得
        /// </summary>
        /// <param name="langID">言語ＩＤ</param>
        /// <param name="langAbb">言語略称</param>
        /// <param name="lyric">歌詞</param>
        /// <param name="phoneme">音素</param>
        /// <returns></returns>
        public bool GetDefaultLyricsForNote(VSMLanguageID langID, 
                                            string langAbb,
                                            out string lyric,
                                            out string phoneme)
        {
            // Unlike GetDefaultLyrics, this path needs a DefaultLyric effect in the MIDI chain;
            // without one it returns false, with no fallback to the tables.
            lyric = null;
            phoneme = null;

            //-- 言語略称チェック
            if(string.IsNullOrEmpty(langAbb))
            {
                return false;
            }

            // DefaultLyricsのバイパスを考慮して歌詞を決定( GetIsBypassed )
            bool isBypassed = false;
            // A false result means no DefaultLyric effect was reached, either absent or preceded
            // by a missing entry, and the method gives up.
            if (!GetIsBypassed(VSMMidiEffectType.DefaultLyric, out isBypassed))
            {
                return false;
            }

            if (isBypassed)
            {
                // バイパスされている場合はデフォルト歌詞、音素を取得
                lyric = GetLanguageDefaultLyric(langID);
                if (string.IsNullOrEmpty(lyric))
                {
                    return false;
                }
            }
            else
            {
                // When the effect is active, the lyric comes from the same lookup GetDefaultLyrics
                // uses, including its fallback to the table.
                lyric = GetDefaultLyric(langID, langAbb);
                if (string.IsNullOrEmpty(lyric))
                {
                    return false;
                }
            }

            //-- 各言語毎のリストから音素（ローマ字）を取得
            phoneme = GetDefaultPhoneme(langID, lyric);
            if (string.IsNullOrEmpty(phoneme))
            {
                return false;
            }
            return true;
        }

        // MIDIエフェクトがバイパスされているか
        private bool GetIsBypassed(VSMMidiEffectType type, out bool isBypassed)
        {
            // The return value says whether a matching effect was found; isBypassed is meaningful
            // only when it is true, and the first matching effect decides it.
            isBypassed = false;
            UInt64 numEffect = NumMidiEffect;

            for (UInt64 i = 0; i < numEffect; ++i)
            {
                WIVSMMidiEffect effect = GetMidiEffect(i);
                if (effect == null)
                {
                    return false;
                }

                // Matching is by Id string against MidiEffectIDList, so an effect whose Id differs
                // in case is not recognised.
                if (GetMidiEffectID(type) == effect.Id)
                {
                    isBypassed = effect.IsBypassed;
                    return true;
                }
            }

            return false;
        }

        // 歌詞を決定する
        private string GetDefaultLyric(VSMLanguageID langID, string langAbb)
        {
            // Two-step resolution: the effect value named langAbb wins, and the language table's
            // first entry is the fallback.
            if (string.IsNullOrEmpty(langAbb))
            {
                return null;
            }

            //-- BNFチェック：Parameter Check（結果： can be null ）
            var returnStr = GetEffectDefaultLyric(langID, langAbb);
            if (!string.IsNullOrEmpty(returnStr))
            {
                return returnStr;
            }

            //-- BNFチェック：Parameter Check（結果： can't be null）
            returnStr = GetLanguageDefaultLyric(langID);
            if (!string.IsNullOrEmpty(returnStr))
            {
                return returnStr;
            }

            // Error
            return null;
        }
        
        // デフォルト歌詞からエフェクト値を探す
        private string GetEffectDefaultLyric(VSMLanguageID langID, string langAbb)
        {
            // Walks the MIDI chain for effects whose Id is the DefaultLyric ID and, inside each,
            // for a value whose Name equals langAbb.
            if (string.IsNullOrEmpty(langAbb))
            {
                return null;
            }

            UInt64 numEffect = NumMidiEffect;

            for (UInt64 i = 0; i < numEffect; ++i)
            {
                WIVSMMidiEffect effect = GetMidiEffect(i);
                // A missing effect at any position ends the whole search with null.
                if (effect == null)
                {
                    return null;
                }

                if (GetMidiEffectID(VSMMidiEffectType.DefaultLyric) == effect.Id)
                {
                    UInt64 size = effect.NumValue;
                    // If a DefaultLyric effect holds no value named langAbb, the outer loop
                    // carries on, so a later effect with the same Id is searched too.
                    for (UInt64 j = 0; j < size; ++j)
                    {
                        // エフェクト値を取得
                        WIVSMEffectValue effectValue = effect.GetValueByIndex(j);
                        // もしなければ何もしない
                        if (effectValue == null)
                        {
                            // A missing value stops the search with null instead of skipping to
                            // the next value.
                            return null;
                        }

                        // エフェクト要素名取得
                        string name = effectValue.Name;
                        // もしnullなら何もしない
                        if (string.IsNullOrEmpty(name))
                        {
                            // A value with an empty or null name also stops the search, even if a
                            // later value carries langAbb.
                            return null;
                        }

                        // [langAbb]が一致したら歌詞を取得
                        if (name == langAbb)
                        {
                            // テキストでなければアウト
                            if (effectValue.Type != VSMEffectValueType.String)
                            {
                                return null;
                            }
                            
                            string rawString = effectValue.RawString;
                            if (string.IsNullOrEmpty(rawString))
                            {
                                return null;
                            }
                            else
                            {
                                // Only a non-empty string is returned; an empty string counts as
                                // no lyric, so the caller falls back to the table.
                                return rawString;
                            }
                        }
                    }
                }
            }
            return null;
        }

        // 言語毎デフォルト歌詞を取得
        // * 動詞リストを追加、削除したタイミングで修正必要。
        private string GetLanguageDefaultLyric(VSMLanguageID langID)
        {
            // Entry 0 of each table is the language's default lyric, e.g. English gives "Ooh";
            // reordering a table changes this default, and an empty table would make the indexer
            // throw.
            switch (langID)
            {
                case VSMLanguageID.Japanese: return JpnList[0].Lyric;
                case VSMLanguageID.English: return EngList[0].Lyric;
                case VSMLanguageID.Korean: return KorList[0].Lyric;
                case VSMLanguageID.Spanish: return EspList[0].Lyric;
                case VSMLanguageID.Chinese: return ChsList[0].Lyric;
                default: return null;
            }
        }

        // 各言語毎のリストから音素（ローマ字）を取得
        private string GetDefaultPhoneme(VSMLanguageID langID, string lyric)
        {
            // Lookup is an exact, case-sensitive match on Lyric and returns the first match, e.g.
            // Spanish "ra" gives "rr a", while English "ooh" finds nothing and gives null.
            if (string.IsNullOrEmpty(lyric))
            {
                return null;
            }

            switch (langID)
            {
                case VSMLanguageID.Japanese:
                    for (int i = 0; i < JpnList.Count; ++i)
                    {
                        if (lyric == JpnList[i].Lyric)
                        {
                            return JpnList[i].Phoneme;
                        }
                    }
                    break;
                case VSMLanguageID.English:
                    for (int i = 0; i < EngList.Count; ++i)
                    {
                        if (lyric == EngList[i].Lyric)
                        {
                            return EngList[i].Phoneme;
                        }
                    }
                    break;
                case VSMLanguageID.Korean:
                    for (int i = 0; i < KorList.Count; ++i)
                    {
                        if (lyric == KorList[i].Lyric)
                        {
                            return KorList[i].Phoneme;
                        }
                    }
                    break;
                case VSMLanguageID.Spanish:
                    for (int i = 0; i < EspList.Count; ++i)
                    {
                        if (lyric == EspList[i].Lyric)
                        {
                            return EspList[i].Phoneme;
                        }
                    }
                    break;
                case VSMLanguageID.Chinese:
                    for (int i = 0; i < ChsList.Count; ++i)
                    {
                        if (lyric == ChsList[i].Lyric)
                        {
                            return ChsList[i].Phoneme;
                        }
                    }
                    break;
                default:
                    return null;
            }
            // Reached when a supported language's table has no entry with this lyric.
            return null;
        }

        // 標準のMIDIエフェクトのIDリスト
        public static ReadOnlyCollection<string> MidiEffectIDList 
            = new ReadOnlyCollection<string>(new string[5] 
                { "SingingSkill", "VoiceColor", "RobotVoice", "DefaultLyric", "Breath" });

        // 言語毎デフォルト歌詞リスト
        // * 動詞リストを追加、削除したタイミングで修正必要。
        private ReadOnlyCollection<DefaultLyrics> JpnList = new ReadOnlyCollection<DefaultLyrics>(
            new[] {
                new DefaultLyrics("あ", "a"),
                new DefaultLyrics("い", "i"),
                new DefaultLyrics("う", "M"),
                new DefaultLyrics("え", "e"),
                new DefaultLyrics("お", "o"),
                new DefaultLyrics("た", "t a"),
                new DefaultLyrics("な", "n a"),
                new DefaultLyrics("ら", "4 a"),
                new DefaultLyrics("り", "4' i"),
                new DefaultLyrics("る", "4 M"),
                new DefaultLyrics("れ", "4 e"),
                new DefaultLyrics("ろ", "4 o")
            });
        /// <summary>
        /// Like JpnList, these tables are instance fields, so each manager wrapper builds its own
        /// copies; entry 0 is the default lyric and lookups scan in order.
        /// </summary>
        private ReadOnlyCollection<DefaultLyrics> EngList = new ReadOnlyCollection<DefaultLyrics>(
            new[] {
                new DefaultLyrics("Ooh", "u:" ),
                new DefaultLyrics("a", "V"),
                new DefaultLyrics("e", "i:"),
                new DefaultLyrics("ru", "r u:"),
                new DefaultLyrics("ra", "r Q"),
                new DefaultLyrics("la", "l0 Q"),
                new DefaultLyrics("li", "l0 i:"),
                new DefaultLyrics("lu", "l0 u:"),
                new DefaultLyrics("le", "l0 V")
            });
        /// <summary>
        /// Pairs each lyric with its phoneme string; the lyric column must be unique, because only
        /// the first match is ever returned.
        /// </summary>
        private ReadOnlyCollection<DefaultLyrics> KorList = new ReadOnlyCollection<DefaultLyrics>(
            new[] {
                new DefaultLyrics("아" , "a"),
                new DefaultLyrics("야" , "ja"),
                new DefaultLyrics("어" , "7"),
                new DefaultLyrics("여" , "j7"),
                new DefaultLyrics("오" , "o"),
                new DefaultLyrics("요" , "jo"),
                new DefaultLyrics("우" , "u"),
                new DefaultLyrics("유" , "ju"),
                new DefaultLyrics("으" , "M"),
                new DefaultLyrics("이" , "i"),
                new DefaultLyrics("라" , "l a"),
                new DefaultLyrics("랴" , "l ja"),
                new DefaultLyrics("러" , "l 7"),
                new DefaultLyrics("려" , "l j7"),
                new DefaultLyrics("로" , "l o"),
                new DefaultLyrics("료" , "l jo"),
                new DefaultLyrics("루" , "l u"),
                new DefaultLyrics("류" , "l ju"),
                new DefaultLyrics("르" , "l M"),
                new DefaultLyrics("리" , "l i")
            });
        /// <summary>
        /// Same layout as the other tables; adding or removing rows changes the count reported by
        /// GetLanguageDefaultLyricsListCount and the valid index range of GetDefaultLyricsByIndex.
        /// </summary>
        private ReadOnlyCollection<DefaultLyrics> EspList = new ReadOnlyCollection<DefaultLyrics>(
            new[] {
                new DefaultLyrics("a","a"),
                new DefaultLyrics("e","e"),
                new DefaultLyrics("i","i"),
                new DefaultLyrics("o","o"),
                new DefaultLyrics("u","u"),
                new DefaultLyrics("la","l a"),
                new DefaultLyrics("le","l e"),
                new DefaultLyrics("li","l i"),
                new DefaultLyrics("lo","l o"),
                new DefaultLyrics("lu","l u"),
                new DefaultLyrics("ra","rr a"),
                new DefaultLyrics("re","rr e"),
                new DefaultLyrics("ri","rr i"),
                new DefaultLyrics("ro","rr o"),
                new DefaultLyrics("ru","rr u")
            });
        /// <summary>
        /// The trailing comma after the last entry is legal in an array initializer and adds no
        /// element.
        /// </summary>
        private ReadOnlyCollection<DefaultLyrics> ChsList = new ReadOnlyCollection<DefaultLyrics>(
             new[]
                {
                new DefaultLyrics("a","a"),
                new DefaultLyrics("o","o"),
                new DefaultLyrics("e","7"),
                new DefaultLyrics("i","i"),
                new DefaultLyrics("u","u"),
                new DefaultLyrics("yu","y"),
                new DefaultLyrics("er","@`"),
                new DefaultLyrics("la","l a"),
                new DefaultLyrics("lo","l o"),
                new DefaultLyrics("le","l 7"),
                new DefaultLyrics("li","l i"),
                new DefaultLyrics("lu","l u"),
                new DefaultLyrics("lv","l y"),
                });
        #endregion
    }
}
