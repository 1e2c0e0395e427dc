using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// Manage native MutableDvqm instance on the memory.
    /// </summary>
    public class MutableDvqm : DvqmBase
    {
        #region MarshalDLL

        /// <summary>
        /// Marshalling VIS_VMM_MutableDvqm_parent
        /// </summary>
        /// <param name="mutableDvqm">pointer to MutableDvqm instance</param>
        /// <returns>pointer to native MutableNote</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableDvqm_parent(IntPtr mutableDvqm);

        /// <summary>
        /// Marshalling VIS_VMM_MutableDvqm_setCompID
        /// </summary>
        /// <param name="mutableDvqm">pointer to native MutableDvqm instance</param>
        /// <param name="compID">CompID</param>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern void VIS_VMM_MutableDvqm_setCompID(IntPtr mutableDvqm, [In()] [MarshalAs(UnmanagedType.LPWStr)] string compID);

        /// <summary>
        /// Marshalling VIS_VMM_MutableDvqm_addLevelName
        /// </summary>
        /// <param name="mutableDvqm">pointer to native MutableDvqm instance</param>
        /// <param name="name">level name</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableDvqm_addLevelName(IntPtr mutableDvqm,
            [In()] [MarshalAs(UnmanagedType.LPWStr)] string name);

        /// <summary>
        /// Marshalling VIS_VMM_MutableDvqm_protect
        /// </summary>
        /// <param name="mutableDvqm">pointer to native MutableDvqm instance</param>
        /// <param name="protect">protect</param>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern void VIS_VMM_MutableDvqm_protect(IntPtr mutableDvqm, [MarshalAs(UnmanagedType.I1)] bool protect);

        /// <summary>
        /// Marshalling VIS_VMM_MutableDvqm_setSpeed
        /// </summary>
        /// <param name="mutableDvqm">pointer to native MutableDvqm instance</param>
        /// <param name="speed">speed</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableDvqm_setSpeed(IntPtr mutableDvqm, Int32 speed);

        /// <summary>
        /// Marshalling VIS_VMM_MutableDvqm_setTopFactor
        /// </summary>
        /// <param name="mutableDvqm">pointer to native MutableDvqm instance</param>
        /// <param name="topFactor">topFactor</param>
        /// <returns>Succeeded</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool VIS_VMM_MutableDvqm_setTopFactor(IntPtr mutableDvqm, float topFactor);

        #endregion

        // This is internal because, you can use pointer of your internal class only in the same assembly!
        internal MutableDvqm(IntPtr pMutableDvqm)
            : base(pMutableDvqm)
        {
        }

        /// <summary>
        /// Shares the source's native handle, so both wrappers edit the same native Dvqm.
        /// </summary>
        public MutableDvqm(MutableDvqm mutableDvqm)
            : base(mutableDvqm)
        {
        }



        /// <summary>
        /// Get parent MutableNote instance.
        /// </summary>
        public MutableNote Parent
        {
            get
            {
                // Zero from the native side means no owning note and yields null.
                IntPtr cpppoipoi = VIS_VMM_MutableDvqm_parent(_cppObjPtr);
                if (cpppoipoi != IntPtr.Zero)
                    return new MutableNote(cpppoipoi);
                else
                    return null;
            } 
        }

        /// <summary>
        /// Set CompID.
        /// </summary>
        /// <param name="compID">compID</param>
        public void SetCompID(string compID)
        {
            // The string is marshalled as a null-terminated UTF-16 copy that is only valid during
            // the call; the native side reports no success flag here.
            VIS_VMM_MutableDvqm_setCompID(_cppObjPtr, compID);
        }

        /// <summary>
        /// Set level name.
        /// </summary>
        /// <param name="name">name</param>
        /// <returns>Succeeded</returns>
        public bool AddLevelName(string name)
        {
            // Each call appends another name, so repeated calls grow NumLevelNames by one each
            // time they succeed.
            return VIS_VMM_MutableDvqm_addLevelName(_cppObjPtr, name);
        }

        /// <summary>
        /// Set protect.
        /// </summary>
        /// <param name="protect">protect</param>
        public void SetProtect(bool protect)
        {
            // The native call returns nothing, so a rejected change cannot be detected from here;
            // read IsProtected to confirm it.
            VIS_VMM_MutableDvqm_protect(_cppObjPtr, protect);
        }

        /// <summary>
        /// Set speed.
        /// </summary>
        /// <param name="speed">speed</param>
        /// <returns>Succeeded</returns>
        public bool SetSpeed(Int32 speed)
        {
            // Speed is passed through unchanged and the native result reports whether it was
            // accepted.
            return VIS_VMM_MutableDvqm_setSpeed(_cppObjPtr, speed);
        }

        /// <summary>
        /// Set top factor
        /// </summary>
        /// <param name="topFactor">top factor</param>
        /// <returns>Succeeded</returns>
        public bool SetTopFactor(float topFactor)
        {
            // The float is passed through unchanged and the native result reports acceptance.
            return VIS_VMM_MutableDvqm_setTopFactor(_cppObjPtr, topFactor);
        }
    }
}
