/*
 * Base wrapper for an editable effect in the native vsstyle library. It keeps one protected
 * pointer, shared by MutableAudioEffect and MutableMidiEffect, and sends reads and edits to Cdecl
 * exports. Parameters are fetched by index or created by name, and each result is wrapped in a new
 * MutableParameter. Move passes an index to the native side and reports back its bool result. No
 * native destroy function is called by this class.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    /// <summary>
    /// VOCALOID BOXのEffect情報。
    /// 取得できるパラメーターは制限されます。
    /// </summary>
    public class MutableEffect
    {
        /// <summary>
        /// ポインタの値はprotectedにする。
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;


        #region 明示的変換
        /// <summary>
        /// [MutableEffect] -> [IntPtr]への明示的変換
        /// </summary>
        /// <param name="obj">変換元のMutableEffect</param>
        public static explicit operator IntPtr(MutableEffect obj)
        {
            // Returns the stored pointer as it is; a null obj throws NullReferenceException.
            return obj._cppObjPtr;
        }

        #endregion


        #region コンストラクタ & デストラクタ


        /// <summary>
        /// MutableEffectへのポインタを渡す。
        /// 高速化の為constな参照生成メソッドなしで使用することが前提。
        /// </summary>
        internal MutableEffect(IntPtr pMutagleEffect)
        {
            // Rejecting zero means a wrapper built from a raw pointer never passes IntPtr.Zero to
            // native calls. This is why the subclasses' Next and Prev getters test for zero before
            // constructing.
            if (pMutagleEffect == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            _cppObjPtr = pMutagleEffect;
        }


        /// <summary>
        /// constな参照を作成します。
        /// 子クラスのコンストラクタで内部呼び出しされることのみを想定しています。
        /// </summary>
        /// <param name="mutableEffect">参照したいEffect情報</param>
        protected MutableEffect(MutableEffect mutableEffect)
        {
            if (mutableEffect == null)
            {
                throw new ArgumentNullException("オブジェクトがnull");
            }

            // Copies just the pointer, so both wrappers name the same native effect.
            this._cppObjPtr = mutableEffect._cppObjPtr;
        }

        #endregion


        #region プロパティ
        /// <summary>
        /// MutableStyleをとる。
        /// </summary>
        public MutableStyle Parent
        {
            get
            {
                var tmpPtr = MutableEffect_parent(_cppObjPtr);
                // A zero pointer means there is no parent, so the getter returns null.
                if(tmpPtr != IntPtr.Zero)
                {
                    return new MutableStyle(tmpPtr);
                }

                return null;
            }
        }
        #endregion

        #region アンマネージ呼び出し

        /// <summary>
        /// MutableEffect型オブジェクトを破棄します。
        /// </summary>
        /// <param name="mutableEffectHandle">MutableEffect型オブジェクトへのポインタ</param>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern void MutableEffect_destroy(IntPtr mutableEffectHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MutableEffect_parent(IntPtr mutableEffectHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MutableEffect_parameter(IntPtr mutableEffectHandle,UIntPtr size_t_index);

        /// <summary>
        /// U1 reads the native result as a one-byte bool.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool MutableEffect_move(IntPtr mutableEffectHandle,UIntPtr size_t_index);

        /// <summary>
        /// The name is marshalled as a null-terminated UTF-16 string for the duration of the call.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MutableEffect_addParameter(IntPtr mutableEffectHandle,[In, MarshalAs(UnmanagedType.LPWStr)] string name);
        #endregion


        /// <summary>
        /// 保持しているparameter情報を取得する。
        /// </summary>
        public MutableParameter Parameter(UInt64 index)
        {
            // The index is converted to UIntPtr to match the native size_t argument. The returned
            // pointer is wrapped without a zero test here.
            return new MutableParameter(MutableEffect_parameter(_cppObjPtr, (UIntPtr)index));
        }

        /// <summary>
        /// 保存されている情報の順番を指定の物に変更する。
        /// </summary>
        public bool Move(UInt64 index)
        {
            // Returns the native bool unchanged; this method adds no check on index.
            return MutableEffect_move(_cppObjPtr,(UIntPtr)index);
        }

        /// <summary>
        /// Parameterを新規で追加します。
        /// </summary>
        public MutableParameter AddParameter (string name)
        {
            return new MutableParameter(MutableEffect_addParameter(_cppObjPtr,name));
        }

    }
}
