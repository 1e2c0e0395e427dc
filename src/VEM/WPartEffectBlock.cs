/*
 * Wraps a native part effect block and forwards each property and method to an exported C
 * function, passing the handle that the base class keeps in _cppObjPtr. Time position and length
 * are doubles that can be read and written. Frame position, end and length are read-only 64-bit
 * values, and play status comes back as the enum declared here. An effect parameter pair map is
 * read by asking the native side for a count and then fetching each entry by index. It is written
 * by adding entries one at a time under a guid and then committing them with the handle-taking set
 * export.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;


namespace Ralleria.VOCALOID.VEM {
public class WPartEffectBlock : WEffectBlock {

    /// <summary>
    /// The values mirror the native status codes. Invalid is pinned to -1, so
    /// OutOfRangeSongPosFront is 0 and each later member counts up by one.
    /// </summary>
    public enum VEMPartPlayStatus  :int {
        Invalid = -1, // invalid
        OutOfRangeSongPosFront,
        OutOfRangeSongPosRear,
        StartPlaying,      // part block is playing first time
        ContinuousPlayback,   // part block is playing continuously
        FinishPlayback,    // reach at last of part block
    }

    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern IntPtr VIS_VEM_PartEffectBlock_parent(IntPtr cppobjptr);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern double VIS_VEM_PartEffectBlock_timePos(IntPtr cppobjptr);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern double VIS_VEM_PartEffectBlock_setTimePos(IntPtr cppobjptr, double pos);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern double VIS_VEM_PartEffectBlock_timeLen(IntPtr cppobjptr);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern double VIS_VEM_PartEffectBlock_setTimeLen(IntPtr cppobjptr, double len);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern void VIS_VEM_PartEffectBlock_setTimeRange(IntPtr cppobjptr, double pos, double len);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern Int64 VIS_VEM_PartEffectBlock_framePos(IntPtr cppobjptr);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern Int64 VIS_VEM_PartEffectBlock_frameEnd(IntPtr cppobjptr);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern Int64 VIS_VEM_PartEffectBlock_frameLen(IntPtr cppobjptr);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern VEMPartPlayStatus VIS_VEM_PartEffectBlock_playStatus(IntPtr cppobjptr);
    /// <summary>
    /// The count comes back as a native size_t marshalled as UIntPtr, so its width follows the
    /// process bitness.
    /// </summary>
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern UIntPtr VIS_VEM_PartEffectBlock_numEffectParameterPairMap(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)]string guid);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_PartEffectBlock_effectParameterPairMapAt(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)]string guid, IntPtr size_t_index, out int tag, [MarshalAs(UnmanagedType.LPWStr)]System.Text.StringBuilder pName, out float valueNormalized);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_PartEffectBlock_addEffectParameterPairMap([In, MarshalAs(UnmanagedType.LPWStr)]string guid, int tag, [In, MarshalAs(UnmanagedType.LPWStr)]string name, float valueNormalized);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_PartEffectBlock_setEffectParameterPairMap(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)]string guid);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_PartEffectBlock_effectParameter(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)]string guid, [In, MarshalAs(UnmanagedType.LPWStr)]string paramName, out float paramValue);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_PartEffectBlock_setEffectParameter(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)]string guid, [In, MarshalAs(UnmanagedType.LPWStr)]string paramName, float paramValue);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_PartEffectBlock_changePresetAt(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)]string guid, UIntPtr size_t_presetNo);
    [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe static extern bool VIS_VEM_PartEffectBlock_changePreset(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)]string guid, [In, MarshalAs(UnmanagedType.LPWStr)]string presetName);
    //================================================================================================================================


    // C++リソースへのポインタ取得
    public static explicit operator IntPtr(WPartEffectBlock obj) { return obj._cppObjPtr; }

    /// <summary>
    /// Wraps a pointer that is already known to be non-zero, as WTrackEffectBlock does after each
    /// successful native lookup.
    /// </summary>
    internal WPartEffectBlock(IntPtr pBlock) : base(pBlock) {
    }

    /// <summary>
    /// Views a generic WEffectBlock as a part block through the base constructor.
    /// </summary>
    public WPartEffectBlock(WEffectBlock block) : base(block) {
    }

    public WTrackEffectBlock Parent {
        get {
            // A zero pointer means there is no owning track and yields null. Otherwise each read
            // builds a new wrapper, so two reads give distinct objects over the same handle.
            IntPtr p = VIS_VEM_PartEffectBlock_parent(_cppObjPtr);
            if (p != System.IntPtr.Zero) {
                return new WTrackEffectBlock(p);
            }
            return null;
        }
    }

    public double TimePos {
        get {
            return VIS_VEM_PartEffectBlock_timePos(_cppObjPtr);
        }
        set {
            // The double returned by the setter export is discarded.
            VIS_VEM_PartEffectBlock_setTimePos(_cppObjPtr, value);
        }
    }

	public double TimeLen {
	    get {
		return VIS_VEM_PartEffectBlock_timeLen(_cppObjPtr);
	    }
	    set {
		// As with TimePos, the double returned by the setter export is discarded.
		VIS_VEM_PartEffectBlock_setTimeLen(_cppObjPtr, value);
	    }
        }

	// PartBlockの先頭のフレーム位置
	public long FramePos {
	    get {
		return VIS_VEM_PartEffectBlock_framePos(_cppObjPtr);
	    }
	}

	// PartBlockの終端のフレーム位置
	public long FrameEnd {
	    get {
		return VIS_VEM_PartEffectBlock_frameEnd(_cppObjPtr);
	    }	
	}

	// PartBlockのフレーム長
	public long FrameLen {
	    get {
		return VIS_VEM_PartEffectBlock_frameLen(_cppObjPtr);
	    }	
	}

	public VEMPartPlayStatus PlayStatus {
	    get {
		return VIS_VEM_PartEffectBlock_playStatus(_cppObjPtr);
	    }
	}

  /// <summary>
  /// Sets position and length in one native call instead of two separate property writes.
  /// </summary>
  public void SetTimeRange(double pos, double len) {
    VIS_VEM_PartEffectBlock_setTimeRange(_cppObjPtr, pos, len);
  }

  private ulong NumEffectParameterPairMap(string guid) {
    var ret = VIS_VEM_PartEffectBlock_numEffectParameterPairMap(_cppObjPtr, guid);
    // UIntPtr.Size is 4 in a 32-bit process, so the 32-bit conversion is used there; either way
    // the result widens to ulong.
    if (System.UIntPtr.Size == 4) { //32bit の場合
      return ret.ToUInt32();
    } else {
      return ret.ToUInt64();
    }
  }

  /// <summary>
  /// The native tag lands in info.Index and the normalized value in info.ValueNormalized. Name is
  /// copied from the buffer only when the call reports success.
  /// </summary>
  private bool EffectParameterPairMapAt(string guid, ulong index, ref WEffectBlock.VEMParameterInfo info) {
    var sb = new StringBuilder(64);
    // The ulong index is cast to IntPtr to match the native size_t parameter.
    bool stat = VIS_VEM_PartEffectBlock_effectParameterPairMapAt(_cppObjPtr, guid, (IntPtr)index, out info.Index, sb, out info.ValueNormalized);
    if (stat == true) {
      info.Name = sb.ToString();
    }
    return stat;
  }

  private bool AddEffectParameterPairMap(string guid, int tag, string name, float valueNormalized) {
    return VIS_VEM_PartEffectBlock_addEffectParameterPairMap(guid, tag, name, valueNormalized);
  }

  /// <summary>
  /// Returns null rather than an empty list when the count is zero, and also null if any entry
  /// fetch fails, so the caller gets either the full map or nothing. For example, with a count of
  /// 3, a failure on the second fetch gives null, not a one-entry list.
  /// </summary>
  public List<WEffectBlock.VEMParameterInfo> EffectParameterPairMap(string guid) {
    List<WEffectBlock.VEMParameterInfo> infoList = null;
    var count = NumEffectParameterPairMap(guid);
    if (count > 0) {
      infoList = new List<WEffectBlock.VEMParameterInfo>();
      for (ulong i = 0; i < count; ++i) {
        var info = new WEffectBlock.VEMParameterInfo();
        if (EffectParameterPairMapAt(guid, i, ref info) == false) {
          infoList = null;
          break;
        }
        infoList.Add(info);
      }
      // A final check that the number of collected entries matches the native count before the
      // list is returned.
      if (infoList != null && infoList.Count != (long)count) {
        infoList = null;
      }
    }
    return infoList;
  }

  /// <summary>
  /// Entries are sent in list order, with each entry's Index used as the tag. A null infoList
  /// throws before any native call is made.
  /// </summary>
  public bool SetEffectParameterPairMap(string guid, List<WEffectBlock.VEMParameterInfo> infoList) {
    for (int i = 0; i < infoList.Count; ++i) {
      if (this.AddEffectParameterPairMap(guid, infoList[i].Index, infoList[i].Name, infoList[i].ValueNormalized) == false) {
        // 一つでも失敗したらクリアして失敗させる
        string emptyGuid = "";
        // On the first failed add, the set export is called with an empty guid and false is
        // returned, so the remaining entries are never sent.
        VIS_VEM_PartEffectBlock_setEffectParameterPairMap(_cppObjPtr, emptyGuid);
        return false;
      }
    }
    // 追加完了したら登録
    return VIS_VEM_PartEffectBlock_setEffectParameterPairMap(_cppObjPtr, guid);
  }

  /// <summary>
  /// Returns the native success flag; paramValue holds whatever the native call wrote.
  /// </summary>
  public bool EffectParameter(string guid, string paramName, out float paramValue) {
    return VIS_VEM_PartEffectBlock_effectParameter(_cppObjPtr, guid, paramName, out paramValue);
  }

  public bool SetEffectParameter(string guid, string paramName, float paramValue) {
    return VIS_VEM_PartEffectBlock_setEffectParameter(_cppObjPtr, guid, paramName, paramValue);
  }

  /// <summary>
  /// Selects a preset by number; presetNo is cast to UIntPtr for the size_t parameter.
  /// </summary>
  public bool ChangePreset(string guid, ulong presetNo) {
    return VIS_VEM_PartEffectBlock_changePresetAt(_cppObjPtr, guid, (UIntPtr)presetNo);
  }

  /// <summary>
  /// Selects a preset by its name instead of its number, under the same guid.
  /// </summary>
  public bool ChangePreset(string guid, string presetName) {
    return VIS_VEM_PartEffectBlock_changePreset(_cppObjPtr, guid, presetName);
  }
}
}
