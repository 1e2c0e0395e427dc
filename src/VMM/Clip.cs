/*
 * Wraps a native clip object from the "vmm" library, reached through the pointer held in ClipBase.
 * Each property calls the matching native export with that pointer on every read, so nothing is
 * cached on the managed side. Native strings are read as UTF-16 through Marshal.PtrToStringUni.
 * The audio and MIDI part getters return null when the library hands back a zero pointer. The part
 * checks pass a part's own native pointer alongside the clip's. Copies made with the public
 * constructor share the same native object rather than duplicating it.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
  public class Clip : ClipBase
  {
    #region DLL 読み込み
    /// <summary>
    /// Every import uses the cdecl convention and takes the clip pointer as its first argument;
    /// "immutableClip" is the name the signatures give it.
    /// </summary>
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private
    IntPtr VIS_VMM_Clip_id(IntPtr immutableClip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private
    IntPtr VIS_VMM_Clip_name(IntPtr immutableClip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private
    VMMClipType VIS_VMM_Clip_type(IntPtr immutableClip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private
    IntPtr VIS_VMM_Clip_path(IntPtr immutableClip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private
    IntPtr VIS_VMM_Clip_filter(IntPtr immutableClip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern private
    bool VIS_VMM_Clip_readPart(IntPtr immutableClip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private
    IntPtr VIS_VMM_Clip_audioPart(IntPtr immutableClip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern private
    bool VIS_VMM_Clip_hasAudioPart(IntPtr immutableClip, IntPtr audioPart);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    static extern private
    IntPtr VIS_VMM_Clip_midiPart(IntPtr immutableClip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern private
    bool VIS_VMM_Clip_hasMidiPart(IntPtr immutableClip, IntPtr midiPart);
    #endregion

    #region Member Methods
    /// <summary>
    /// ClipBase throws ArgumentException for a zero pointer, so every Clip holds a non-zero native
    /// pointer.
    /// </summary>
    internal Clip(IntPtr pClip) : base(pClip) {
    }

    /// <summary>
    /// Only the pointer is copied, so both wrappers refer to one native clip.
    /// </summary>
    public Clip(Clip clip) : base(clip) {
    }

    public string ID {
      // PtrToStringUni returns null when the native call yields a zero pointer, so ID, Name and
      // ClipPath can be null.
      get { return Marshal.PtrToStringUni(VIS_VMM_Clip_id(_cppObjPtr)); }
    }
    public string Name {
      get { return Marshal.PtrToStringUni(VIS_VMM_Clip_name(_cppObjPtr)); }
    }
    public VMMClipType ClipType {
      get { return VIS_VMM_Clip_type(_cppObjPtr); }
    }
    public string ClipPath {
      get { return Marshal.PtrToStringUni(VIS_VMM_Clip_path(_cppObjPtr)); }
    }
    public Filter Filter {
      // A new Filter wrapper is built on each read. Unlike the part getters below, the native
      // result is not checked for zero here.
      get { return new Filter(VIS_VMM_Clip_filter(_cppObjPtr)); }
    }
    public AudioPart AudioPart {
      get {
        // Each read builds a fresh wrapper, so two reads give distinct managed objects for the
        // same native part.
        IntPtr result = VIS_VMM_Clip_audioPart(_cppObjPtr);
        return ((result == IntPtr.Zero) ? null : new AudioPart(result));
      }
    }
    public MidiPart MidiPart {
      get {
        IntPtr result = VIS_VMM_Clip_midiPart(_cppObjPtr);
        return ((result == IntPtr.Zero) ? null : new MidiPart(result));
      }
    }
    public bool ReadPart() {
      // Returns the native result directly; the managed side keeps no record of whether this call
      // has been made.
      return VIS_VMM_Clip_readPart(_cppObjPtr);
    }
    /// <summary>
    /// The argument is converted to its native pointer through the PartBase explicit conversion
    /// before the call.
    /// </summary>
    public bool HasAudioPart(AudioPart audioPart) {
      return VIS_VMM_Clip_hasAudioPart(_cppObjPtr, (IntPtr)(PartBase)audioPart);
    }
    public bool HasMidiPart(MidiPart midiPart) {
      // Same path as HasAudioPart, with a MidiPart cast through PartBase to its pointer.
      return VIS_VMM_Clip_hasMidiPart(_cppObjPtr, (IntPtr)(PartBase)midiPart);
    }
    #endregion
  };
}
