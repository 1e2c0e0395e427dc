/*
 * Wraps a native audio part held as a pointer, forwarding each member to a Cdecl export of the vsm
 * library. The navigation getters (Parent, Next, Prev, EffectManager) turn a zero native pointer
 * into null and otherwise build a new wrapper around the returned pointer, so repeated reads give
 * distinct wrapper objects. Region is read as a struct and written either through the property,
 * which throws on failure, or through SetRegion, which returns the native success flag. Wave file
 * names come back as UTF-16 strings copied out of native memory.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    public class WIVSMAudioPart : WIVSMPart
    {
        #region インポートC API

        /// <summary>
        /// Each import takes the native part pointer as its first argument, and bool results are
        /// marshalled as a single byte (U1).
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_parent(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_next(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_prev(IntPtr cppobjptr);

        /// <summary>
        /// The region is returned through an out struct that the native side fills, not as a return
        /// value.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMAudioPart_region(IntPtr cppobjptr,
                                                                       [Out] out VSMAudioPartRegion region);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioPart_setRegion(IntPtr cppobjptr,
                                                                       [In] ref VSMAudioPartRegion region);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_originalWaveFileName(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_waveFilePath(IntPtr cppobjptr);

        /// <summary>
        /// The path crosses as a null-terminated UTF-16 string (LPWStr).
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioPart_setWaveFile(IntPtr cppobjptr,
                                                                       [In, MarshalAs(UnmanagedType.LPWStr)] string path);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_effectManager(IntPtr cppobjptr);



        #endregion


        #region キャスト演算子のオーバーロード
        /// <summary>
        /// Exposes the raw pointer so other wrappers can hand this part to native calls, as the
        /// audio track does for HasPart, RemovePart and MovePart.
        /// </summary>
        public static explicit operator IntPtr(WIVSMAudioPart obj){
            return obj._cppObjPtr;
        }
        #endregion


        #region 非公開コンストラクタ

        /// <summary>
        /// Used by the getters below to wrap pointers returned from native code.
        /// </summary>
        internal WIVSMAudioPart(IntPtr pPart) : base(pPart)
        {
        }

        #endregion


        #region ラップしたC\C++の関数


        
        /// <summary>
        /// Lets a caller treat an existing WIVSMPart as an audio part by passing it on to the base
        /// constructor.
        /// </summary>
        public WIVSMAudioPart(WIVSMPart part) : base(part) { }
        
        public WIVSMAudioTrack Parent
        {
            get 
            {
                IntPtr ptr = VIS_VSM_WIVSMAudioPart_parent(_cppObjPtr);
                return ptr == IntPtr.Zero ? null : new WIVSMAudioTrack(ptr);
            }
        }

        public WIVSMAudioPart Next{
            get{
                IntPtr ptr = VIS_VSM_WIVSMAudioPart_next(_cppObjPtr);
                return ptr == IntPtr.Zero ? null : new WIVSMAudioPart(ptr);
            }
        }
        
        public WIVSMAudioPart Prev
        {
            get{
                IntPtr ptr = VIS_VSM_WIVSMAudioPart_prev(_cppObjPtr);
                return ptr == IntPtr.Zero ? null : new WIVSMAudioPart(ptr);
            }
        }

        /// <summary>
        /// The setter throws ApplicationException when the native call reports failure; use
        /// SetRegion to get a bool instead.
        /// </summary>
        public VSMAudioPartRegion Region{
            get {
                VSMAudioPartRegion region;
                VIS_VSM_WIVSMAudioPart_region(_cppObjPtr, out region);
                return region;
            }
            set{
                if (!VIS_VSM_WIVSMAudioPart_setRegion(_cppObjPtr, ref value))
                    throw new ApplicationException("AudioPartの再生区間設定に失敗した");
            }
        }

        public WIVSMEffectManager EffectManager{
            get{
                IntPtr ptr = VIS_VSM_WIVSMAudioPart_effectManager(_cppObjPtr);
                return ptr == IntPtr.Zero ? null : new WIVSMEffectManager(ptr);
            }
        }

        /// <summary>
        /// Same native call as the Region setter, but failure comes back as false. DividePart
        /// relies on this form.
        /// </summary>
        public bool SetRegion(VSMAudioPartRegion region){
            return VIS_VSM_WIVSMAudioPart_setRegion(_cppObjPtr, ref region);
        }
        

        /// <summary>
        /// Marshal.PtrToStringUni returns null for a zero pointer, so a missing name surfaces as
        /// null, not as an empty string.
        /// </summary>
        public string GetOriginalWaveFileName(){
            return Marshal.PtrToStringUni(VIS_VSM_WIVSMAudioPart_originalWaveFileName(_cppObjPtr));
        }

        public string GetWaveFilePath(){
            return Marshal.PtrToStringUni(VIS_VSM_WIVSMAudioPart_waveFilePath(_cppObjPtr));
        }

        /// <summary>
        /// A null path returns false without reaching native code.
        /// </summary>
        public bool SetWaveFile(string path){
            if(path == null)
                return false;
            return VIS_VSM_WIVSMAudioPart_setWaveFile(_cppObjPtr, path);
        }




        #region 追加

        /// <summary>
        /// The end tick is computed locally, not fetched from native code. For example, AbsBegin
        /// 480 plus DurationTick 960 gives 1440.
        /// </summary>
        public override VSMAbsTick AbsEnd
        {
            get{
                return new VSMAbsTick(AbsBegin.Tick + DurationTick);
            }
        }

        #endregion

        #endregion

    }
}
