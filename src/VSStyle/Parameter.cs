/*
 * Wraps one parameter object that lives in the native "vsstyle" library, keeping only its handle.
 * Every property read calls a Cdecl export with that handle and converts the result: text is read
 * as UTF-16 strings, and handles to the parent effect or the next and previous parameters become
 * new wrappers. A zero handle from native code marks the end of a chain and is turned into null,
 * so callers can walk parameters with Next or Prev until they get null. The handle is set once, in
 * a constructor, and this class never releases it.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle {
    /// <summary>
    /// VSStyle Parameterクラス
    /// </summary>
    public class Parameter {

        #region インポート

        /// <summary>
        /// Every import takes the handle held in _cppObjPtr. The IntPtrs returned by name and
        /// valueString are read as null-terminated UTF-16 text. Those returned by parent, next and
        /// prev are treated as handles to wrap.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSStyleEffectParameterType Parameter_type(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Parameter_name(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Parameter_valueInt(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern float Parameter_valueFloat(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Parameter_valueString(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Parameter_parent(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Parameter_next(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Parameter_prev(IntPtr parameterHandle);

        #endregion


        #region メタ

        /// <summary>
        /// Hands out the raw handle so that other wrappers can pass it to native calls. A null
        /// argument raises NullReferenceException because obj is dereferenced.
        /// </summary>
        public static explicit operator IntPtr ( Parameter obj )
        {
            return obj._cppObjPtr;
        }
        /// <summary>
        /// The native handle. It is assigned only in the constructors and never freed, since this
        /// class has no finalizer and no Dispose.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;
        #endregion



        #region メンバ変数

        /// <summary>
        /// 指定したC++オブジェクトをラップしたオブジェクトを生成する
        /// </summary>
        /// <param name="pParameter">Parameterオブジェクトへのポインタ</param>
        internal Parameter( IntPtr pParameter ) {
            // IntPtr.Zero is rejected so that every instance holds a non-zero handle. This is why
            // Next, Prev and Parent test for zero themselves before constructing a wrapper.
            if ( pParameter == IntPtr.Zero ) {
                throw new ArgumentException( "アンマネージオブジェクトではない" );
            }
            this._cppObjPtr = pParameter;
        }

        /// <summary>
        /// 指定したParameterオブジェクトをラップしたオブジェクトを生成する
        /// </summary>
        /// <param name="parameter">Parameterオブジェクト</param>
        protected Parameter( Parameter parameter ) {
            if ( parameter == null ) {
                throw new ArgumentNullException( "オブジェクトがnull" );
            }
            // Copies the handle rather than the native object, so both wrappers address the same
            // native parameter.
            this._cppObjPtr = parameter._cppObjPtr;
        }
        #endregion


		/// <summary>
		/// パラメータの名前を取得する
		/// </summary>
        public string Name {
            get {
                // Marshal.PtrToStringUni returns null when it is given a zero pointer, so a
                // missing name comes back as null.
                return Marshal.PtrToStringUni( Parameter_name( this._cppObjPtr ) );
            }
            protected set {}
        }
 
		/// <summary>
		/// パラメータの親のエフェクトを取得する
		/// </summary>
        public Effect Parent {
            get {
                IntPtr ptr = Parameter_parent( this._cppObjPtr );
                // A zero handle means there is no parent effect. The property returns null here,
                // because building a wrapper around zero would throw.
                return ( ptr == IntPtr.Zero ) ? null : new Effect( ptr );
            }
        }
 
		/// <summary>
		/// 次のパラメータを取得する
		/// </summary>
        public Parameter Next {
            get {
                // Each read asks native code again and builds a fresh wrapper. Two reads of the
                // same neighbour therefore give two distinct objects that hold one handle.
                IntPtr ptr = Parameter_next( this._cppObjPtr );
                return ( ptr == IntPtr.Zero ) ? null : new Parameter( ptr );
            }
        }
 
		/// <summary>
		/// 前のパラメータを取得する
		/// </summary>
        public Parameter Prev {
            get {
                IntPtr ptr = Parameter_prev( this._cppObjPtr );
                return ( ptr == IntPtr.Zero ) ? null : new Parameter( ptr );
            }
        }
 
		/// <summary>
		/// パラメータの種類を取得する
		/// </summary>
        public VSStyleEffectParameterType Type {
            get {
                // Callers can check this before choosing among ValueInt, ValueFloat and
                // ValueString, because those getters do not check the type themselves.
                return Parameter_type( this._cppObjPtr );
            }
        }
 
		/// <summary>
		/// 整数のパラメータの値を取得する
		/// </summary>
        public int ValueInt {
            get {
                return Parameter_valueInt( this._cppObjPtr );
            }
            protected set {}
        }
 
		/// <summary>
		/// 単精度浮動小数点数のパラメータの値を取得する
		/// </summary>
        public float ValueFloat {
            get {
                return Parameter_valueFloat( this._cppObjPtr );
            }
            protected set {}
        }
 
		/// <summary>
		/// スタティック文字列のパラメータの値を取得する
		/// </summary>
        public string ValueString {
            get {
                // Like Name, this yields null if the native call returns a zero pointer.
                return Marshal.PtrToStringUni( Parameter_valueString( this._cppObjPtr ) );
            }
            protected set {}
        }

    }
}
