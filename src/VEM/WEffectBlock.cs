/*
 * Wraps one native effect block, held as a pointer, and calls into the EffectsManager library for
 * each query or change, always passing that pointer first. Effects are looked up by GUID string or
 * by position and come back as WEffectController wrappers, or as null when the native side returns
 * a zero pointer. The bypass and parameter methods branch on the block type. Master and Track
 * blocks go through a controller. Part blocks go through WPartEffectBlock, so that branch works
 * only when the runtime object is that subclass. Failures show up as false, null, int.MinValue or
 * float.MinValue rather than as exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VEM
{
    /// <summary>
    /// VocaloidのEffectImportEntryプロパティをC#から使用するためのクラス
    /// </summary>
    public class WEffectBlock
    {
        /// <summary>
        /// エフェクトブロックのタイプを表す
        /// </summary>
        public enum VEMEffectBlockType : int
        {
            /// <summary>
            /// 不正値
            /// </summary>
            Invalid = -1,

            /// <summary>
            /// マスタートラックのエフェクト
            /// </summary>
            Master,

            /// <summary>
            /// トラックのエフェクト
            /// </summary>
            Track,

            /// <summary>
            /// パートのエフェクト
            /// </summary>
            Part
        }

        /// <summary>
        /// EffectBlockのタイプを取得
        /// </summary>
        public VEMEffectBlockType EffectBlockType
        {
            get
            {
                // The type is read from native code on every access and never cached, so each
                // switch below makes its own native call.
                return VIS_VEM_EffectBlock_effectBlockType(_cppObjPtr);
            }
        }
        /// <summary>
        /// Every native entry point here uses the C calling convention and takes the wrapped
        /// pointer as its first argument.
        /// </summary>
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern VEMEffectBlockType VIS_VEM_EffectBlock_effectBlockType(IntPtr cppobjptr);

        /// <summary>
        /// EffectBlockIDを取得
        /// </summary>
        public IntPtr BlockID
        {
            get
            {
                // The ID is passed back as a raw pointer-sized value with no conversion.
                return VIS_VEM_EffectBlock_blockID(_cppObjPtr);
            }
        }
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectBlock_blockID(IntPtr cppobjptr);


        /// <summary>
        /// エフェクトブロックごとのエフェクト数を取得
        /// </summary>
        public ulong NumEffect
        {
            get
            {
                UIntPtr num = VIS_VEM_EffectBlock_numEffect(_cppObjPtr);
                // UIntPtr.ToUInt32 throws OverflowException in a 64-bit process when the value
                // exceeds the uint range, so the pointer width is checked first; both branches
                // widen to ulong, e.g. a count of 3 gives 3 either way.
                int size = UIntPtr.Size;
                if (size == 4)
                {
                    return num.ToUInt32();
                }
                else
                {
                    return num.ToUInt64();
                }
            }
        }
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VEM_EffectBlock_numEffect(IntPtr cppobjptr);


        /// <summary>
        /// エフェクトブロック内のエフェクトを取得
        /// </summary>
        /// <param name="guid">エフェクトのguid、種類が複数あるエフェクトの場合は{guid}@0, {guid}@1...で参照する</param>
        public WEffectController EffectController(string guid)
        {
            IntPtr controller = VIS_VEM_EffectBlock_effectController(_cppObjPtr, guid);
            // A zero pointer means the native lookup found nothing, for example an unknown GUID,
            // and the caller gets null instead of a wrapper.
            if (controller != IntPtr.Zero)
            {
                return new WEffectController(controller);
            }
            return null;
        }
        /// <summary>
        /// The guid is marshalled as a null-terminated UTF-16 string.
        /// </summary>
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectBlock_effectController(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string guid);


        /// <summary>
        /// エフェクトブロック内のエフェクトを取得
        /// </summary>
        public WEffectController EffectControllerAt(ulong index)
        {
            // The position is converted to a pointer-sized unsigned value to match the native
            // size_t parameter; a zero result gives null, as in EffectController.
            IntPtr controller = VIS_VEM_EffectBlock_effectControllerAt(_cppObjPtr, (UIntPtr)index);
            if (controller != IntPtr.Zero)
            {
                return new WEffectController(controller);
            }
            return null;
        }
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectBlock_effectControllerAt(IntPtr cppobjptr, UIntPtr size_t_index);


        /// <summary>
        /// Effectブロックの最後にエフェクトを追加する
        /// </summary>
        /// <param name="guid">エフェクトのGUID、種類が複数あるエフェクトの場合は {xxxx-xxx-...} @0 のように"@index"の付加指定が必要</param>
        public WEffectController AddLoadEffect(string guid)
        {
            // On success the returned controller refers to the newly appended effect; null means
            // the native add returned no effect.
            IntPtr controller = VIS_VEM_EffectBlock_addLoadEffect(_cppObjPtr, guid);
            if (controller != IntPtr.Zero)
            {
                return new WEffectController(controller);
            }
            return null;
        }
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectBlock_addLoadEffect(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string guid);


        /// <summary>
        /// Effectブロックの任意indexにエフェクトを追加する
        /// </summary>
        /// <param name="guid">エフェクトのguid、種類が複数あるエフェクトの場合は {xxxx-xxx-...} @0 のように"@index"の付加指定が必要</param>
        public WEffectController InsertLoadEffect(string guid, ulong index)
        {
            // The index is the position inside the block where the new effect goes; the result
            // follows the same null rule as AddLoadEffect.
            IntPtr controller = VIS_VEM_EffectBlock_insertLoadEffect(_cppObjPtr, guid, (UIntPtr)index);
            if (controller != IntPtr.Zero)
            {
                return new WEffectController(controller);
            }
            return null;
        }
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectBlock_insertLoadEffect(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string guid, UIntPtr size_t_index);


        /// <summary>
        /// Effectブロックからエフェクトを削除する
        /// </summary>
        /// <param name="guid">エフェクトのGUID、種類が複数あるエフェクトの場合は {xxxx-xxx-...} @0 のように"@index"の付加指定が必要</param>
        public bool UnloadEffect(string guid)
        {
            return VIS_VEM_EffectBlock_unloadEffect(_cppObjPtr, guid);
        }
        /// <summary>
        /// U1 makes the marshaller read the native bool as one byte instead of the default
        /// four-byte BOOL.
        /// </summary>
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectBlock_unloadEffect(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string guid);


        /// <summary>
        /// EffectBlock内のEffectを移動する
        /// </summary>
        public bool MoveEffect(ulong fromIndex, ulong toIndex)
        {
            return VIS_VEM_EffectBlock_moveEffect(_cppObjPtr, (IntPtr)(long)fromIndex, (UIntPtr)toIndex);
        }
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectBlock_moveEffect(IntPtr cppobjptr, IntPtr size_t_fromIndex, UIntPtr size_t_toIndex);


        /// <summary>
        /// 各エフェクトごとのメータ情報の配列数取得
        /// </summary>
        public ulong NumVuChannel(string guid)
        {
            UIntPtr num = VIS_VEM_EffectBlock_numVuChannel(_cppObjPtr, guid);

            // Uses the same pointer-width check as NumEffect so the count never overflows
            // ToUInt32.
            int size = UIntPtr.Size;
            if (size == 4)
            {
                return num.ToUInt32();
            }
            else
            {
                return num.ToUInt64();
            }
        }
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VEM_EffectBlock_numVuChannel(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string guid);


        /// <summary>
        /// メータ値取得
        /// </summary>
        public float VuValue(string guid, ulong ch)
        {
            return VIS_VEM_EffectBlock_vuValue(_cppObjPtr, guid, (UIntPtr)ch);
        }
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VEM_EffectBlock_vuValue(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string guid, UIntPtr size_t_ch);


        /// <summary>
        /// メータピーク値取得
        /// </summary>
        public float VuPeak(string guid, ulong ch)
        {
            return VIS_VEM_EffectBlock_vuPeak(_cppObjPtr, guid, (UIntPtr)ch);
        }
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VEM_EffectBlock_vuPeak(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string guid, UIntPtr size_t_ch);


        /// <summary>
        /// 指定したギュイド位置を返す
        /// </summary>
        /// <param name="guid">エフェクトのguid</param>
        /// <returns>指定したエフェクトのindex番号、見つからなかったら、Int.MinValueを返す</returns>
        public int IndexOf(string guid)
        {
            // A null or empty guid returns the not-found value without any native call.
            if (string.IsNullOrEmpty(guid))
            {
                return int.MinValue;
            }

            // NumEffect is read again on each pass, so every iteration makes one native call for
            // the count and another for the controller.
            for (ulong index = 0; index < this.NumEffect; ++index)
            {
                WEffectController controller = this.EffectControllerAt(index);
                var effectGuid = controller?.EffectGUID;
                // A missing controller or an empty GUID at any position ends the search with
                // int.MinValue, even if a later effect would match.
                if (string.IsNullOrEmpty(effectGuid))
                {
                    return int.MinValue;
                }
                // String equality is ordinal and case-sensitive, so a GUID that differs only in
                // letter case does not match.
                if (guid == effectGuid)
                {
                    return (int)index;
                }
            }

            return int.MinValue;
        }


        /// <summary>
        /// バイパスを取得する
        /// </summary>
        public bool GetBypass(string guid)
        {
            // Starting at false means an Invalid block type, a missing controller or a failed
            // parameter read all report not bypassed.
            bool isBypass = false;
            switch (this.EffectBlockType)
            {
                case VEMEffectBlockType.Master:
                case VEMEffectBlockType.Track:
                    // If no controller exists for the guid, the null-conditional chain yields null
                    // and the result falls back to false.
                    isBypass = this.EffectController(guid)?.Bypass ?? false;
                    break;
                case VEMEffectBlockType.Part:
                    {
                        // Part blocks keep bypass as a normalized parameter named "Bypass"; if
                        // this object is not a WPartEffectBlock, the cast gives null and the
                        // result stays false.
                        WPartEffectBlock pPartEffectBlock = this as WPartEffectBlock;
                        float value = 0;
                        if (pPartEffectBlock != null && pPartEffectBlock.EffectParameter(guid, WEffectBypass.Name, out value))
                        {
                            // The value is split at 0.5, e.g. 0.7 gives true and 0.3 gives false.
                            isBypass = WEffectBypass.ToBool(value);
                        }
                    }
                    break;
                default:
                    break;
            }
            return isBypass;
        }


        /// <summary>
        /// バイパスを設定する
        /// </summary>
        public bool SetBypass(string guid, bool isBypass)
        {
            bool success = false;
            switch (this.EffectBlockType)
            {
                case VEMEffectBlockType.Master:
                case VEMEffectBlockType.Track:
                    {
                        WEffectController controller = this.EffectController(guid);
                        if (controller != null)
                        {
                            // The controller's SetBypass result is not checked here, so success is
                            // reported as soon as a controller is found.
                            controller.SetBypass(isBypass);
                            success = true;
                        }
                    }
                    break;
                case VEMEffectBlockType.Part:
                    {
                        WPartEffectBlock pPartEffectBlock = this as WPartEffectBlock;
                        if (pPartEffectBlock != null)
                        {
                            // The bool is written as a normalized value: true becomes 1.0f and
                            // false becomes 0.0f.
                            success = pPartEffectBlock.SetEffectParameter(guid, WEffectBypass.Name, WEffectBypass.ToNormalized(isBypass));
                        }
                    }
                    break;
                default:
                    break;
            }
            return success;
        }


        /// <summary>
        /// エフェクトの直接編集可能なパラメータ名一覧を取得する。
        /// </summary>
        public string[] GetEditableParameterNames(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return null;
            }

            // The editable indexes come from a static lookup by GUID alone; the controller is
            // needed only afterwards to turn them into names.
            var indexes = WEffectController.GetEditableParameterIndexs(guid);
            // With null indexes the lifted comparison null > 0 is false, so false == false takes
            // the early return; a count of 0 returns null too, so callers never get an empty
            // array.
            if (indexes?.Count > 0 == false)
            {
                return null;
            }

            List<string> nameList = new List<string>();
            WEffectController controller = this.EffectController(guid);
            if (controller == null)
            {
                return null;
            }

            foreach(var index in indexes)
            {
                string name = controller.ParameterName((ulong)index);
                // All or nothing: one empty name discards the names gathered so far and the method
                // returns null.
                if (string.IsNullOrEmpty(name))
                {
                    return null;
                }
                nameList.Add(name);
            }
            // Names appear in the same order as the indexes returned by
            // GetEditableParameterIndexs.
            return nameList.ToArray();
        }


        /// <summary>
        /// パラメータ名をプレーンなインデックスに変換して取得する
        /// </summary>
        public int ToParameterIndex(string guid, string name)
        {
            // Returns int.MinValue when no controller exists for the guid; otherwise the
            // controller's own result is passed through.
            return this.EffectController(guid)?.ToParameterIndex(name) ?? int.MinValue;
        }


        /// <summary>
        /// パラメータ名、正規化された値をプレーンなインデックス、プレーンな値に変換して取得する
        /// </summary>
        public int ToPlain(string guid, string name, float valueNormalized)
        {
            if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(name))
            {
                // int.MinValue is the failure value, returned for a missing guid or name and for a
                // missing controller.
                return int.MinValue;
            }

            WEffectController controller = this.EffectController(guid);
            if (controller == null)
            {
                return int.MinValue;
            }

            int index = controller.ToParameterIndex(name);
            // Bypass (index -1) is converted here rather than by the controller: 0.5 gives 1 and
            // 0.49 gives 0; every other index goes to NormalizedParamToPlain.
            if (index == WEffectBypass.Index)
            {
                bool isBypass = WEffectBypass.ToBool(valueNormalized);
                return isBypass ? 1 : 0;
            }
            return controller.NormalizedParamToPlain((ulong)index, valueNormalized);
        }


        /// <summary>
        /// パラメータ名、プレーンな値をプレーンなインデックス、正規化された値に変換して取得する
        /// </summary>
        public float ToNormalized(string guid, string name, int valuePlain)
        {
            if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(name))
            {
                // float.MinValue is the failure value, returned for a missing guid or name and for
                // a missing controller.
                return float.MinValue;
            }

            WEffectController controller = this.EffectController(guid);
            if (controller == null)
            {
                return float.MinValue;
            }

            int index = controller.ToParameterIndex(name);
            if (index == WEffectBypass.Index)
            {
                // Any nonzero plain value counts as bypassed, e.g. 2 gives 1.0f and 0 gives 0.0f.
                return WEffectBypass.ToNormalized(valuePlain != 0);
            }
            return controller.PlainParamToNormalized((ulong)index, valuePlain);
        }


        /// <summary>
        /// パラメータ値（正規化されたパラメータ値）を取得する
        /// </summary>
        public float GetParameterValue(string guid, string name)
        {
            // Starting at float.MinValue means an Invalid block type, a missing controller or an
            // unknown name all return that value.
            float value = float.MinValue;
            switch (this.EffectBlockType)
            {
                case VEMEffectBlockType.Master:
                case VEMEffectBlockType.Track:
                    {
                        WEffectController controller = this.EffectController(guid);
                        if (controller != null)
                        {
                            int index = controller.ToParameterIndex(name);
                            // Bypass has index -1 and is read from the controller; int.MinValue
                            // marks an unknown name.
                            if (index == WEffectBypass.Index)
                            {
                                value = WEffectBypass.ToNormalized(controller.Bypass);
                            }
                            else if (index != int.MinValue)
                            {
                                value = controller.ParamNormalized((ulong)index);
                            }
                        }
                    }
                    break;
                case VEMEffectBlockType.Part:
                    {
                        WPartEffectBlock pPartEffectBlock = this as WPartEffectBlock;
                        // An out argument is always assigned by the callee, so on failure the
                        // value is reset to float.MinValue and is not whatever the call wrote.
                        if (pPartEffectBlock == null || !pPartEffectBlock.EffectParameter(guid, name, out value))
                        {
                            value = float.MinValue;
                        }
                    }
                    break;
            }
            return value;
        }


        /// <summary>
        /// パラメータ値（正規化されたパラメータ値）を設定する
        /// </summary>
        public bool SetParameterValue(string guid, string name, float value)
        {
            // An Invalid block type matches no case and returns false.
            bool success = false;
            switch (this.EffectBlockType)
            {
                case VEMEffectBlockType.Master:
                case VEMEffectBlockType.Track:
                    {
                        WEffectController controller = this.EffectController(guid);
                        if (controller == null)
                        {
                            // A missing controller returns false at once, without reaching the
                            // index lookup.
                            return false;
                        }
                        int index = controller.ToParameterIndex(name);
                        // Bypass has index -1 and is set on the controller. The index is not
                        // checked otherwise; an unknown name passes int.MinValue to native code as
                        // a large ulong.
                        if (index == WEffectBypass.Index)
                        {
                            controller.SetBypass(WEffectBypass.ToBool(value));
                            success = true;
                        }
                        else
                        {
                            success = controller.SetParamNormalized((ulong)index, value);
                        }
                    }
                    break;
                case VEMEffectBlockType.Part:
                    {
                        WPartEffectBlock pPartEffectBlock = this as WPartEffectBlock;
                        if (pPartEffectBlock == null)
                        {
                            return false;
                        }
                        // Part blocks are set by name, "Bypass" included, with no index conversion
                        // or bypass special case.
                        success = pPartEffectBlock.SetEffectParameter(guid, name, value);
                    }
                    break;
            }
            return success;
        }


        /// <summary>
        /// 同じC++のオブジェクトを指している場合に等しいとみなす
        /// </summary>
        public override bool Equals(object obj)
        {
            // 比較対象がnullならfalse返す
            if (obj == null)
                return false;

            // 型が違う場合はfalse返す
            WEffectBlock val = obj as WEffectBlock;
            if (val == null)
            {
                return false;
            }

            // Identity depends only on the native pointer, so two wrappers created separately for
            // the same block compare equal.
            return _cppObjPtr == val._cppObjPtr;
        }

        /// <summary>
        /// C++のオブジェクトのアドレスをIntとして返す（IntPtr.Sizeが4なら32bit、8なら64bit）
        /// </summary>
        public override int GetHashCode()
        {
            // In a 64-bit process the long is narrowed to int; in the default unchecked context
            // this keeps the low 32 bits, and wrappers that are equal under Equals still hash
            // equal.
            return (int)_cppObjPtr.ToInt64();
        }

        /// <summary>
        /// WEffectBlockオブジェクトから、C++のオブジェクトのアドレスを取得する
        /// </summary>
        public static explicit operator IntPtr(WEffectBlock obj)
        {
            // This reads the field directly, so passing a null obj throws NullReferenceException.
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Protected so that subclasses such as WPartEffectBlock use the same pointer; nothing in
        /// this class frees the native object.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;

        internal WEffectBlock(IntPtr pEffectBlock)
        {
            // Rejecting zero here means every instance built by this constructor holds a nonzero
            // pointer for the native calls.
            if (pEffectBlock == IntPtr.Zero)
            {
                // nullptr渡された
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pEffectBlock;
        }

        /// <summary>
        /// コピーコンストラクタ、基本クラスの生成時しか呼び出されない
        /// </summary>
        /// <param name="effectBlock">コピー元インスタンス</param>
        protected WEffectBlock(WEffectBlock effectBlock)
        {
            if (effectBlock == null)
            {
                // nullptr渡された
                throw new ArgumentNullException("オブジェクトがnull");
            }
            // The new wrapper shares the source's native object, so the two compare equal, and the
            // Part branches above can cast this to the subclass.
            _cppObjPtr = effectBlock._cppObjPtr;
        }

        /// <summary>
        /// エフェクトブロックのパラメータ情報
        /// </summary>
        public struct VEMParameterInfo
        {
            // プレーンなインデックス
            public int Index;

            // パラメータ名
            public string Name;

            // 正規化された値
            public float ValueNormalized;
        }
    }
}
