/*
 * Wraps one native sequence manager pointer and forwards each call to the "vsm" library through
 * P/Invoke. Instances come from WVSMModuleIF.CreateManager, and only a wrapper built with the
 * ownership flag set destroys the native manager on Dispose and then removes its pointer from
 * WVSMModuleIF's map. Create and Open methods return new WIVSMSequence wrappers, built with true
 * as the second argument, or null when the native call returns a zero pointer. Equality and
 * hashing go by the native pointer, so two wrappers of one native manager compare equal.
 */
using System;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.DSE;
using Ralleria.VOCALOID.VDM;

namespace Ralleria.VOCALOID.VSM
{
    public class WIVSMSequenceManager: IDisposable {
        // VSQXパース関連
        private static UInt32 VSQ_ERROR_BASE = 0x83070000;
        private static UInt32 VSQ_ERROR_LASTERRORVSQPARSER = VSQ_ERROR_BASE;

        /// <summary>
        /// Native manager pointer passed to every native call; set in the constructor and reset to
        /// zero by Dispose.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero;
        
        // シーケンス保持フラグ(アンマネージオブジェクト内でfalse, Dispose()の抑制)
        private bool _isCreateUnmanagedObj = false;

        // アンマネージオブジェクト
        [DllImport("vsm", EntryPoint= "VIS_VSM_WIVSMSequenceManager_lastError", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSMResult VIS_VSM_WIVSMSequenceManager_lastError(IntPtr cppobjptr);
        /// <summary>
        /// The bool result is marshalled as one byte (U1) rather than the default four-byte Win32
        /// BOOL, so it matches a one-byte native bool.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_destroy", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequenceManager_destroy(IntPtr cppobjptr);
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_createSequence", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_createSequence(IntPtr cppobjptr, [In] ref VSMSequenceData sequenceData);
        /// <summary>
        /// Both paths are marshalled as UTF-16 (LPWStr) strings.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_openSequence", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_openSequence(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string filePath, [In][MarshalAs(UnmanagedType.LPWStr)] string vsqxSchemaDirPath, [In] ref VSMSequenceData sequenceData);
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_openLegacySequence", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMSequenceManager_openLegacySequence(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string path, [In] ref VSMSequenceData sequenceData, [In] UInt32 codePage, [In][MarshalAs(UnmanagedType.U1)] bool channelAsTrack);
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_lastErrorVsqParser", CallingConvention = CallingConvention.Cdecl)]
		private static extern UInt32 VIS_VSM_WIVSMSequenceManager_lastErrorVsqParser(IntPtr cppobjptr);
		/// <summary>
		/// Returns a native pointer to a UTF-16 string, which LastErrorMessageVsqParser converts to
		/// a managed string.
		/// </summary>
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_lastErrorMessageVsqParser", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WIVSMSequenceManager_lastErrorMessageVsqParser(IntPtr cppobjptr);
		[DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_hasSequence", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequenceManager_hasSequence(IntPtr cppobjptr, IntPtr sequence);
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_createClipboard", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_createClipboard(IntPtr cppobjptr);
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_databaseManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_databaseManager(IntPtr cppobjptr);
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_setDatabaseManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequenceManager_setDatabaseManager(IntPtr cppobjptr, IntPtr databaseManager);
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_dseManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_dseManager(IntPtr cppobjptr);
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMSequenceManager_setDSEManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequenceManager_setDSEManager(IntPtr cppobjptr, IntPtr dseManager);

        /// <summary>
        /// Exposes the raw pointer for other native calls; RemoveManager uses it to find this
        /// manager's map entry, and it yields zero after Dispose.
        /// </summary>
        public static explicit operator IntPtr(WIVSMSequenceManager obj) {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Identity is the native pointer, so separate wrappers handed out by CreateManager for one
        /// appID are equal; disposed wrappers, all holding zero, are also equal to each other.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) return false;
            WIVSMSequenceManager other = obj as WIVSMSequenceManager;
            if (other == null) return false;
            return (this._cppObjPtr == other._cppObjPtr);
        }

        /// <summary>
        /// Casting the 64-bit value to Int32 keeps only its low 32 bits in the default unchecked
        /// context, so 0x100000010 hashes to 0x10; equal pointers still give equal hashes, as
        /// Equals requires.
        /// </summary>
        public override Int32 GetHashCode() {
            return (Int32)_cppObjPtr.ToInt64();
        }

        /// <summary>
        /// A zero pointer is rejected with ArgumentException, so a constructed wrapper starts with
        /// a non-zero pointer; the flag defaults to false, giving a wrapper that does not destroy
        /// the native object.
        /// </summary>
        internal WIVSMSequenceManager(IntPtr pSeqMgr, bool isCreateUnmanagedObj = false) {
            if (pSeqMgr == IntPtr.Zero) {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            _isCreateUnmanagedObj = isCreateUnmanagedObj;
            _cppObjPtr = pSeqMgr;
        }

        #region IDisposable Support

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing argument is not consulted, so the finalizer takes the same path. An owning
        /// wrapper destroys the native manager; if destroy reports false it throws and keeps its
        /// pointer. A non-owning wrapper only forgets its pointer and leaves the native object
        /// alone.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            //------
            // アンマネージオブジェクト
            if (_isCreateUnmanagedObj) {
                if (_cppObjPtr != IntPtr.Zero) {
                    // 自前のオブジェクト
                    if (VIS_VSM_WIVSMSequenceManager_destroy(_cppObjPtr)) {
                        // アンマネージオブジェクトマップから登録削除
                        WVSMModuleIF.RemoveManager(this);
                        // This runs after RemoveManager on purpose: RemoveManager finds the map
                        // entry through (IntPtr)this, and a zeroed pointer would match nothing.
                        _cppObjPtr = IntPtr.Zero;
                    }
                    else {
                        throw new ApplicationException("シーケンスマネージャーの破棄に失敗した");
                    }
                }
                // Clearing the flag sends any later Dispose call to the else branch, so destroy is
                // not called a second time.
                _isCreateUnmanagedObj = false;
            }
            else {
                _cppObjPtr = IntPtr.Zero;
            }
        }

        ~WIVSMSequenceManager() {
            Dispose(false);
        }

        #endregion

        public VSMResult LastError {
            get {
                return VIS_VSM_WIVSMSequenceManager_lastError(_cppObjPtr);
            }
        }

        public UInt32 LastErrorVsqParser {
            get {
                return VIS_VSM_WIVSMSequenceManager_lastErrorVsqParser(_cppObjPtr);
            }
        }

        public String LastErrorMessageVsqParser {
            get {
                // Marshal.PtrToStringUni returns null for a zero pointer, so callers can get null
                // here.
                String errString = Marshal.PtrToStringUni(VIS_VSM_WIVSMSequenceManager_lastErrorMessageVsqParser(_cppObjPtr));
                return errString;
            }
        }

        /// <summary>
        /// The returned wrapper is built with true as its second argument; a zero pointer from
        /// native yields null instead of a wrapper.
        /// </summary>
        public WIVSMSequence CreateSequence(VSMSequenceData sequenceData) {
            IntPtr pWSequence = VIS_VSM_WIVSMSequenceManager_createSequence(_cppObjPtr, ref sequenceData);
            if (pWSequence != IntPtr.Zero) {
                WIVSMSequence iSeq = new WIVSMSequence(pWSequence, true);
                return iSeq;
            }
            return null;
        }

        public WIVSMSequence OpenSequence(String filePath, String vsqxSchemaDirPath, VSMSequenceData sequenceData) {
            // Empty or null paths return null without calling native code, so the native
            // last-error state is not touched in that case.
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(vsqxSchemaDirPath)) {
                return null;
            }

            IntPtr pWSequence = VIS_VSM_WIVSMSequenceManager_openSequence(_cppObjPtr, filePath, vsqxSchemaDirPath, ref sequenceData);
            if (pWSequence != IntPtr.Zero) {
                WIVSMSequence iSeq = new WIVSMSequence(pWSequence, true);
                return iSeq;
            }
            return null;
        }

		public WIVSMSequence OpenLegacySequence(string path, VSMSequenceData sequenceData, UInt32 codePage, bool channelAsTrack) {
			// As in OpenSequence, an empty path returns null before any native call.
			if (string.IsNullOrEmpty(path)) {
				return null;
			}

			IntPtr pWSequence = VIS_VSM_WIVSMSequenceManager_openLegacySequence(_cppObjPtr, path, ref sequenceData, codePage, channelAsTrack);
			if (pWSequence != IntPtr.Zero) {
				WIVSMSequence iSeq = new WIVSMSequence(pWSequence, true);
				return iSeq;
			}
			return null;
		}

        /// <summary>
        /// A zero pointer gives false without a native call.
        /// </summary>
        public bool HasSequence(IntPtr pSeq) {
            if (pSeq == IntPtr.Zero) {
                return false;
            }
            return VIS_VSM_WIVSMSequenceManager_hasSequence(_cppObjPtr, pSeq);
        }

        /// <summary>
        /// The clipboard wrapper is built from the pointer alone; a zero pointer from native gives
        /// null.
        /// </summary>
        public WIVSMClipboard CreateClipboard() {
            IntPtr pWVSMClipboard = VIS_VSM_WIVSMSequenceManager_createClipboard(_cppObjPtr);
            if (pWVSMClipboard != IntPtr.Zero) {
                WIVSMClipboard iClipboard = new WIVSMClipboard(pWVSMClipboard);
                return iClipboard;
            }
            return null;
        }

        /// <summary>
        /// A null argument is ignored, so this method cannot clear the native database manager; a
        /// non-null one is passed by its explicit IntPtr conversion.
        /// </summary>
        public void SetDatabaseManager(DatabaseManager databaseManager) {
            if (databaseManager == null) {
                return;
            }
            VIS_VSM_WIVSMSequenceManager_setDatabaseManager(_cppObjPtr, (IntPtr)databaseManager);
        }
        /// <summary>
        /// Same handling as SetDatabaseManager: null is ignored and the native pointer comes from
        /// DSEManager's explicit IntPtr conversion.
        /// </summary>
        public void SetDSEManager(DSEManager dseManager) {
            if (dseManager == null) {
                return;
            }
            VIS_VSM_WIVSMSequenceManager_setDSEManager(_cppObjPtr, (IntPtr)dseManager);
        }
    }
}
