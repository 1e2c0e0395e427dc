/*
 * A wrapper over a native attack/release effect database. Every property and method calls the vdm
 * library with the stored pointer and converts the result: UTF-16 strings through
 * Marshal.PtrToStringUni, native size_t counts and indices through UIntPtr, and effect pointers
 * into new DvqmProperty wrappers. Nothing is cached, so each read asks the native object again.
 * Two wrappers for the same pointer are still separate objects.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// An attack/release effect database owned by the database manager; the wrapper does not
    /// destroy it.
    /// </summary>
    public sealed class DvqmDB
    {
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 VDM_DvqmDB_id(System.IntPtr dvqmDB);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DvqmDB_compID(System.IntPtr dvqmDB);

        /// <summary>
        /// size_t is pointer-sized, so UIntPtr matches it in both 32-bit and 64-bit processes.
        /// ToUInt64 then widens it for the public ulong.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern UIntPtr VDM_DvqmDB_numVoiceBankIDs(System.IntPtr dvqmDB);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DvqmDB_voiceBankID(System.IntPtr dvqmDB, UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern UIntPtr VDM_DvqmDB_numDvqmProperties(System.IntPtr dvqmDB,
          [MarshalAs(UnmanagedType.U1)] bool isAttack);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DvqmDB_dvqmPropertyByIndex(System.IntPtr dvqmDB,
          [MarshalAs(UnmanagedType.U1)] bool isAttack, UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DvqmDB_dvqmPropertyByID(System.IntPtr dvqmDB,
          [MarshalAs(UnmanagedType.U1)] bool isAttack, Int32 id);

        public static explicit operator System.IntPtr(DvqmDB obj)
        {
            return obj._cppObjPtr;
        }

        System.IntPtr _cppObjPtr = System.IntPtr.Zero;

        internal DvqmDB(System.IntPtr pDvqmDB)
        {
            _cppObjPtr = pDvqmDB;
        }

        public int ID
        {
            get { return DvqmDB.VDM_DvqmDB_id(_cppObjPtr); }
        }

        public string CompID
        {
            get { return Marshal.PtrToStringUni(DvqmDB.VDM_DvqmDB_compID(_cppObjPtr)); }
        }

        public ulong NumVoiceBankIDs
        {
            get { return DvqmDB.VDM_DvqmDB_numVoiceBankIDs(_cppObjPtr).ToUInt64(); }
        }

        public string GetVoiceBankID(ulong index)
        {
            // The index is not checked here. In a 32-bit process, the UIntPtr conversion throws
            // OverflowException for a value that does not fit in 32 bits.
            return Marshal.PtrToStringUni(DvqmDB.VDM_DvqmDB_voiceBankID(_cppObjPtr, (UIntPtr)index));
        }

        public ulong NumDvqmProperties(bool isAttack)
        {
            return DvqmDB.VDM_DvqmDB_numDvqmProperties(_cppObjPtr, isAttack).ToUInt64();
        }

        public DvqmProperty GetDvqmPropertyByIndex(bool isAttack, ulong index)
        {
            System.IntPtr ret = DvqmDB.VDM_DvqmDB_dvqmPropertyByIndex(_cppObjPtr, isAttack, (UIntPtr)index);
            // A zero pointer comes back as null rather than as a wrapper around zero. The by-id
            // lookup below follows the same rule.
            if (ret != IntPtr.Zero)
            {
                return new DvqmProperty(ret);
            }
            return null;
        }

        public DvqmProperty GetDvqmPropertyByID(bool isAttack, int id)
        {
            System.IntPtr ret = DvqmDB.VDM_DvqmDB_dvqmPropertyByID(_cppObjPtr, isAttack, id);
            if (ret != IntPtr.Zero)
            {
                return new DvqmProperty(ret);
            }
            return null;
        }
    }
}
