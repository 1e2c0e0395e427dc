/*
 * Holds the raw native clip pointer shared by clip wrappers and exposes the queries common to all
 * clips: parent media manager, vendor name, part type, key and tempo. Each getter calls the "vmm"
 * library with the stored pointer on every read. The explicit IntPtr operator lets other wrappers
 * pass this pointer to native calls. The disabled warnings silence the compiler about unused and
 * unassigned fields.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 0169
#pragma warning disable 0649

namespace Ralleria.VOCALOID.VMM
{
  public class ClipBase
  {
    #region DLL 読み込み
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private IntPtr VIS_VMM_ClipBase_parent(IntPtr clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private IntPtr VIS_VMM_ClipBase_vendorName(IntPtr clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private VMMPartType VIS_VMM_ClipBase_partType(IntPtr clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private Key VIS_VMM_ClipBase_partKey(IntPtr clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private int VIS_VMM_ClipBase_partTempo(IntPtr clip);
    #endregion

    #region Member Method
    // cast operator
    public static explicit operator IntPtr(ClipBase obj) {
      // Returns the same pointer this wrapper uses, without copying or taking ownership.
      return obj._cppObjPtr;
    }

    /// <summary>
    /// Starts at zero, but both constructors either reject zero or copy a pointer that has already
    /// passed that check.
    /// </summary>
    protected IntPtr _cppObjPtr = IntPtr.Zero;
    internal ClipBase(IntPtr pClip) {
      if (pClip == IntPtr.Zero) {
        throw new ArgumentException("アンマネージオブジェクトではない");
      }
      _cppObjPtr = pClip;
    }

    protected ClipBase(ClipBase clip) {
      if (clip == null) {
        // A null source throws before any pointer is read.
        throw new ArgumentNullException("オブジェクトがnull");
      }
      _cppObjPtr = clip._cppObjPtr;
    }

    public MediaManager Parent {
      get {
        IntPtr result = VIS_VMM_ClipBase_parent(_cppObjPtr);
        // A zero result becomes null rather than a MediaManager around a zero pointer.
        return ((result == IntPtr.Zero) ? null : new MediaManager(result));
      }
    }

    public string VendorName {
      get { return Marshal.PtrToStringUni(VIS_VMM_ClipBase_vendorName(_cppObjPtr)); }
    }

    public VMMPartType PartType {
      get { return VIS_VMM_ClipBase_partType(_cppObjPtr); }
    }

    public Key PartKey {
      // Key is returned by value straight from the native call, so its layout must match the
      // native return type.
      get { return VIS_VMM_ClipBase_partKey(_cppObjPtr); }
    }

    public int PartTempo {
      get { return VIS_VMM_ClipBase_partTempo(_cppObjPtr); }
    }
    #endregion
  }
}
