/*
 * Wraps a native audio-effect handle whose field comes from the WIVSMEffect base class, and lets
 * callers walk a chain of effects. Next and Prev ask the native side for the neighbouring effect
 * and wrap it in a new instance, or return null at either end. Because each step makes a new
 * wrapper, Equals and GetHashCode compare only the native pointer, so two wrappers of the same
 * effect count as equal. Construction from a raw pointer is internal, while the public copy
 * constructor passes another wrapper on to the base.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// エフェクトのデータを扱うクラス 2013/07/11
    /// </summary>
    public class WIVSMAudioEffect : WIVSMEffect
    {
        /// <summary>
        /// Native entry points for this effect type; each one takes the effect handle as its first
        /// argument.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSMResult VIS_VSM_WIVSMAudioEffect_lastError(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioEffect_id(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMAudioEffect_numValue(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioEffect_valueByIndex(IntPtr cppobjptr, UIntPtr size_t_index);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioEffect_valueByName(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioEffect_addValueInt(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string name, int value);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioEffect_addValueFloat(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string name, float value);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioEffect_addValueString(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string name, [In, MarshalAs(UnmanagedType.LPWStr)] string value);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMAudioEffect_removeValue(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioEffect_next(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioEffect_prev(IntPtr cppobjptr);

        /// <summary>
        /// アンマネージオブジェクトへの参照
        /// </summary>
        public static explicit operator IntPtr(WIVSMAudioEffect obj)
        {
            // Returns the handle without giving it up, so the wrapper still refers to it
            // afterwards.
            return obj._cppObjPtr;
        }
        /// <summary>
        /// 一致するかどうか(パラメータ等を調べずに参照だけを比較)
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var o = obj as WIVSMAudioEffect;
            if (o == null)
                return false;
            // Parameters are not compared; two wrappers are equal exactly when they point at the
            // same native effect.
            return _cppObjPtr == o._cppObjPtr;
        }
        /// <summary>
        /// ハッシュ値を返す
        /// </summary>
        public override int GetHashCode()
        {
            // Equal pointers give equal hashes, which keeps the hash consistent with Equals; on a
            // 64-bit process the value is narrowed to int.
            return (int)_cppObjPtr.ToInt64();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pAudioEffect">対象となるオーディオエフェクトのアンマネージオブジェクト</param>
        internal WIVSMAudioEffect(IntPtr pAudioEffect)
            : base(pAudioEffect)
        {
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        public WIVSMAudioEffect(WIVSMAudioEffect audioEffect)
            : base(audioEffect)
        {
        }

        /// <summary>
        /// 次の要素を取得
        /// </summary>
        public WIVSMAudioEffect Next
        {
            get
            {
                // A zero handle from the native side marks the end of the chain and becomes null;
                // any other handle gets a new wrapper, so repeated calls give different objects
                // that are still Equal.
                var next = VIS_VSM_WIVSMAudioEffect_next(_cppObjPtr);
                if (next != IntPtr.Zero)
                {
                    return new WIVSMAudioEffect(next);
                }
                return null;
            }
        }

        /// <summary>
        /// 前の要素を取得
        /// </summary>
        public WIVSMAudioEffect Prev
        {
            get
            {
                // Works like Next but moves toward the start of the chain, so the first effect
                // gives null.
                var prev = VIS_VSM_WIVSMAudioEffect_prev(_cppObjPtr);
                if (prev != IntPtr.Zero)
                {
                    return new WIVSMAudioEffect(prev);
                }
                return null;
            }
        }
    }
}
