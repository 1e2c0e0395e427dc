/*
 * Wraps a native audio track, giving indexed and membership access to its audio parts along with
 * native insert, duplicate, remove and move operations. Each operation checks its wrapper
 * arguments for null before the native call and reports that case as null or false. Parts are
 * handed to native code by casting their wrappers to raw pointers. Parts builds a list by calling
 * GetPart for each index below NumParts. DividePart splits one part in two at a tick by combining
 * DuplicatePart with a SetRegion call on both the original and its copy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    public class WIVSMAudioTrack : WIVSMTrack
    {
        #region インポートC API

        /// <summary>
        /// The index is marshalled as UIntPtr to match a native size_t.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioTrack_part(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioTrack_hasPart(IntPtr cppobjptr, IntPtr part);

        /// <summary>
        /// Positions cross as Int32 ticks taken from VSMAbsTick.Tick.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioTrack_insertPart(IntPtr cppobjptr, Int32 absPosition,
                                                                       [In, MarshalAs(UnmanagedType.LPWStr)] string name);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMAudioTrack_duplicatePart(IntPtr cppobjptr, Int32 tick, IntPtr pWIVSMAudioPart);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioTrack_removePart(IntPtr cppobjptr, IntPtr pWIVSMAudioPart);

        /// <summary>
        /// Takes both the source track (this) and the destination track pointer, together with the
        /// part to move.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioTrack_movePart(IntPtr cppobjptr, Int32 absPosition, IntPtr toTrack, IntPtr pWIVSMAudioPart);

        #endregion


        #region キャスト演算子のオーバーロード
        public static explicit operator IntPtr(WIVSMAudioTrack obj){
            return obj._cppObjPtr;
        }
        #endregion


        #region 非公開コンストラクタ

        internal WIVSMAudioTrack(IntPtr pTrack) : base(pTrack)
        {
        }

        #endregion

        #region ラップしたC\C++の関数

        public WIVSMAudioTrack(WIVSMTrack track) : base(track) { }

        public WIVSMAudioPart GetPart(ulong index)
        {
            // Converting a ulong to UIntPtr throws OverflowException in a 32-bit process when the
            // index exceeds the uint range.
            IntPtr ptr = VIS_VSM_WIVSMAudioTrack_part(_cppObjPtr, (UIntPtr)index);
            return ptr == IntPtr.Zero ? null : new WIVSMAudioPart(ptr);
        }

        /// <summary>
        /// A null part is reported as not contained, without a native call.
        /// </summary>
        public bool HasPart(WIVSMAudioPart audioPart){
            if(audioPart == null){
                return false;
            }

            return VIS_VSM_WIVSMAudioTrack_hasPart(_cppObjPtr, (IntPtr)audioPart);
        }

        /// <summary>
        /// A null name returns null before native code is called. A zero pointer from native code
        /// also returns null.
        /// </summary>
        public WIVSMAudioPart InsertPart(VSMAbsTick absPosition, string name){
            if (name == null)
                return null;
            IntPtr ptr = VIS_VSM_WIVSMAudioTrack_insertPart(_cppObjPtr, absPosition.Tick, name);
            if (ptr == IntPtr.Zero)
                return null;
            return new WIVSMAudioPart(ptr);
        }

        /// <summary>
        /// Copies audioPart onto this track at absPosition and returns a wrapper for the copy, or
        /// null on a null argument or native failure.
        /// </summary>
        public WIVSMAudioPart DuplicatePart(VSMAbsTick absPosition, WIVSMAudioPart audioPart){
            if(audioPart == null)
                return null;
            var ptr = VIS_VSM_WIVSMAudioTrack_duplicatePart(_cppObjPtr, absPosition.Tick, (IntPtr)audioPart);
            if(ptr == IntPtr.Zero)
                return null;
            return new WIVSMAudioPart(ptr);
        }

        public bool RemovePart(WIVSMAudioPart audioPart){
            if(audioPart == null)
                return false;
            return VIS_VSM_WIVSMAudioTrack_removePart(_cppObjPtr, (IntPtr)audioPart);
        }

        /// <summary>
        /// Both the destination track and the part are required; either being null gives false.
        /// </summary>
        public bool MovePart(VSMAbsTick absPosition,  WIVSMAudioTrack toAudioTrack, WIVSMAudioPart audioPart){
            if(toAudioTrack == null || audioPart == null)
                return false;
            return VIS_VSM_WIVSMAudioTrack_movePart(_cppObjPtr, absPosition.Tick, (IntPtr)toAudioTrack, (IntPtr)audioPart);
        }


        #region 追加

        /// <summary>
        /// Builds a new list on every read, with one fresh wrapper per index from 0 to NumParts -
        /// 1. An index for which GetPart returns null adds a null entry.
        /// </summary>
        public override List<WIVSMPart> Parts
        {
            get
            {
                var lst = new List<WIVSMPart>();
                for(ulong i = 0; i < NumParts; i++){
                    lst.Add(GetPart(i));
                }
                return lst;
            }
        }

        /// <summary>
        /// Splits audioPart at divideTick and returns the second half, or null on failure. No step
        /// done before a failure is rolled back. Example: region 0..1920, AbsEnd 2400, divideTick
        /// 1680 gives the original 0..(1920 - (2400 - 1680)) = 0..1200 and the copy 1200..1920.
        /// </summary>
        public WIVSMAudioPart DividePart(VSMAbsTick divideTick, WIVSMAudioPart audioPart)
        {
            if (audioPart == null)
                return null;

            // The duplicate is made first, while the original still carries its full region, and
            // it is placed at the original's position.
            var divided_ = DuplicatePart(audioPart.AbsPosition, audioPart);
            if(divided_ == null)
            {
                return null;
            }
            // Keeps the untrimmed region so its TickEnd can become the copy's end.
            var region = audioPart.Region;
            var newRegion = new VSMAudioPartRegion(region.TickBegin,
                region.TickEnd - (audioPart.AbsEnd.Tick - divideTick.Tick));
            if(!audioPart.SetRegion(newRegion))
            {
                return null;
            }

            // Reads the region back from the trimmed part, so the copy begins exactly where the
            // stored end of the original now lies.
            newRegion.TickBegin = audioPart.Region.TickEnd;
            newRegion.TickEnd = region.TickEnd;
            if(!divided_.SetRegion(newRegion))
            {
                return null;
            }
            return divided_;
        }
        #endregion

        #endregion

    }
}
