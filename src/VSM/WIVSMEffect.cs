/*
 * Wraps one native effect object from the "vsm" library, keeping only its pointer and forwarding
 * every property and method to a flat Cdecl export that takes that pointer as its first argument.
 * Pointers the native side returns for the parent manager or for effect values are wrapped in new
 * WIVSMEffectManager or WIVSMEffectValue objects, and a zero pointer becomes null. Equality and
 * hashing follow the native pointer, so any two wrappers around the same effect are
 * interchangeable. No finalizer or Dispose exists, so a wrapper never frees the native object, and
 * copies simply share the pointer.
 */
using System;

namespace Ralleria.VOCALOID.VSM
{
    public class WIVSMEffect
    {
        #region import dll

        /// <summary>
        /// Each import's entry point is named after the class and member it serves, and all of them
        /// take the wrapped pointer as cppobjptr.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_lastError", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern VSMResult VIS_VSM_WIVSMEffect_lastError(IntPtr cppobjptr);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_parent", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMEffect_parent(IntPtr cppobjptr);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_type", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern VSMEffectType VIS_VSM_WIVSMEffect_type(IntPtr cppobjptr);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_id", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMEffect_id(IntPtr cppobjptr);
        /// <summary>
        /// U1 makes the native bool cross the boundary as a single byte rather than the default
        /// four-byte Win32 BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_isBypassed", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMEffect_isBypassed(IntPtr cppobjptr);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_bypass", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMEffect_bypass(IntPtr cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bypass);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_isFolded", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMEffect_isFolded(IntPtr cppobjptr);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_fold", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMEffect_fold(IntPtr cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool fold);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_numValue", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMEffect_numValue(IntPtr cppobjptr);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_valueByIndex", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMEffect_valueByIndex(IntPtr cppobjptr, UIntPtr size_t_index);
        /// <summary>
        /// Names are passed as null-terminated UTF-16 strings, matching the PtrToStringUni read
        /// used by Id.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_valueByName", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMEffect_valueByName(IntPtr cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.In] string name);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_addValueInt", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMEffect_addValueInt(IntPtr cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.In] string name, Int32 value);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_addValueFloat", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMEffect_addValueFloat(IntPtr cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.In] string name, float value);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_addValueString", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMEffect_addValueString(IntPtr cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.In] string name, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.In] string value);
        [System.Runtime.InteropServices.DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMEffect_removeValue", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMEffect_removeValue(IntPtr cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.In] string name);

        #endregion

        #region Object.Member

        /// <summary>
        /// Two wrappers are equal exactly when they hold the same native pointer, whichever
        /// constructor produced them.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            WIVSMEffect effect = (obj as WIVSMEffect);
            if (effect == null)
            {
                return false;
            }
            return _cppObjPtr == effect._cppObjPtr;
        }

        /// <summary>
        /// Derived from the same pointer as Equals, so equal wrappers hash alike; the cast to int
        /// keeps the low 32 bits when the conversion is unchecked.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_cppObjPtr.ToInt64();
        }

        #endregion

        #region Field

        /// <summary>
        /// Protected so derived types can reach the native handle; once a constructor has run it is
        /// never zero.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;

        #endregion

        /// <summary>
        /// Only code inside this assembly can wrap a raw pointer, and a zero pointer is rejected so
        /// that every method can pass _cppObjPtr on without checking it.
        /// </summary>
        internal WIVSMEffect(IntPtr pEffect)
        {
            if(pEffect == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pEffect;
        }

        #region 構築・破棄

        /// <summary>
        /// Makes a second wrapper over the same native effect instead of duplicating it, so changes
        /// made through either one show through both.
        /// </summary>
        public WIVSMEffect(WIVSMEffect effect)
        {
            if(effect == null)
            {
                throw new ArgumentNullException("オブジェクトがnull");
            }
            _cppObjPtr = effect._cppObjPtr;
        }

        #endregion

        #region Readonly

        /// <summary>
        /// Read fresh from the native object on every access rather than cached.
        /// </summary>
        public VSMResult LastError
        {
            get { return WIVSMEffect.VIS_VSM_WIVSMEffect_lastError(_cppObjPtr); }
        }

        /// <summary>
        /// A new WIVSMEffectManager wrapper is built on each read, so callers should compare
        /// results with Equals rather than by reference.
        /// </summary>
        public WIVSMEffectManager Parent
        {
            get
            {
                IntPtr ptr = WIVSMEffect.VIS_VSM_WIVSMEffect_parent(_cppObjPtr);
                return (ptr != IntPtr.Zero) ? new WIVSMEffectManager(ptr) : null;
            }
        }

        public VSMEffectType Type
        {
            get { return WIVSMEffect.VIS_VSM_WIVSMEffect_type(_cppObjPtr); }
        }

        /// <summary>
        /// Copies the native UTF-16 string into a managed string on each read.
        /// </summary>
        public string Id
        {
            get { return System.Runtime.InteropServices.Marshal.PtrToStringUni(WIVSMEffect.VIS_VSM_WIVSMEffect_id(_cppObjPtr)); }
        }

        #endregion

        #region Propaty

        /// <summary>
        /// The setter drops the bool that the native bypass call returns, so a caller wanting to
        /// confirm the change must read IsBypassed back.
        /// </summary>
        public bool IsBypassed
        {
            get { return WIVSMEffect.VIS_VSM_WIVSMEffect_isBypassed(_cppObjPtr); }
            set { WIVSMEffect.VIS_VSM_WIVSMEffect_bypass(_cppObjPtr, value); }
        }

        public bool IsFolded
        {
            get { return WIVSMEffect.VIS_VSM_WIVSMEffect_isFolded(_cppObjPtr); }
            set { WIVSMEffect.VIS_VSM_WIVSMEffect_fold(_cppObjPtr, value); }
        }

        /// <summary>
        /// The native count is a size_t, which is received as UIntPtr so its width follows the
        /// process bitness.
        /// </summary>
        public ulong NumValue
        {
            get
            {
                System.UIntPtr size_t_num = WIVSMEffect.VIS_VSM_WIVSMEffect_numValue(_cppObjPtr);
                // UIntPtr.Size is 4 in a 32-bit process, where the value is read as UInt32 and
                // widened; for example, a native count of 3 comes back as 3UL in either case.
                return ((0x4 == System.UIntPtr.Size) ? (System.UInt32)size_t_num : (System.UInt64)size_t_num);
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// The ulong index is narrowed to UIntPtr for the size_t parameter, and a zero pointer from
        /// the native lookup becomes null.
        /// </summary>
        public WIVSMEffectValue GetValueByIndex(ulong index)
        {
            IntPtr ptr = WIVSMEffect.VIS_VSM_WIVSMEffect_valueByIndex(_cppObjPtr, (System.UIntPtr)index);
            return (ptr != IntPtr.Zero) ? new WIVSMEffectValue(ptr) : null;
        }

        /// <summary>
        /// A null name returns null before any native call is made, so null means either no name
        /// was given or no value was found.
        /// </summary>
        public WIVSMEffectValue GetValueByName(string name)
        {
            if (name == null)
            {
                return null;
            }
            IntPtr ptr = WIVSMEffect.VIS_VSM_WIVSMEffect_valueByName(_cppObjPtr, name);
            return (ptr != IntPtr.Zero) ? new WIVSMEffectValue(ptr) : null;
        }

        /// <summary>
        /// Returns the wrapper for the value the native side created, a null name returns null
        /// without calling out, and a zero native pointer also yields null.
        /// </summary>
        public WIVSMEffectValue AddValueInt(string name, int value)
        {
            if (name == null)
            {
                return null;
            }
            IntPtr ptr = WIVSMEffect.VIS_VSM_WIVSMEffect_addValueInt(_cppObjPtr, name, value);
            return (ptr != IntPtr.Zero) ? new WIVSMEffectValue(ptr) : null;
        }

        /// <summary>
        /// Unlike its int and string siblings, this method passes name straight to the native call
        /// without a managed null check.
        /// </summary>
        public WIVSMEffectValue AddValueFloat(string name, float value)
        {
            IntPtr ptr = WIVSMEffect.VIS_VSM_WIVSMEffect_addValueFloat(_cppObjPtr, name, value);
            return (ptr != IntPtr.Zero) ? new WIVSMEffectValue(ptr) : null;
        }

        /// <summary>
        /// Both name and value must be non-null, and if either is missing the method returns null
        /// without calling the native side.
        /// </summary>
        public WIVSMEffectValue AddValueString(string name, string value)
        {
            if (name == null || value == null)
            {
                return null;
            }
            IntPtr ptr = WIVSMEffect.VIS_VSM_WIVSMEffect_addValueString(_cppObjPtr, name, value);
            return (ptr != IntPtr.Zero) ? new WIVSMEffectValue(ptr) : null;
        }

        /// <summary>
        /// A null name gives false without a native call, and otherwise the native function's
        /// byte-sized bool is returned as is.
        /// </summary>
        public bool RemoveValue(string name)
        {
            if (name == null)
            {
                return false;
            }
            return WIVSMEffect.VIS_VSM_WIVSMEffect_removeValue(_cppObjPtr, name);
        }

        #endregion
    }
}
