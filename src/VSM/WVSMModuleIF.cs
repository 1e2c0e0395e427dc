/*
 * Static entry point that creates native sequence managers keyed by application ID and caches each
 * manager's pointer. The first CreateManager call for an ID creates the native manager and returns
 * the owning wrapper. Later calls for that ID wrap the cached pointer without ownership. When the
 * owning wrapper is disposed, it calls RemoveManager, so the next request for that ID creates a
 * fresh native manager.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {
    public static class WVSMModuleIF {
        [DllImport("vsm", EntryPoint = "VIS_VSM_WVSMModuleIF_createManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WVSMModuleIF_createManager([In][MarshalAs(UnmanagedType.LPWStr)] string appId);
        [DllImport("vsm", EntryPoint = "VIS_VSM_WVSMModuleIF_hasManager", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WVSMModuleIF_hasManager(IntPtr pSequenceManager);
        [DllImport("vsm", EntryPoint = "VIS_VSM_WVSMModuleIF_lastError", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSMResult VIS_VSM_WVSMModuleIF_lastError();

        /// <summary>
        /// Maps appID to native manager pointer; entries are added only in CreateManager and
        /// removed only in RemoveManager.
        /// </summary>
        private static Dictionary<string, IntPtr> _managers = new Dictionary<string, IntPtr>();

        public static WIVSMSequenceManager CreateManager(string appID) {
            if (string.IsNullOrEmpty(appID)) return null;
            if (_managers.ContainsKey(appID)) {
                // Built with the default non-owning flag, so disposing this wrapper does not
                // destroy the shared native manager.
                WIVSMSequenceManager seqmgr = new WIVSMSequenceManager(_managers[appID]);
                return seqmgr;
            }
            // If native creation fails, nothing is cached and null is returned.
            IntPtr pWVSMSequenceManager = VIS_VSM_WVSMModuleIF_createManager(appID);
            if (pWVSMSequenceManager != IntPtr.Zero) {
                // Sequence Pointer保持
                _managers.Add(appID, pWVSMSequenceManager);
                WIVSMSequenceManager iMgr = new WIVSMSequenceManager(pWVSMSequenceManager, true);
                return iMgr;
            }
            return null;
        }
        public static bool HasManager(IntPtr sequenceManager) {
            if (sequenceManager == IntPtr.Zero) return false;
            return VIS_VSM_WVSMModuleIF_hasManager(sequenceManager);
        }
        public static VSMResult LastError() {
            return VIS_VSM_WVSMModuleIF_lastError();
        }

        /// <summary>
        /// Linear search by pointer value. Returning right after Remove also stops the enumeration,
        /// which would otherwise throw on its next step because the dictionary was modified.
        /// </summary>
        internal static void RemoveManager(WIVSMSequenceManager sequenceMgr) {
            foreach (KeyValuePair<String, IntPtr> mgr in _managers) {
                if (mgr.Value == (IntPtr)sequenceMgr) {
                    _managers.Remove(mgr.Key);
                    return;
                }
            }
        }
    }
}
