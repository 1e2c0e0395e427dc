/*
 * Wraps a native track part, MIDI or audio, and reads each property through the "vsm" library
 * using the stored pointer. The timing properties branch on Type and build a WIVSMMidiPart or
 * WIVSMAudioPart over the same pointer through the protected copy constructor, so a plain
 * WIVSMPart can still answer them. GetBeginTime and GetDurationTime turn those ticks into seconds
 * through the parent track's own Parent. Every read makes a new wrapper, so equality and hashing
 * follow the native pointer instead.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {

  public class WIVSMPart {
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern VSMResult VIS_VSM_WIVSMPart_lastError(System.IntPtr cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr VIS_VSM_WIVSMPart_sequence(System.IntPtr cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr VIS_VSM_WIVSMPart_parent(System.IntPtr cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern VSMPartType VIS_VSM_WIVSMPart_type(System.IntPtr cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr VIS_VSM_WIVSMPart_name(System.IntPtr cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMPart_setName(System.IntPtr cppobjptr, [In] [MarshalAs(UnmanagedType.LPWStr)] string name);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMPart_isSelected(System.IntPtr cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VIS_VSM_WIVSMPart_select(System.IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool select);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VIS_VSM_WIVSMPart_posTick(System.IntPtr cppobjptr);

    public static explicit operator System.IntPtr(WIVSMPart obj) {
      return obj._cppObjPtr;
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      WIVSMPart other = obj as WIVSMPart;
      if (other == null) return false;
      return _cppObjPtr == other._cppObjPtr;
    }
    public override int GetHashCode() {
      return (int)_cppObjPtr.ToInt64();
    }

    /// <summary>
    /// Native address shared with derived part wrappers; both constructors reject a missing
    /// pointer, so a constructed instance never holds zero here.
    /// </summary>
    protected System.IntPtr _cppObjPtr = System.IntPtr.Zero;

    /// <summary>
    /// A zero pointer throws ArgumentException, so every reachable call passes a real native object
    /// to the library.
    /// </summary>
    internal WIVSMPart(System.IntPtr pPart) {
      if (pPart == System.IntPtr.Zero) throw new System.ArgumentException("アンマネージオブジェクトではない");
      _cppObjPtr = pPart;
    }
    /// <summary>
    /// Shares the pointer of an existing wrapper so a derived view of the same native part can be
    /// made; the two wrappers then compare equal.
    /// </summary>
    protected WIVSMPart(WIVSMPart part) {
      if (part == null) throw new System.ArgumentNullException("オブジェクトがnull");
      _cppObjPtr = part._cppObjPtr;
    }
    public VSMResult LastError {
      get {
        return VIS_VSM_WIVSMPart_lastError(_cppObjPtr);
      }
    }

    public WIVSMSequence Sequence {
      get {
        System.IntPtr tmp = VIS_VSM_WIVSMPart_sequence(_cppObjPtr);
        // A zero pointer from the library means no sequence and gives null.
        return (tmp == System.IntPtr.Zero ? null : new WIVSMSequence(tmp, false));
      }
    }

    public WIVSMTrack Parent {
      get {
        System.IntPtr tmp = VIS_VSM_WIVSMPart_parent(_cppObjPtr);
        return (tmp == System.IntPtr.Zero ? null : new WIVSMTrack(tmp));
      }
    }

    public VSMPartType Type {
      get {
        return VIS_VSM_WIVSMPart_type(_cppObjPtr);
      }
    }

    public string Name {
      get {
        // PtrToStringUni reads a null-terminated UTF-16 string and returns null when the library
        // returns a zero pointer.
        return Marshal.PtrToStringUni(VIS_VSM_WIVSMPart_name(_cppObjPtr));
      }
    }
    /// <summary>
    /// The name is marshaled as a UTF-16 string; the result is the library's success flag.
    /// </summary>
    public bool SetName(string name) {
      return VIS_VSM_WIVSMPart_setName(_cppObjPtr, name);
    }

    public bool IsSelected {
      get {
        return VIS_VSM_WIVSMPart_isSelected(_cppObjPtr);
      }
      set {
        VIS_VSM_WIVSMPart_select(_cppObjPtr, value);
      }
    }

    public VSMAbsTick AbsPosition {
      get {
        return new VSMAbsTick(VIS_VSM_WIVSMPart_posTick(_cppObjPtr));
      }
    }

    /// <summary>
    /// A MIDI part begins at its position. Any other type is treated as audio and begins at its
    /// position plus the region start, so position 1920 with region begin 480 gives 2400.
    /// </summary>
    public VSMAbsTick AbsBegin {
      get {
        if (this.Type == VSMPartType.Midi) {
          WIVSMMidiPart tmp = new WIVSMMidiPart(this);
          return new VSMAbsTick(tmp.AbsPosition.Tick);
        } else {
          WIVSMAudioPart tmp = new WIVSMAudioPart(this);
          return new VSMAbsTick(tmp.AbsPosition.Tick + tmp.Region.TickBegin);
        }
      }
    }

    /// <summary>
    /// Dispatches on Type the same way as AbsBegin and returns whatever the matching derived
    /// wrapper reports.
    /// </summary>
    public virtual VSMAbsTick AbsEnd {
      get {
        if (this.Type == VSMPartType.Midi) {
          WIVSMMidiPart tmp = new WIVSMMidiPart(this);
          return tmp.AbsEnd;
        } else {
          WIVSMAudioPart tmp = new WIVSMAudioPart(this);
          return tmp.AbsEnd;
        }
      }
    }

    public int DurationTick {
      get {
        int ret = 0;
        if (this.Type == VSMPartType.Midi) {
          WIVSMMidiPart tmp = new WIVSMMidiPart(this);
          ret = tmp.Duration.Tick;
        } else {
          WIVSMAudioPart tmp = new WIVSMAudioPart(this);
          // Audio duration is the region length, not the distance from the position: a region from
          // 480 to 2400 gives 1920.
          ret = tmp.Region.TickEnd - tmp.Region.TickBegin;
        }
        return ret;
      }
    }

    public WIVSMEffectManager EffectManager {
      get {
        if (this.Type == VSMPartType.Midi) {
          return (new WIVSMMidiPart(this))?.EffectManager;
        }
        if (this.Type == VSMPartType.Audio) {
          return (new WIVSMAudioPart(this))?.EffectManager;
        }
        // Unlike the timing properties, a type that is neither Midi nor Audio gives null here
        // instead of falling into the audio branch.
        return null;
      }
    }

    /// <summary>
    /// Needs Parent and Parent.Parent to be non-null, or a NullReferenceException follows. Converts
    /// the span from tick zero to AbsBegin into seconds and subtracts presendTime: 2000 ms with
    /// presendTime 0.5 gives 1.5.
    /// </summary>
    public double GetBeginTime(double presendTime) {
      return this.Parent.Parent.GetMillisecFromTick(VSMAbsTick.Zero, this.AbsBegin) / 1000.0 - presendTime;
    }

    /// <summary>
    /// The begin-to-end span in seconds, lengthened by presendTime so a window starting at
    /// GetBeginTime still reaches the part's end.
    /// </summary>
    public double GetDurationTime(double presendTime) {
      // A 3000 ms span with presendTime 0.5 gives 3.5, so a window starting at 1.5 ends at 5.0.
      return this.Parent.Parent.GetMillisecFromTick(this.AbsBegin, this.AbsEnd) / 1000.0 + presendTime;
    }

    public string PartFilePath {
      get {
        String filePath = null;
        if (Type == VSMPartType.Midi) {
          // Checks the runtime type with as, so an instance created as a plain WIVSMPart returns
          // null here, whereas AbsBegin builds a derived wrapper instead.
          WIVSMMidiPart midiPart = this as WIVSMMidiPart;
          if (midiPart != null) {
            filePath = midiPart.GetRenderedFilePath();
          }
        } else if (Type == VSMPartType.Audio) {
          WIVSMAudioPart audioPart = this as WIVSMAudioPart;
          if (audioPart != null) {
            filePath = audioPart.GetWaveFilePath();
          }
        }
        return filePath;
      }
    }

    /// <summary>
    /// Multi-line text for inspection, with the pointer printed in hex. Sequence is dereferenced
    /// directly, so a part without a sequence throws NullReferenceException.
    /// </summary>
    public string Description {
      get {
        return ""
          + string.Format("_cppObjPtr: {0:x}\n", _cppObjPtr.ToInt64())
          + string.Format("Sequence: {0:x}\n", Sequence.GetHashCode())
          + string.Format("Type: {0}\n", Type)
          + string.Format("Name: {0}\n", Name)
          + string.Format("AbsPosition.Tick: {0}\n", AbsPosition.Tick)
          + string.Format("DurationTick: {0}\n", DurationTick)
          + string.Format("PartFilePath: {0}\n", PartFilePath)
          ;
      }
    }
  }
}
