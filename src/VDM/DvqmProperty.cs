/*
 * A wrapper over one native attack or release effect. Each member calls the vdm library with the
 * stored pointer on every read, turning native size_t values into ulong through UIntPtr and string
 * pointers into managed UTF-16 strings. Parent returns a new DvqmDB wrapper around the owning
 * database pointer, so it is a different object from any DvqmDB already held, even when both point
 * to the same native database.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// One attack or release effect of a DvqmDB, owned by that database.
    /// </summary>
    public sealed class DvqmProperty
    {
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 VDM_DvqmProperty_id(System.IntPtr dvqmProperty);

        /// <summary>
        /// U1 reads the native one-byte bool. Without it, the marshaller would read a four-byte
        /// Win32 BOOL.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VDM_DvqmProperty_isAttack(System.IntPtr dvqmProperty);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VDM_DvqmProperty_hasVibrato(System.IntPtr dvqmProperty);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DvqmProperty_parent(System.IntPtr dvqmProperty);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern UIntPtr VDM_DvqmProperty_numLevelNames(System.IntPtr dvqmProperty);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DvqmProperty_levelName(System.IntPtr dvqmProperty, UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DvqmProperty_keyword(System.IntPtr dvqmProperty, UIntPtr size_t_index);

        public static explicit operator System.IntPtr(DvqmProperty obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// This pointer is set once by the internal constructor. The class has no Dispose, so the
        /// native effect is never freed through this wrapper.
        /// </summary>
        System.IntPtr _cppObjPtr = System.IntPtr.Zero;

        internal DvqmProperty(System.IntPtr pDvqmProperty)
        {
            _cppObjPtr = pDvqmProperty;
        }

        public int ID
        {
            get { return DvqmProperty.VDM_DvqmProperty_id(_cppObjPtr); }
        }

        public bool IsAttack
        {
            get { return DvqmProperty.VDM_DvqmProperty_isAttack(_cppObjPtr); }
        }

        public bool HasVibrato
        {
            get { return DvqmProperty.VDM_DvqmProperty_hasVibrato(_cppObjPtr); }
        }

        public DvqmDB Parent
        {
            get
            {
                System.IntPtr ret = DvqmProperty.VDM_DvqmProperty_parent(_cppObjPtr);
                // A zero parent pointer gives null instead of a wrapper around zero.
                if (ret != IntPtr.Zero)
                {
                    return new DvqmDB(ret);
                }
                return null;
            }
        }

        public ulong NumLevelNames
        {
            get { return DvqmProperty.VDM_DvqmProperty_numLevelNames(_cppObjPtr).ToUInt64(); }
        }

        /// <summary>
        /// Neither this method nor GetKeyword checks its index. In a 32-bit process, the UIntPtr
        /// conversion throws OverflowException for a value that does not fit in 32 bits.
        /// </summary>
        public string GetLevelName(ulong index)
        {
            return Marshal.PtrToStringUni(DvqmProperty.VDM_DvqmProperty_levelName(_cppObjPtr, (UIntPtr)index));
        }

        public string GetKeyword(ulong index)
        {
            return Marshal.PtrToStringUni(DvqmProperty.VDM_DvqmProperty_keyword(_cppObjPtr, (UIntPtr)index));
        }
    }
}
