using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// Manage native DvqmBase instance on memory.
    /// </summary>
    public class DvqmBase
    {

        #region MarshalDLL

        /// <summary>
        /// Marshalling VIS_VMM_DvqmBase_isMutable
        /// </summary>
        /// <param name="dvqm">pointer to native DvqmBase instance</param>
        /// <returns>is mutable</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_DvqmBase_isMutable(IntPtr dvqm);

        /// <summary>
        /// MashalingVIS_VMM_DvqmBase_isAttack
        /// </summary>
        /// <param name="dvqm">pointer to native DvqmBase instance</param>
        /// <returns>is attack</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_DvqmBase_isAttack(IntPtr dvqm);

        /// <summary>
        /// Marshalling VIS_VMM_DvqmBase_compID
        /// </summary>
        /// <param name="dvqm">pointer to native DvqmBase instance</param>
        /// <returns>compID</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_DvqmBase_compID(IntPtr dvqm);

        /// <summary>
        /// Mashaling VIS_VMM_DvqmBase_numLevelNames
        /// </summary>
        /// <param name="dvqm">pointer to native DvqmBase instance</param>
        /// <returns>number of level length</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern UIntPtr VIS_VMM_DvqmBase_numLevelNames(IntPtr dvqm);

        /// <summary>
        /// Marshalling VIS_VMM_DvqmBase_levelName
        /// </summary>
        /// <param name="dvqm">pointer to native DvqmBase instance</param>
        /// <param name="size_t_level">number of level length</param>
        /// <returns>pointer to level names</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_DvqmBase_levelName(IntPtr dvqm, UIntPtr size_t_level);

        /// <summary>
        /// Marshalling VIS_VMM_DvqmBase_isProtected
        /// </summary>
        /// <param name="dvqm">pointer to native DvqmBase instance></param>
        /// <returns>is protected</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_DvqmBase_isProtected(IntPtr dvqm);

        /// <summary>
        /// Marshalling VIS_VMM_DvqmBase_speed
        /// </summary>
        /// <param name="dvqm">pointer to native DvqmBase instance></param>
        /// <returns>speed</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 VIS_VMM_DvqmBase_speed(IntPtr dvqm);

        /// <summary>
        /// Marshalling VIS_VMM_DvqmBase_topFactor
        /// </summary>
        /// <param name="dvqm">pointer to native DvqmBase instance></param>
        /// <returns>top factor</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern float VIS_VMM_DvqmBase_topFactor(IntPtr dvqm);

        #endregion

        /// <summary>
        /// IntPtr holds pointer to native DvqmBase instance on memory.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero; // _cppObjPtr

        /// <summary>
        /// Unlike the controller and event wrappers, this pointer constructor is reachable from
        /// derived types in the assembly, and it keeps the same non-zero handle rule.
        /// </summary>
        internal DvqmBase(IntPtr pDvqm)
        {
            if (pDvqm == IntPtr.Zero)
                throw new System.ArgumentException("アンマネージオブジェクトではない");
            _cppObjPtr = pDvqm;
        }

        /// <summary>
        /// Both wrappers then share one native object; neither frees it, since this class has no
        /// finalizer or Dispose.
        /// </summary>
        protected DvqmBase(DvqmBase dvqm)
        {
            if (dvqm == null)
                throw new System.ArgumentNullException("オブジェクトがnull");
            _cppObjPtr = dvqm._cppObjPtr;
        }

        /// <summary>
        /// Specifies whether this instance is mutable or not.
        /// </summary>
        public bool IsMutable
        {
            get { return VIS_VMM_DvqmBase_isMutable(_cppObjPtr); }
        }

        /// <summary>
        /// Specifies whether this instance is Attack or not.
        /// </summary>
        public bool IsAttack
        {
            get { return VIS_VMM_DvqmBase_isAttack(_cppObjPtr); }
        }

        /// <summary>
        /// Get CompID.
        /// </summary>
        public string CompID
        {
            // The native string is read as UTF-16 up to its terminator; a zero pointer gives null
            // instead of throwing.
            get { return Marshal.PtrToStringUni(VIS_VMM_DvqmBase_compID(_cppObjPtr)); }
        }

        /// <summary>
        /// Get number of level names.
        /// </summary>
        public UInt64 NumLevelNames
        {
            get
            {
                UIntPtr numLevelNames = VIS_VMM_DvqmBase_numLevelNames(_cppObjPtr);
                // UIntPtr.ToUInt32 throws OverflowException on a 64-bit value above
                // UInt32.MaxValue, so the width check picks the conversion that fits the process;
                // both widen to UInt64.
                if (UIntPtr.Size == 4)
                    return numLevelNames.ToUInt32();
                else
                    return numLevelNames.ToUInt64();
            } 
        }

        /// <summary>
        /// Specifies whether this instance is protected or not.
        /// </summary>
        public bool IsProtected
        {
            get
            {
                return VIS_VMM_DvqmBase_isProtected(_cppObjPtr);
            }
        }

        /// <summary>
        /// Get speed
        /// </summary>
        public Int32 Speed
        {
            get
            {
                return VIS_VMM_DvqmBase_speed(_cppObjPtr);
            }
        }

        /// <summary>
        /// Get top factor.
        /// </summary>
        public float TopFactor
        {
            get
            {
                return VIS_VMM_DvqmBase_topFactor(_cppObjPtr);
            }
        }

        /// <summary>
        /// Get level name.
        /// </summary>
        /// <param name="level">level</param>
        /// <returns>level name</returns>
        public string GetLevelName(UInt64 level)
        {
            // Level names are indexed from 0 up to NumLevelNames; a zero pointer for an unknown
            // level turns into a null string.
            return Marshal.PtrToStringUni(VIS_VMM_DvqmBase_levelName(_cppObjPtr, (UIntPtr)level));
        }

        // Operators

        static public explicit operator IntPtr(DvqmBase obj)
        {
            // A null wrapper makes this cast throw NullReferenceException.
            return obj._cppObjPtr;
        }
    }
}
