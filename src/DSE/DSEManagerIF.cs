/*
 * Wraps the native "dse" library's manager lifecycle behind static methods that take managed
 * handles and pass them to native code through explicit IntPtr casts. CreateManager first creates
 * a native manager, then initializes it with a database manager, and returns null if any step
 * fails. DestroyManager runs the same lifecycle in reverse: it terminates the manager, then
 * destroys it. HasManager asks the library whether a handle still refers to a manager.
 */
using System;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VDM;

namespace Ralleria.VOCALOID.DSE
{
    /// <summary>
    /// Mirrors the native result codes; the checks below treat only Successful (0) as success.
    /// </summary>
    public enum DSEResult
    {
        Error = -1,
        Successful = 0,
    }

    public static class DSEManagerIF
    {
        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_DSE_CreateManager();

        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_DSE_DestroyManager(IntPtr pDSEManager);

        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_DSE_HasManager(IntPtr pDSEManager);

        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern DSEResult VIS_DSE_InitializeManager(IntPtr pDSEManager, IntPtr pDatabaseManager);

        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern DSEResult VIS_DSE_TerminateManager(IntPtr pDSEManager);

        public static DSEManager CreateManager(DatabaseManager databaseManager)
        {
            if (databaseManager == null) return null;
            IntPtr pDSEManager = VIS_DSE_CreateManager();
            if (pDSEManager == IntPtr.Zero) return null;
            DSEResult result = VIS_DSE_InitializeManager(pDSEManager, (IntPtr)databaseManager);
            // On a non-zero result the native pointer is not wrapped, so callers get null, the
            // same outcome as a failed create.
            if (result != DSEResult.Successful) return null;
            return new DSEManager(pDSEManager);
        }

        public static bool HasManager(DSEManager dseManager)
        {
            // A null handle short-circuits to false without calling into the library.
            return dseManager != null && VIS_DSE_HasManager((IntPtr)dseManager);
        }

        internal static void DestroyManager(DSEManager dseManager)
        {
            if (dseManager == null) return;
            DSEResult result = VIS_DSE_TerminateManager((IntPtr)dseManager);
            // Termination must succeed before destroy; on failure the exception stops the native
            // destroy call from running.
            if (result != DSEResult.Successful) throw new ApplicationException("DSEマネージャーの終了処理に失敗しました");
            VIS_DSE_DestroyManager((IntPtr)dseManager);
        }
    }
}
