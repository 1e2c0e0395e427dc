/*
 * Wraps one native pan breakpoint, held as a pointer inherited from WIVSMBreakPoint, and passes
 * each property to a Cdecl export of the "vsm" library. Parent, Next and Prev build a new wrapper
 * on every read. For that reason Equals and GetHashCode compare the native pointer rather than
 * object references. The range limits are static and are fetched from the library on each access
 * rather than cached.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {

  public class WIVSMPanpot : WIVSMBreakPoint {
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr VIS_VSM_WIVSMPanpot_parent(System.IntPtr cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr VIS_VSM_WIVSMPanpot_next(System.IntPtr cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr VIS_VSM_WIVSMPanpot_prev(System.IntPtr cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMPanpot_setValue(System.IntPtr cppobjptr, int value);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VIS_VSM_WIVSMPanpot_minValue();

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VIS_VSM_WIVSMPanpot_maxValue();

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VIS_VSM_WIVSMPanpot_defaultValue();

    public static explicit operator System.IntPtr(WIVSMPanpot obj) {
      return obj._cppObjPtr;
    }

    /// <summary>
    /// Two wrappers are equal when they hold the same native pointer, even when they come from
    /// separate reads of Next or Prev.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj == null) return false;
      WIVSMPanpot other = obj as WIVSMPanpot;
      if (other == null) return false;
      return _cppObjPtr == other._cppObjPtr;
    }
    /// <summary>
    /// Equal pointers give equal hashes, which keeps this consistent with Equals; in an unchecked
    /// context the cast keeps the low 32 bits, so 0x100000010 hashes to 0x10.
    /// </summary>
    public override int GetHashCode() {
      return (int)_cppObjPtr.ToInt64();
    }

    internal WIVSMPanpot(System.IntPtr pPanpot) : base(pPanpot) {
    }
    /// <summary>
    /// A zero pointer from the library becomes null, so a breakpoint with no owning track reports
    /// no Parent.
    /// </summary>
    public WIVSMTrack Parent {
      get {
        System.IntPtr tmp = VIS_VSM_WIVSMPanpot_parent(_cppObjPtr);
        return (tmp == System.IntPtr.Zero ? null : new WIVSMTrack(tmp));
      }
    }

    /// <summary>
    /// A zero pointer marks the end of the chain, so walking Next until it returns null visits the
    /// following breakpoints in turn; Prev works the same way backwards.
    /// </summary>
    public WIVSMPanpot Next {
      get {
        System.IntPtr tmp = VIS_VSM_WIVSMPanpot_next(_cppObjPtr);
        return (tmp == System.IntPtr.Zero ? null : new WIVSMPanpot(tmp));
      }
    }

    public WIVSMPanpot Prev {
      get {
        System.IntPtr tmp = VIS_VSM_WIVSMPanpot_prev(_cppObjPtr);
        return (tmp == System.IntPtr.Zero ? null : new WIVSMPanpot(tmp));
      }
    }

    /// <summary>
    /// Only the setter is overridden here. The int is passed through unchanged, with no clamping to
    /// MinValue..MaxValue on this side, and the library's bool result is not passed on.
    /// </summary>
    public override int Value {
      set {
        VIS_VSM_WIVSMPanpot_setValue(_cppObjPtr, value);
      }
    }

    /// <summary>
    /// Static, so it can be read without an instance; MaxValue and DefaultValue also call the
    /// library on every read.
    /// </summary>
    public static int MinValue {
      get {
        return VIS_VSM_WIVSMPanpot_minValue();
      }
    }

    public static int MaxValue {
      get {
        return VIS_VSM_WIVSMPanpot_maxValue();
      }
    }

    public static int DefaultValue {
      get {
        return VIS_VSM_WIVSMPanpot_defaultValue();
      }
    }
  }
}
