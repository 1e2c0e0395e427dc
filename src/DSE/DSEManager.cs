/*
 * Wraps a native DSE manager handle and reads its licence list through the dse library. The handle
 * comes in through the internal constructor. GetLicenses walks the native licence indices and
 * wraps each non-null pointer in a License, which has no Dispose of its own. Dispose hands this
 * wrapper to DSEManagerIF.DestroyManager and then clears the handle, so any later call passes a
 * zero pointer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.DSE
{
    public sealed class DSEManager : IDisposable
    {
        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_DSE_GetNumLicenses(IntPtr pDSEManager);

        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_DSE_GetLicense(IntPtr pDSEManager, int index);

        private IntPtr _cppObjPtr = IntPtr.Zero;

        internal DSEManager(IntPtr pDSEManager)
        {
            _cppObjPtr = pDSEManager;
        }

        public static explicit operator IntPtr(DSEManager obj)
        {
            return obj._cppObjPtr;
        }

        public void Dispose()
        {
            // DestroyManager receives this wrapper while its handle is still set, so the clearing
            // line below must stay after this call.
            DSEManagerIF.DestroyManager(this);
            _cppObjPtr = IntPtr.Zero;
        }

        public List<License> GetLicenses()
        {
            List<License> list = new List<License>();
            // The index loop runs from 0 to the native count minus one, and zero pointers are
            // skipped, so the list can be shorter than the count.
            int num = VIS_DSE_GetNumLicenses(_cppObjPtr);
            for (int i = 0; i < num; i++)
            {
                IntPtr pLicense = VIS_DSE_GetLicense(_cppObjPtr, i);
                if (pLicense != IntPtr.Zero)
                {
                    list.Add(new License(pLicense));
                }
            }
            return list;
        }
    }
}
