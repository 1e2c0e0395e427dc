using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// Manage native Dvqm instance on memory.
    /// </summary>
    public class Dvqm : DvqmBase
    {

        #region MarshalDLL

        /// <summary>
        /// Marshalling VIS_VMM_Dvqm_parent
        /// </summary>
        /// <param name="dvqm">pointer to native Dvqm instance</param>
        /// <returns>pointer to native Note instance</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Dvqm_parent(IntPtr dvqm);

        #endregion

        // This is internal because, you can use pointer of your internal class only in the same assembly!
        internal Dvqm(IntPtr pDvqm)
            : base(pDvqm)
        {
        }

        /// <summary>
        /// Shares the source's native handle rather than copying the native Dvqm.
        /// </summary>
        public Dvqm(Dvqm dvqm)
            : base(dvqm)
        {
        }

        /// <summary>
        /// Get parent Note instance.
        /// </summary>
        public Note Parent
        {
            get
            {
                // Zero from the native parent query is mapped to null because the Note wrapper
                // rejects a zero handle.
                IntPtr cpppoipoi = VIS_VMM_Dvqm_parent(_cppObjPtr);
                if (cpppoipoi != IntPtr.Zero)
                    return new Note(cpppoipoi);
                else
                    return null;
            } 
        }
    }
}
