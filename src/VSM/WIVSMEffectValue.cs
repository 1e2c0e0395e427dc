/*
 * Wraps one native effect value, a named entry with a type that belongs to an audio or MIDI
 * effect, and reads or writes it through vsm library exports keyed by the held pointer. Strings
 * come back as pointers and are copied into managed strings as UTF-16. The typed setters pass
 * values straight to native code and discard the bool it returns.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// エフェクトの値クラス
    /// </summary>
    public class WIVSMEffectValue
    {
        /// <summary>
        /// Each import takes the native value pointer first; bool results are marshalled as one
        /// byte through U1.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern VSMResult VIS_VSM_WIVSMEffectValue_lastError(System.IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VIS_VSM_WIVSMEffectValue_parent(System.IntPtr cppobjptr, out VSMEffectType type);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VIS_VSM_WIVSMEffectValue_name(System.IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern VSMEffectValueType VIS_VSM_WIVSMEffectValue_type(System.IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern int VIS_VSM_WIVSMEffectValue_rawInt(System.IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern float VIS_VSM_WIVSMEffectValue_rawFloat(System.IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VIS_VSM_WIVSMEffectValue_rawString(System.IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMEffectValue_setInt(System.IntPtr cppobjptr, Int32 value);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMEffectValue_setFloat(System.IntPtr cppobjptr, float value);
        /// <summary>
        /// The new string crosses as null-terminated UTF-16 because of the LPWStr marshalling.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMEffectValue_setString(System.IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string value);

        /// <summary>
        /// ポインタ初期化
        /// </summary>
        protected System.IntPtr _cppObjPtr = System.IntPtr.Zero;

        // このクラスはVSMライブラリ内でインスタンスが作成されるので外部から作成しない
        internal WIVSMEffectValue(System.IntPtr pEffectValue)
        {
            // A zero pointer is rejected, so each constructed value wraps a non-zero native
            // pointer; the constructor is internal, so instances come only from code in this
            // assembly.
            if (pEffectValue == default(System.IntPtr))
            {
                throw new System.ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pEffectValue;
        }

        /// <summary>
        /// 直前の処理結果を取得
        /// </summary>
        public VSMResult LastError
        {
            get { return VIS_VSM_WIVSMEffectValue_lastError(_cppObjPtr); }
        }

        /// <summary>
        /// このオブジェクトを管理しているVSMObjectを取得
        /// </summary>
        public WIVSMEffect Parent
        {
            get
            {
                VSMEffectType type;
                // The out type picks the wrapper class, and a zero pointer gives null; a type
                // other than Audio or Midi also gives null.
                System.IntPtr ptr = VIS_VSM_WIVSMEffectValue_parent(_cppObjPtr, out type);
                switch (type)
                {
                    case VSMEffectType.Audio: return (ptr != System.IntPtr.Zero) ? new WIVSMAudioEffect(ptr) : null;
                    case VSMEffectType.Midi: return (ptr != System.IntPtr.Zero) ? new WIVSMMidiEffect(ptr) : null;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// エフェクト値の名前
        /// </summary>
        public string Name
        {
            // PtrToStringUni copies native UTF-16 characters up to the terminator and returns null
            // for a zero pointer, which GetEffectDefaultLyric then treats as an empty name.
            get { return Marshal.PtrToStringUni(VIS_VSM_WIVSMEffectValue_name(_cppObjPtr)); }
        }

        /// <summary>
        /// エフェクトの型
        /// </summary>
        public VSMEffectValueType Type
        {
            // GetEffectDefaultLyric checks this is String before reading RawString.
            get { return VIS_VSM_WIVSMEffectValue_type(_cppObjPtr); }
        }

        /// <summary>
        /// intの値
        /// </summary>
        public Int32 RawInt
        {
            get { return VIS_VSM_WIVSMEffectValue_rawInt(_cppObjPtr); }
            // The native bool result is dropped, so the setter itself never reports whether the
            // write succeeded.
            set { VIS_VSM_WIVSMEffectValue_setInt(_cppObjPtr, value); }
        }

        /// <summary>
        /// floatの値
        /// </summary>
        public float RawFloat
        {
            get { return VIS_VSM_WIVSMEffectValue_rawFloat(_cppObjPtr); }
            // As with RawInt, the result of the native call is not returned to the caller.
            set { VIS_VSM_WIVSMEffectValue_setFloat(_cppObjPtr, value); }
        }

        /// <summary>
        /// 文字列
        /// </summary>
        public string RawString
        {
            // A zero pointer from native code yields null rather than an empty string.
            get { return Marshal.PtrToStringUni(VIS_VSM_WIVSMEffectValue_rawString(_cppObjPtr)); }
            // A null value is marshalled as a null pointer, and the native success flag is
            // discarded.
            set { VIS_VSM_WIVSMEffectValue_setString(_cppObjPtr, value); }
        }
    }
}
