/*
 * Wraps a native track effect block and manages the part blocks on it through exported functions
 * that take the handle in _cppObjPtr. A part block is addressed either by a block ID pointer or by
 * an index. Any add or lookup that gets back a zero pointer returns null; otherwise a new
 * WPartEffectBlock wraps the pointer. Move, resize, remove and the existence check return the
 * native success flag directly.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VEM {
public class WTrackEffectBlock : WEffectBlock {

    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern System.UIntPtr VIS_VEM_TrackEffectBlock_numPartBlock(System.IntPtr cppobjptr);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern System.IntPtr VIS_VEM_TrackEffectBlock_addPartBlock(System.IntPtr cppobjptr, System.IntPtr blockID, double timePos, double timeLen);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_TrackEffectBlock_movePartBlock(System.IntPtr cppobjptr, System.IntPtr destTrackID, System.IntPtr partBlockID, double toTimePos);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_TrackEffectBlock_resizePartBlock(System.IntPtr cppobjptr, System.IntPtr blockID, double timePos, double timeLen);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_TrackEffectBlock_removePartBlock(System.IntPtr cppobjptr, System.IntPtr blockID);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern System.IntPtr VIS_VEM_TrackEffectBlock_partBlock(System.IntPtr cppobjptr, System.IntPtr blockID);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern System.IntPtr VIS_VEM_TrackEffectBlock_partBlockFrom(System.IntPtr cppobjptr, System.UIntPtr size_t_index);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_TrackEffectBlock_hasPartBlock(System.IntPtr pEffectBlock, System.IntPtr blockID);
    //================================================================================================================================

    // C++リソースへのポインタ取得
    public static explicit operator IntPtr(WTrackEffectBlock obj) { return obj._cppObjPtr; }

    internal WTrackEffectBlock(IntPtr pBlock) : base(pBlock) {
    }

    public WTrackEffectBlock(WEffectBlock block) : base(block) {
    }

    // パートブロック数を取得
    public ulong NumPartBlock {
        get {
            var ret = VIS_VEM_TrackEffectBlock_numPartBlock(_cppObjPtr);
	    // Same width handling as in WPartEffectBlock: the 32-bit conversion is used when
	    // UIntPtr.Size is 4, and the result widens to ulong either way.
	    if( System.UIntPtr.Size == 4 ) { //32bit の場合
	      return ret.ToUInt32();
	    } else {
	      return ret.ToUInt64();
	    }
        }
    }

    /// <summary>
    /// Asks the native side to create a part under blockID starting at timePos with length timeLen.
    /// A zero pointer from that call is returned as null.
    /// </summary>
    public WPartEffectBlock AddPartBlock(IntPtr blockID, double timePos, double timeLen) {
        var p = VIS_VEM_TrackEffectBlock_addPartBlock(_cppObjPtr, blockID, timePos, timeLen);
        if (p != System.IntPtr.Zero) {
            return new WPartEffectBlock(p);
        }
        return null;
    }

    /// <summary>
    /// destTrackID names the track to move the part to, and toTimePos is its new start position.
    /// </summary>
    public bool MovePartBlock(IntPtr destTrackID, IntPtr partBlockID, double toTimePos) {
        return VIS_VEM_TrackEffectBlock_movePartBlock(_cppObjPtr, destTrackID, partBlockID, toTimePos);
    }

    /// <summary>
    /// Sets both the start and the length of an existing part, identified by its ID on this track,
    /// in one call.
    /// </summary>
    public bool ResizePartBlock(IntPtr blockID, double timePos, double timeLen) {
        return VIS_VEM_TrackEffectBlock_resizePartBlock(_cppObjPtr, blockID, timePos, timeLen);
    }

    /// <summary>
    /// Any WPartEffectBlock already created for the removed part is not touched here and keeps its
    /// pointer.
    /// </summary>
    public bool RemovePartBlock(IntPtr blockID) {
        return VIS_VEM_TrackEffectBlock_removePartBlock(_cppObjPtr, blockID);
    }

    // 指定したblockIDのWPartEffectBlock
    public WPartEffectBlock PartBlock(IntPtr blockID) {
        // Each call builds a new wrapper, so two lookups of the same ID give distinct objects over
        // one pointer.
        var p = VIS_VEM_TrackEffectBlock_partBlock(_cppObjPtr, blockID);
        if (p != System.IntPtr.Zero) {
            return new WPartEffectBlock(p);
        }
        return null;
    }

    public WPartEffectBlock PartBlockFrom(ulong index) {
        // The index is cast to UIntPtr for the native size_t parameter, and a zero result is
        // turned into null.
        var p = VIS_VEM_TrackEffectBlock_partBlockFrom(_cppObjPtr, (UIntPtr)index);
        if (p != System.IntPtr.Zero) {
            return new WPartEffectBlock(p);
        }
        return null;
    }

    // 指定したblockIDのWPartEffectBlockがあるか
    public bool HasPartBlock(IntPtr blockID) {
      // Gives a plain yes or no, whereas PartBlock signals a missing part only by returning null.
      return VIS_VEM_TrackEffectBlock_hasPartBlock(_cppObjPtr, blockID);
    }
}
}
