/*
 * Base wrapper around an Effect object held by the native vsstyle library. It stores only the
 * native pointer and sends each property and the HasParameter and Parameter methods to a Cdecl
 * export, turning the results into managed values or new wrapper objects. AudioEffect and
 * MidiEffect derive from it, reuse the protected pointer and add Next and Prev. No native call
 * here frees the object, so a wrapper stays usable only while the native side keeps the effect
 * alive. The explicit IntPtr conversion is how other wrappers pass this object back into native
 * calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    /// <summary>
    /// Effect情報を表現するクラス。
    /// 
    /// </summary>
    public class Effect
    {
        #region フィールド
        
        /// <summary>
        /// ポインタの値はprotectedにする。
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;
        #endregion


        #region 明示的変換
        /// <summary>
        /// [Effect] -> [IntPtr]への明示的変換
        /// </summary>
        /// <param name="obj">変換元のEffect</param>
        public static explicit operator IntPtr(Effect obj)
        {
            // Hands out the raw pointer without copying or releasing anything. Because no null
            // check comes first, a null obj throws NullReferenceException.
            return obj._cppObjPtr;
        }

        #endregion


        #region コンストラクタ & デストラクタ

        /// <summary>
        /// ポインタを取得して、インスタンスを作成します。
        /// 高速化の為に、constな参照を作成するメソッドなしで、内部から呼ばれます。
        /// </summary>
        /// <param name="pEffect">Effectへのポインタ</param>
        internal Effect(IntPtr pEffect)
        {
            // Zero is refused here so that a wrapper built from a raw pointer never carries
            // IntPtr.Zero into native calls. Getters such as AudioEffect.Next test for zero first
            // so they can return null instead of throwing.
            if (pEffect == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            _cppObjPtr = pEffect;
        }

        /// <summary>
        /// constな参照を作成します。
        /// 子クラスのコンストラクタで内部呼び出しされることのみを想定しています。
        /// </summary>
        /// <param name="effect">参照したいEffect情報</param>
        protected Effect(Effect effect)
        {
            if (effect == null)
            {
                throw new ArgumentNullException("オブジェクトがnull");
            }

            // Only the pointer is copied, so both wrappers refer to the same native effect and no
            // native call is made.
            this._cppObjPtr = effect._cppObjPtr;
        }
        #endregion


        #region プロパティ

        /// <summary>
        /// Effectのタイプ情報を返す。
        /// </summary>
        public VSStyleEffectType Type
        {
            get
            {
                // The enum comes back by value from the native call, so no conversion is needed.
                return Effect_type(this._cppObjPtr);
            }
        }


        /// <summary>
        /// AudioEffectに固有の文字列を返す。
        /// </summary>
        public string Id
        {
            get
            {
                var preStr = Effect_id(this._cppObjPtr);
                // PtrToStringUni reads UTF-16 up to the terminating null and copies it into a new
                // managed string, so the result does not depend on the native buffer afterwards. A
                // zero pointer gives null.
                return Marshal.PtrToStringUni(preStr);

            }
        }


        /// <summary>
        /// パラメーター数を返す。
        /// </summary>
        public UInt64 NumParameter
        {
            get
            {
                var tmp = Effect_numParameter(this._cppObjPtr);
                // UIntPtr follows the process's pointer width. In a 32-bit process it holds a
                // 32-bit size_t, which is read with ToUInt32 and widened to UInt64, so a native
                // count of 7 returns 7 in either case.
                if(UIntPtr.Size == 4)
                {
                    return tmp.ToUInt32();
                }

                return tmp.ToUInt64();
            }
        }


        /// <summary>
        /// 親のStyleを取得する。
        /// </summary>
        public Style Parent
        {
            get
            {
                var tmpPtr = Effect_parent(this._cppObjPtr);
                // A zero pointer means there is no parent Style, so the getter returns null rather
                // than a wrapper.
                if (tmpPtr != IntPtr.Zero)
                {
                    return new Style(tmpPtr);
                }

                return null;
            }
        }
        #endregion


        #region アンマネージ呼び出し

        /// <summary>
        /// Effectのタイプを表すVSStyleEffectType型の列挙子を返します。
        /// </summary>
        /// <param name="effectHandle">Effect型オブジェクトへのポインタ</param>
        /// <returns>VSStyleEffectType型の列挙子</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern VSStyleEffectType Effect_type(IntPtr effectHandle);

        /// <summary>
        /// Effectに固有の文字列へのポインタを返します。
        /// </summary>
        /// <param name="effectHandle">Effect型オブジェクトへのポインタ</param>
        /// <returns>文字列へのポインタ</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Effect_id(IntPtr effectHandle);

        /// <summary>
        /// Effectが持つparameter数を返します。
        /// </summary>
        /// <param name="effectHandle">Effect型オブジェクトへのポインタ</param>
        /// <returns>対象のEffect情報が持つparameter数</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern UIntPtr Effect_numParameter(IntPtr effectHandle);

        /// <summary>
        /// Effectが指定したParameter情報を持っているかを返します。
        /// </summary>
        /// <param name="effectHandle">Effect型オブジェクトへのポインタ</param>
        /// <param name="parameterHandle">Parameter型オブジェクトへのポインタ</param>
        /// <returns>対象のEffectが指定したParameter情報をもっていたときtrue</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        static extern bool Effect_hasParameter(IntPtr effectHandle, IntPtr parameterHandle);

        /// <summary>
        /// 親のStyleのポインタを返す。
        /// </summary>
        /// <param name="effectHandle">Effect型オブジェクトへのポインタ</param>
        /// <returns>親のStyleへのポインタ</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Effect_parent(IntPtr effectHandle);

        /// <summary>
        /// Parameter型オブジェクトへのポインタを返します。
        /// </summary>
        /// <param name="effectHandle">Effect型オブジェクトへのポインタ</param>
        /// <param name="size_t_index">欲しいParameter情報の番号</param>
        /// <returns>Parameter情報へのポインタ</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Effect_parameter(IntPtr effectHandle, UIntPtr size_t_index);
        #endregion

        #region 明示的参照受け渡しメソッド

        /// <summary>
        /// 指定したParameter情報を持っているかを返す。
        /// </summary>
        /// <param name="parameter">確認したいParameter情報</param>
        /// <returns>持っていたときtrue</returns>
        public bool HasParameter(Parameter parameter)
        {
            // The Parameter is converted to its native pointer. The U1 marshalling on
            // Effect_hasParameter reads the result as a one-byte bool rather than a four-byte
            // Win32 BOOL.
            return Effect_hasParameter(_cppObjPtr, (IntPtr)parameter);
        }

        /// <summary>
        /// 保持しているparameter情報を取得する。
        /// </summary>
        /// <param name="index">欲しいParameter情報の番号</param>
        /// <returns>Parameter情報</returns>
        public Parameter Parameter(UInt64 index)
        {
            // The index is converted to UIntPtr to match the native size_t argument. The returned
            // pointer goes straight to the Parameter constructor, with no zero test in this
            // method.
            return new Parameter(Effect_parameter(_cppObjPtr, (UIntPtr)index));
        }

        #endregion
    }
}
