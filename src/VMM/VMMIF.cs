/*
 * Creates media managers and wraps the vmm library's effect parameters and effects, each wrapper
 * holding one native pointer that its members pass to native calls. CreateMediaManager is the
 * entry point: it builds the native manager and returns a MediaManager, or null on any failure.
 * EffectParameterBase is the read side. MutableEffect, MutableEffectParameter, MutableAudioEffect
 * and MutableMidiEffect are the editable side; their members add, move, set or remove native items
 * and report success as a bool or a null wrapper. Parent properties walk upward by wrapping the
 * pointer the native side returns, and copy constructors make a second wrapper over the same
 * native pointer.
 */
namespace Ralleria.VOCALOID.VMM
{
    using System;
    using System.Runtime.InteropServices;

    public static class MediaManagerIF
    {
        // extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_CreateManager([In][MarshalAs(UnmanagedType.LPWStr)]String appID,
                                                           [In][MarshalAs(UnmanagedType.LPWStr)]String systemClipDirPath,
                                                           [In][MarshalAs(UnmanagedType.LPWStr)]String userClipDirPath,
                                                           ref VMMError result);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_HasManager(IntPtr manager);

        /// <summary>
        /// MediaManagerを生成する
        /// </summary>
        /// <param name="appID">本インスタンスからVSQファイルを操作する使用アプリケーションを識別するID</param>
        /// <param name="systemClipDirPath">本インスタンスが使用するシステムクリップファイルディレクトリのパス</param>
        /// <param name="userClipDirPath">本インスタンスが使用するユーザクリップファイルディレクトリのパス</param>
        /// <param name="result">処理結果</param>
        /// <returns>MediaManager</returns>
        public static MediaManager CreateMediaManager(
                string appID,
                string systemClipDirPath,
                string userClipDirPath,
                ref VMMError result)
        {
            try
            {
                // On every path where this call returns, the native status has been written
                // through result by reference. The caller's variable therefore holds that status
                // even when null is returned.
                IntPtr pManager = VIS_VMM_CreateManager(appID, systemClipDirPath, userClipDirPath, ref result);
                // A zero pointer makes this constructor throw ArgumentException, which the catch
                // below turns into a null return.
                MediaManager manager = new MediaManager(pManager);
                
                // Only the zero value, default(VMMError), counts as success; any other status
                // returns null. The wrapper built above is then left to its finalizer, which
                // passes its pointer to the native destroy call.
                return default(VMMError) != result ? null : manager;
            }
            catch
            {
                // Every exception becomes null, including a failed library load and the
                // zero-pointer ArgumentException. result keeps whatever value it held when the
                // exception was raised.
                return null;
            }
        }

        /// <summary>
        /// MediaManagerを生成されているかどうか
        /// </summary>
        /// <param name="manager">マネージャ</param>
        /// <returns>MediaManagerを保持しているかどうか</returns>
        public static bool HasMediaManager(MediaManager manager)
        {
            // A null wrapper answers false without any native call. Otherwise the native side is
            // asked whether it holds this manager's pointer.
            if (manager == null)
            {
                return false;
            }
            return VIS_VMM_HasManager((IntPtr)manager);
        }
    }

    /// <summary>
    /// エフェクトパラメータ基底クラス
    /// </summary>
    public class EffectParameterBase
    {
        #region extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_EffectParameterBase_name(IntPtr effect);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VMMEffectParameterType VIS_VMM_EffectParameterBase_type(IntPtr effect);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_EffectParameterBase_valueInt32(IntPtr effect, out Int32 value);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_EffectParameterBase_valueFloat(IntPtr effect, out Single value);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_EffectParameterBase_valueString(IntPtr effect);
        #endregion

        /// <summary>
        /// Hands out the native pointer so sibling wrappers can pass this parameter to native calls
        /// such as MutableEffect.HasParameter.
        /// </summary>
        public static explicit operator IntPtr(EffectParameterBase obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Protected so derived wrappers can reuse it. The class declares no finalizer or Dispose,
        /// so dropping a wrapper does not release the native object.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;

        internal EffectParameterBase(IntPtr pEffectParameter)
        {
            // Refuses a zero pointer, so every wrapper built this way starts with a native object.
            // Callers such as GetParameter and AddParameter check for zero first and return null
            // instead.
            if (pEffectParameter == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pEffectParameter;
        }

        /// <summary>
        /// Copies only the pointer. The new wrapper and its source refer to the same native
        /// parameter, so a change made through either is seen through both.
        /// </summary>
        protected EffectParameterBase(EffectParameterBase effectParameter)
        {
            if (effectParameter == null)
            {
                throw new ArgumentNullException("オブジェクトがnull");
            }
            this._cppObjPtr = effectParameter._cppObjPtr;
        }

        // 名前
        public String Name
        {
            get
            {
                return Marshal.PtrToStringUni(VIS_VMM_EffectParameterBase_name(_cppObjPtr));
            }
        }
        // 型
        public VMMEffectParameterType Type
        {
            get
            {
                return VIS_VMM_EffectParameterBase_type(_cppObjPtr);
            }
        }
        // 値
        public Int32 ValueInt
        {
            get
            {
                Int32 value = 0;
                // A failed native read returns 0, so the result alone cannot tell a stored 0 from
                // a failure.
                if (!VIS_VMM_EffectParameterBase_valueInt32(_cppObjPtr, out value))
                {
                    return 0;
                }
                return value;
            }
        }
        public Single ValueFloat
        {
            get
            {
                Single value = 0;
                // Same rule as ValueInt: a failed read gives 0f, indistinguishable from a stored
                // zero.
                if (!VIS_VMM_EffectParameterBase_valueFloat(_cppObjPtr, out value))
                {
                    return 0f;
                }
                return (float)value;
            }
        }
        public String ValueString
        {
            get
            {
                // Null when the native side returns a zero pointer, because PtrToStringUni gives
                // null for IntPtr.Zero.
                return Marshal.PtrToStringUni(VIS_VMM_EffectParameterBase_valueString(_cppObjPtr));
            }
        }
    }

    /// <summary>
    /// MIDIパートや下属のコントローラ向けエフェクト
    /// </summary>
    public class MidiEffect : Effect
    {
        #region extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiEffect_parent(IntPtr effect);
        #endregion

        /// <summary>
        /// Internal, so only code in this assembly wraps raw pointers. Public callers can only copy
        /// an existing MidiEffect.
        /// </summary>
        internal MidiEffect(IntPtr pEffect)
            : base(pEffect)
        {
        }

        public MidiEffect(MidiEffect effect)
            : base(effect)
        {
        }

        public MidiPart Parent
        {
            get
            {
                // Each read asks the native side again and builds a new MidiPart, so two reads
                // give different wrapper objects. A zero pointer means no parent and yields null.
                IntPtr pMidiPart = VIS_VMM_MidiEffect_parent(_cppObjPtr);
                if (IntPtr.Zero == pMidiPart)
                {
                    return null;
                }
                return new MidiPart(pMidiPart);
            }
        }
    }

    /// <summary>
    /// パート向け編集可能エフェクト
    /// </summary>
    public class MutableAudioEffect : MutableEffect
    {
        // extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableAudioEffect_parent(IntPtr mutableAudioEffect);

        internal MutableAudioEffect(IntPtr pMutableAudioEffect)
            : base(pMutableAudioEffect)
        {
        }

        public MutableAudioEffect(MutableAudioEffect mutableAudioEffect)
            : base(mutableAudioEffect)
        {
        }

        public PartBase Parent
        {
            get
            {
                // Here the parent comes back as a PartBase wrapper built directly on the returned
                // pointer, not as a MidiPart.
                IntPtr partBase = VIS_VMM_MutableAudioEffect_parent(_cppObjPtr);
                if (IntPtr.Zero == partBase)
                {
                    return null;
                }
                return new PartBase(partBase);
            }
        }
    }

    /// <summary>
    /// MIDIパートや下属のコントローラ向け編集可能エフェクト
    /// </summary>
    public class MutableMidiEffect : MutableEffect
    {
        #region extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableMidiEffect_parent(IntPtr mutableMidiEffect);
        #endregion

        internal MutableMidiEffect(IntPtr pMutableMidiEffect)
            : base(pMutableMidiEffect)
        {
        }

        public MutableMidiEffect(MutableMidiEffect mutableMidiEffect)
            : base(mutableMidiEffect)
        {
        }

        public MidiPart Parent
        {
            get
            {
                // A zero pointer means no parent and yields null rather than a wrapper; otherwise
                // a new MidiPart is built on each read.
                IntPtr pMidiPart = VIS_VMM_MutableMidiEffect_parent(_cppObjPtr);
                if (IntPtr.Zero == pMidiPart)
                {
                    return null;
                }
                return new MidiPart(pMidiPart);
            }
        }
    }

    /// <summary>
    /// 編集可能エフェクトパラメータ
    /// </summary>
    public class MutableEffectParameter : EffectParameterBase
    {
        #region extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableEffectParameter_parent(IntPtr mutableEffectParameter);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableEffectParameter_remove(IntPtr mutableEffectParameter);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableEffectParameter_setValueInt32(IntPtr mutableEffectParameter, Int32 value);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableEffectParameter_setValueFloat(IntPtr mutableEffectParameter, Single value);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableEffectParameter_setValueString(IntPtr mutableEffectParameter, [In][MarshalAs(UnmanagedType.LPWStr)]String value);
        #endregion

        internal MutableEffectParameter(IntPtr pMutableEffectParameter)
            : base(pMutableEffectParameter)
        {
        }

        public MutableEffectParameter(MutableEffectParameter mutableEffectParameter)
            : base(mutableEffectParameter)
        {
        }

        /// <summary>
        /// 編集可能エフェクトパラメータの親
        /// </summary>
        public MutableEffect Parent
        {
            get
            {
                // Wraps the returned pointer in a new MutableEffect on each read. A zero pointer
                // gives null.
                IntPtr pMutableEffect = VIS_VMM_MutableEffectParameter_parent(_cppObjPtr);
                if (IntPtr.Zero == pMutableEffect)
                {
                    return null;
                }
                return new MutableEffect(pMutableEffect);
            }
        }

        /// <summary>
        /// 編集可能エフェクトパラメータの削除
        /// </summary>
        public bool Remove
        {
            // Reading this property performs the native removal, so any evaluation of it removes
            // the parameter, including one by a debugger watch. The value is the native success
            // flag.
            get
            {
                return VIS_VMM_MutableEffectParameter_remove(_cppObjPtr);
            }
        }

        // 値
        public bool SetValueInt(Int32 value)
        {
            // Returns the native success flag. The wrapper caches nothing, so the next ValueInt
            // read goes to the native side and shows the stored value.
            return VIS_VMM_MutableEffectParameter_setValueInt32(_cppObjPtr, value);
        }

        public bool SetValueFloat(Single value)
        {
            return VIS_VMM_MutableEffectParameter_setValueFloat(_cppObjPtr, value);
        }

        public bool SetValueString(String value)
        {
            // The string is marshalled as a null-terminated UTF-16 buffer that exists only for the
            // duration of the call.
            return VIS_VMM_MutableEffectParameter_setValueString(_cppObjPtr, value);
        }
    }

    /// <summary>
    /// 編集可能エフェクト
    /// </summary>
    public class MutableEffect : EffectBase
    {
        #region extern
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableEffect_parameter(IntPtr mutableEffect, UIntPtr index);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableEffect_hasParameter(IntPtr mutableEffect, IntPtr effectParameter);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableEffect_addParameter(IntPtr mutableEffect, [In][MarshalAs(UnmanagedType.LPWStr)]String name);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableEffect_remove(IntPtr mutableEffect);
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableEffect_move(IntPtr mutableEffect, UIntPtr index);
        #endregion

        internal MutableEffect(IntPtr pMutableEffect)
            : base(pMutableEffect)
        {
        }

        public MutableEffect(MutableEffect mutableEffect)
            : base(mutableEffect)
        {
        }

        /// <summary>
        /// 編集可能エフェクトの削除
        /// </summary>
        public bool Remove
        {
            get
            {
                // As with MutableEffectParameter.Remove, merely reading this getter triggers the
                // native removal and returns its success flag.
                return VIS_VMM_MutableEffect_remove(_cppObjPtr);
            }
        }

        /// <summary>
        /// エフェクトパラメータの取得
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>エフェクトパラメータ</returns>
        public MutableEffectParameter GetParameter(ulong index)
        {
            // The index is narrowed to UIntPtr, which throws OverflowException in a 32-bit process
            // for values above uint.MaxValue. Whenever the native side answers with a zero
            // pointer, null is returned instead of a wrapper.
            IntPtr pMutableEffectParameter = VIS_VMM_MutableEffect_parameter(_cppObjPtr, (UIntPtr)index);
            if (IntPtr.Zero == pMutableEffectParameter)
            {
                return null;
            }
            return new MutableEffectParameter(pMutableEffectParameter);
        }
        /// <summary>
        /// エフェクトパラメータを保持しているかどうか
        /// </summary>
        /// <param name="mutableEffectParameter">編集可能エフェクトパラメータ</param>
        /// <returns></returns>
        public bool HasParameter(MutableEffectParameter mutableEffectParameter)
        {
            // Membership is checked by native pointer, so a wrapper made with the copy constructor
            // counts as held whenever its source does.
            return VIS_VMM_MutableEffect_hasParameter(_cppObjPtr, (IntPtr)mutableEffectParameter);
        }
        /// <summary>
        /// エフェクトパラメータの追加
        /// <para>任意のタイミングで新しいEffectParameterを追加できます</para>
        /// </summary>
        /// <param name="name">エフェクトパラメータ名</param>
        /// <returns>新しいEffectParameter</returns>
        public MutableEffectParameter AddParameter(String name)
        {
            // A zero result means no parameter was added, and null is returned. Otherwise the new
            // wrapper can receive a value through SetValueInt, SetValueFloat or SetValueString.
            IntPtr pMutableEffectParameter = VIS_VMM_MutableEffect_addParameter(_cppObjPtr, name);
            if (IntPtr.Zero == pMutableEffectParameter)
            {
                return null;
            }
            return new MutableEffectParameter(pMutableEffectParameter);
        }

        /// <summary>
        /// エフェクトパラメータ移動
        /// </summary>
        /// <param name="index">この位置に 移動します</param>
        /// <returns>trueなら移動成功</returns>
        public bool Move(ulong index) {
            // Sends this effect's pointer and the target index, narrowed like GetParameter's. true
            // means the native move reported success.
            return VIS_VMM_MutableEffect_move(_cppObjPtr, (UIntPtr)index);
        }
    }
}
