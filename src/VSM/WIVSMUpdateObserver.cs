/*
 * Turns native update notifications into a .NET event. The observer's constructor creates a native
 * observer and registers InvokeNotifyEvent with it through a delegate kept in a field. On each
 * callback the native side passes a type code and an array of object pointers. Each pointer is
 * wrapped in the matching managed class, and the resulting list is raised through Notified as
 * UpdateObserverNotifyEventArgs. Dispose drops the handlers and destroys the native observer; the
 * explicit cast exposes its pointer for use in other native calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {
    /// <summary>
    /// Carries one notification: its kind, the runtime type of the first wrapped object, and the
    /// list of wrappers.
    /// </summary>
    public class UpdateObserverNotifyEventArgs : EventArgs {
        // 通知先オブジェクト
        public List<object> Objects { get; set; }

        // 通知先オブジェクト型
        public Type ObjectsType { get; set; }

        // 通知型
        public VSMNotifyType NotifyType { get; set; }

        /// <summary>
        /// Stores the given list reference as is; the list is not copied.
        /// </summary>
        public UpdateObserverNotifyEventArgs(VSMNotifyType notifyType, Type objectsType, List<object> objects) {
            this.Objects = objects;
            this.ObjectsType = objectsType;
            this.NotifyType = notifyType;
        }
    }

    public class WIVSMUpdateObserver : IDisposable {
        // 種別定義
        internal enum VSMObjectType {
            /// <summary>
            /// These numbers arrive from native code through the callback, so they must match the
            /// native codes; any code without a case below produces no wrapper and is dropped.
            /// </summary>
            Unknown = 0,
            Sequence = 1,
            Tempo = 2,
            TimeSig = 3,
            MasterVolume = 4,
            AudioTrack = 5,
            MidiTrack = 6,
            TrackVolume = 7,
            Panpot = 8,
            AudioPart = 9,
            MidiPart = 10,
            Note = 11,
            VibratoEvent = 12,
            EffectManager = 13,
            AudioEffect = 14,
            MidiEffect = 15,
            EffectValue = 16,
            Dvqm = 17,
            MidiController = 18
        }

        // 通知を受けるアンマネージ関数型
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NotifiedUnmanageCallback(VSMNotifyType notifyType, VSMObjectType objectsType, IntPtr pSequence, UInt64 numObjects, IntPtr ppObjects);

        // 通知を受けるアンマネージ関数
        private NotifiedUnmanageCallback _callbackNotified = null;

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMUpdateObserver_create", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMUpdateObserver_create();
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMUpdateObserver_destroy", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMUpdateObserver_destroy(IntPtr cppobjptr);
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMUpdateObserver_setCallbackFunc", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMUpdateObserver_setCallbackFunc(IntPtr cppobjptr,
            [MarshalAs(UnmanagedType.FunctionPtr)]
			NotifiedUnmanageCallback callbackObserver);

        public static explicit operator IntPtr(WIVSMUpdateObserver obj) {
            return obj._cppObjPtr;
        }

        public event UpdateObserverNotifyEventHandler Notified;

        private IntPtr _cppObjPtr = IntPtr.Zero;

        public WIVSMUpdateObserver() {
            // The delegate is kept in a field because native code holds only a function pointer to
            // it, and an unreferenced delegate could be garbage-collected while native code still
            // calls it.
            _callbackNotified = new NotifiedUnmanageCallback(InvokeNotifyEvent);
            if (_callbackNotified == null) {
                throw new ApplicationException("通知用アンマネージコールバックデリゲートの生成に失敗した");
            }

            // If creation fails, an exception is thrown before any callback is registered or
            // pointer stored.
            IntPtr pWVSMUpdateObserver = VIS_VSM_WIVSMUpdateObserver_create();
            if (pWVSMUpdateObserver == IntPtr.Zero) {
                throw new ApplicationException("アップデートオブザーバーアンマネージオブジェクトの生成に失敗した");
            }
            VIS_VSM_WIVSMUpdateObserver_setCallbackFunc(pWVSMUpdateObserver, _callbackNotified);

            _cppObjPtr = pWVSMUpdateObserver;
        }

        #region IDispose Support

        /// <summary>
        /// オブジェクトを破棄する
        /// </summary>
        //Not Overridable
        public void Dispose() {
            // Release all managed resources
            Dispose(true);
            // Suppress finalization
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// オブジェクトを破棄する
        /// </summary>
        /// <param name="disposing">true = 明示的に解放する（メソッドから呼ばれた時）、false = デストラクタから呼ばれた</param>
        //Overridable, usually safe to call multiple times
        protected virtual void Dispose(bool disposing) {
            // Managed state is released only on explicit Dispose; the finalizer path skips it
            // because other managed objects may already have been finalized.
            if (disposing) {
                // Release managed resources here
                // Free other state (managed objects).
                _callbackNotified = null;

                // Removes every subscriber at once.
                this.Notified = null;
            }

            // Release unmanaged resources.
            if (_cppObjPtr != IntPtr.Zero) {
                VIS_VSM_WIVSMUpdateObserver_destroy(_cppObjPtr);
                // Zeroing the pointer makes a repeated Dispose skip the native destroy call.
                _cppObjPtr = IntPtr.Zero;
            }
        }

        ~WIVSMUpdateObserver() {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Does no marshalling work when there are no subscribers or when the native side reports
        /// zero objects.
        /// </summary>
        private void InvokeNotifyEvent(VSMNotifyType notifyType, VSMObjectType objectsType, IntPtr pSequence, UInt64 numObjects, IntPtr ppObjects) {
            if (this.Notified == null) {
                return;
            }
            if (numObjects == 0) {
                return;
            }

            IntPtr[] objs = new IntPtr[numObjects];
            // numObjects arrives as UInt64 and is cast to int for Marshal.Copy; with numObjects 3,
            // three pointer-sized values are copied from ppObjects into objs.
            Marshal.Copy(ppObjects, objs, 0, (int)numObjects);
            List<object> objList = new List<object>();

            foreach (IntPtr obj in objs) {
                object newobj = null;
                switch (objectsType) {
                    // Sequence wrappers here pass false as the second argument, while the
                    // manager's Create and Open methods pass true.
                    case VSMObjectType.Sequence:    newobj = new WIVSMSequence(obj, false); break;
                    case VSMObjectType.Tempo:       newobj = new WIVSMTempo(obj); break;
                    case VSMObjectType.TimeSig:     newobj = new WIVSMTimeSig(obj); break;
                    case VSMObjectType.MasterVolume: newobj = new WIVSMMasterVolume(obj); break;
                    case VSMObjectType.AudioTrack:  newobj = new WIVSMAudioTrack(obj); break;
                    case VSMObjectType.MidiTrack:   newobj = new WIVSMMidiTrack(obj); break;
                    case VSMObjectType.TrackVolume: newobj = new WIVSMTrackVolume(obj); break;
                    case VSMObjectType.Panpot:      newobj = new WIVSMPanpot(obj); break;
                    case VSMObjectType.AudioPart:   newobj = new WIVSMAudioPart(obj); break;
                    case VSMObjectType.MidiPart:    newobj = new WIVSMMidiPart(obj); break;
                    case VSMObjectType.Note:        newobj = new WIVSMNote(obj); break;
                    case VSMObjectType.VibratoEvent: newobj = new WIVSMVibratoEvent(obj); break;
                    case VSMObjectType.EffectManager: newobj = new WIVSMEffectManager(obj); break;
                    case VSMObjectType.AudioEffect: newobj = new WIVSMAudioEffect(obj); break;
                    case VSMObjectType.MidiEffect:  newobj = new WIVSMMidiEffect(obj); break;
                    case VSMObjectType.EffectValue: newobj = new WIVSMEffectValue(obj); break;
                    case VSMObjectType.Dvqm:        newobj = new WIVSMDvqm(obj); break;
                    case VSMObjectType.MidiController: newobj = new WIVSMMidiController(obj); break;
                    // Unknown and unlisted codes leave newobj null, so that pointer is skipped.
                    default:                        break;
                }

                if (newobj != null) {
                    objList.Add(newobj);
                }
            }
            // The event fires only if at least one wrapper was made. Every element comes from the
            // same objectsType, so the first element's type stands for all of them; a Note
            // notification reports typeof(WIVSMNote).
            if (0 < objList.Count) {
                this.Notified(new UpdateObserverNotifyEventArgs(notifyType, objList[0].GetType(), objList));
            }
        }
    }
}
