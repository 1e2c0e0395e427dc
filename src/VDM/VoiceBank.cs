using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// A voice bank owned by the database manager; the wrapper does not destroy it.
    /// </summary>
    public sealed class VoiceBank
    {
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_VoiceBank_compID(System.IntPtr voiceBank);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_VoiceBank_name(System.IntPtr voiceBank);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_VoiceBank_groupName(System.IntPtr voiceBank);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_VoiceBank_path(System.IntPtr voiceBank);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_VoiceBank_drp(System.IntPtr voiceBank);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_VoiceBank_defaultStyleID(System.IntPtr voiceBank);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 VDM_VoiceBank_langID(System.IntPtr voiceBank);

        /// <summary>
        /// The native side returns a one-byte bool; without U1 the default marshalling would read a
        /// four-byte BOOL.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VDM_VoiceBank_version(System.IntPtr voiceBank, ref Int32 major, ref Int32 minor, ref Int32 revision);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VDM_VoiceBank_setDefault(System.IntPtr voiceBank);

        /// <summary>
        /// UIntPtr matches the native size_t, whose width follows the process: 4 bytes in 32-bit, 8
        /// in 64-bit.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern UIntPtr VDM_VoiceBank_numLicenses(System.IntPtr voiceBank);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_VoiceBank_license(System.IntPtr voiceBank, UIntPtr size_t_index);

        public static explicit operator System.IntPtr(VoiceBank obj)
        {
            return obj._cppObjPtr;
        }

        System.IntPtr _cppObjPtr = System.IntPtr.Zero;

        /// <summary>
        /// Only stores the pointer; every property below calls into the native library on each read
        /// and nothing is cached.
        /// </summary>
        internal VoiceBank(System.IntPtr pVoiceBank)
        {
            _cppObjPtr = pVoiceBank;
        }

        public string CompID
        {
            // A new managed string is built on every read; a zero native pointer gives null.
            get { return Marshal.PtrToStringUni(VoiceBank.VDM_VoiceBank_compID(_cppObjPtr)); }
        }

        public string Name
        {
            get { return Marshal.PtrToStringUni(VoiceBank.VDM_VoiceBank_name(_cppObjPtr)); }
        }

        public string GroupName
        {
            get { return Marshal.PtrToStringUni(VoiceBank.VDM_VoiceBank_groupName(_cppObjPtr)); }
        }

        public string Path
        {
            get { return Marshal.PtrToStringUni(VoiceBank.VDM_VoiceBank_path(_cppObjPtr)); }
        }

        public string Drp
        {
            get { return Marshal.PtrToStringUni(VoiceBank.VDM_VoiceBank_drp(_cppObjPtr)); }
        }

        public string DefaultStyleID
        {
            get { return Marshal.PtrToStringUni(VoiceBank.VDM_VoiceBank_defaultStyleID(_cppObjPtr)); }
        }

        public int LangID
        {
            // The native Int32 is returned unchanged.
            get { return VoiceBank.VDM_VoiceBank_langID(_cppObjPtr); }
        }

        public ulong NumLicenses
        {
            // Widening to ulong cannot overflow on either process width.
            get { return VoiceBank.VDM_VoiceBank_numLicenses(_cppObjPtr).ToUInt64(); }
        }

        /// <summary>
        /// Makes this bank the database manager's default voice.
        /// </summary>
        public bool SetDefault()
        {
            return VoiceBank.VDM_VoiceBank_setDefault(_cppObjPtr);
        }

        /// <summary>
        /// The three variables are passed by reference, so the native call writes into the caller's
        /// own variables; the result is the native result unchanged.
        /// </summary>
        public bool Version(ref int major, ref int minor, ref int revision)
        {
            return VoiceBank.VDM_VoiceBank_version(_cppObjPtr, ref major, ref minor, ref revision);
        }

        public License License(ulong index)
        {
            // On a 32-bit process the cast throws OverflowException for an index above
            // uint.MaxValue, before any native call.
            System.IntPtr ret = VoiceBank.VDM_VoiceBank_license(_cppObjPtr, (UIntPtr)index);
            // A zero pointer becomes null rather than a License that wraps Zero.
            if (ret != IntPtr.Zero)
            {
                return new License(ret);
            }
            return null;
        }
    }
}
