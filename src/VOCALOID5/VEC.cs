/*
 * Declares the managed side of the native audio engine. The structs copy the native memory layout
 * field by field, with strings and arrays stored inline at fixed sizes, so each one marshals by
 * value. The init methods allocate those fixed arrays before a struct is passed to the engine.
 * Engine events and time conversions come back through Cdecl delegates, which are collected in
 * VEAudioEngineContext and handed over by VECSetAudioEngineContext. Two helpers compare GUID
 * values and build one from a .NET Guid.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.AudioEngine
{
    /// <summary>
    /// P/Invoke declarations of the native audio engine (the VEC* functions), with its structs,
    /// enums and callback delegates.
    /// </summary>
    public static class VEC
    {
        /// <summary>
        /// The underlying type is short to match the connectMode parameter and the
        /// resultConnectMode output of VECStartEngine, so values are cast to and from short at that
        /// call.
        /// </summary>
        public enum eVEAudioEngineConnectMode : short
        {
            StandAlone = 0,
            ReWireSlave = 1,
            VST = 2,
            VSTWithReWire = 4,
            VSTRequest = 8,
        }

        /// <summary>
        /// The underlying type is uint so a value can be stored directly in the device_type fields
        /// of VEDeviceConfig and VEAudioDevice.
        /// </summary>
        public enum eVEAudioDeviceType : uint
        {
            VE_ASIO_DEVICE = 0,
            VE_DS_DEVICE = 1,
        }

        /// <summary>
        /// The underlying type is uint to match VEDeviceChannel.channel_source.
        /// </summary>
        public enum eVEAudioChannelSource : uint
        {
            VE_CH_SRC_MASTER_L = 0,
            VE_CH_SRC_MASTER_R = 1,
        }

        /// <summary>
        /// The fields take 4 + 2 + 2 + 8 = 16 bytes in the layout of a Windows GUID. A default
        /// instance has Data4 set to null, so call init or use Guid2GUID before the struct is
        /// marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GUID
        {
            public uint Data1;
            public ushort Data2;
            public ushort Data3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Data4;

            /// <summary>
            /// Produces the all-zero GUID with an 8-byte Data4 array, the size given by SizeConst.
            /// </summary>
            public void init()
            {
                Data1 = 0;
                Data2 = 0;
                Data3 = 0;
                Data4 = new byte[8];
            }
        }

        /// <summary>
        /// Passed and returned by value for the loop range, the ReWire loop callback and audio part
        /// placement.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VETimeRange
        {
            public double pos;
            public double len;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct VELevelMeterValue
        {
            public float peakHold;
            public int levelOver;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct VEPerformanceLevel
        {
            public int realtimePeakHold;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct VEExtBus
        {
            public uint busno;
            public uint extbusno;
        }

        /// <summary>
        /// The four uints give 4 × 32 = 128 bits, the same count as maxBus. The extbus array is
        /// always marshalled with 128 entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VEBusInfo
        {
            public const uint maxBus = 128;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public uint[] busbits;
            public uint extbuscount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)maxBus)]
            public VEExtBus[] extbus;
        }

        /// <summary>
        /// Ansi with ByValTStr embeds name as a 64-byte buffer that includes the terminator. Longer
        /// names are cut off when marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct VEDeviceChannel
        {
            public uint channel_index;
            public uint channel_group_index;
            public uint channel_source;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string name;
        }

        /// <summary>
        /// Only the first channel_count entries of channels are meaningful. The array itself is
        /// always 64 entries when marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VEDeviceChannelInfo
        {
            public const int maxChannel = 64;
            public uint channel_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxChannel)]
            public VEDeviceChannel[] channels;
        }

        /// <summary>
        /// Only the first sample_rate_count entries of sample_rates are meaningful, out of at most
        /// 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VEDeviceSampleRateInfo
        {
            public const int maxSampleRate = 16;
            public uint sample_rate_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxSampleRate)]
            public uint[] sample_rates;
        }

        /// <summary>
        /// ci is stored inline, so the whole channel table travels with the config in a single
        /// marshalled block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VEDeviceConfig
        {
            public uint device_type;
            public GUID guid;
            public uint sample_rate;
            public uint buffer_sample;
            public VEDeviceChannelInfo ci;

            /// <summary>
            /// Allocates guid.Data4 and the 64-entry channel array so the config has its full
            /// declared size before it is passed by ref to VECStartEngine or
            /// VECSetAudioDeviceConfig.
            /// </summary>
            public void init()
            {
                device_type = 0;
                guid.init();
                sample_rate = 0;
                buffer_sample = 0;
                ci.channel_count = 0;
                ci.channels = new VEDeviceChannel[VEDeviceChannelInfo.maxChannel];
            }
        }

        /// <summary>
        /// desc is an inline ANSI buffer of 256 bytes including the terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct VEAudioDevice
        {
            public uint device_type;
            public GUID guid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string desc;
            public VEDeviceSampleRateInfo sri;

            /// <summary>
            /// Clears the description and allocates the 16-entry sample rate array so the struct is
            /// complete before it is marshalled.
            /// </summary>
            public void init()
            {
                device_type = 0;
                guid.init();
                desc = "";
                sri.sample_rate_count = 0;
                sri.sample_rates = new uint[VEDeviceSampleRateInfo.maxSampleRate];
            }
        }

        /// <summary>
        /// Each delegate below is called by native code through a function pointer. A marshalled
        /// function pointer does not keep its delegate alive, so the delegate must stay referenced
        /// from managed code for as long as the engine can call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate double FuncEngineTickToTime(IntPtr ptr, int ppq);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int FuncEngineTimeToTick(IntPtr ptr, double time);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FuncEngineRenderPrepareAudio(IntPtr ptr, long frameIndex, uint frameCount);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FuncEngineRenderGuideAudio(IntPtr ptr, long frameIndex, uint frameCount);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FuncEngineNTAudioDidStopAuto(IntPtr ptr);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FuncEngineNTAudioDeviceDidDeactive(IntPtr ptr);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FuncEngineNTAudioDeviceNeedReload(IntPtr ptr, uint sampleRate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FuncEngineNTReWireLoopDidChange(IntPtr ptr, int enabled, VETimeRange timeRange);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FuncEngineNTReWireSampleRateDidChange(IntPtr ptr, uint sampleRate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FuncEngineNTReWireCurrentPositionDidChange(IntPtr ptr, int ppq, uint tempo);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FuncEngineNTReWireNeedRequestSampleRate(IntPtr ptr);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VECMixdownProgress(IntPtr ptr, float progress);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VECMixdownCompletion(IntPtr ptr, int success);

        /// <summary>
        /// Marshalled as a pointer followed by one function pointer per delegate, in the order
        /// declared here. That order must match the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VEAudioEngineContext
        {
            public IntPtr ptr;
            public FuncEngineTickToTime engineTickToTime;
            public FuncEngineTimeToTick engineTimeToTick;
            public FuncEngineRenderPrepareAudio engineRenderPrepareAudio;
            public FuncEngineRenderGuideAudio engineRenderGuideAudio;
            public FuncEngineNTAudioDidStopAuto engineNTAudioDidStopAuto;
            public FuncEngineNTAudioDeviceDidDeactive engineNTAudioDeviceDidDeactive;
            public FuncEngineNTAudioDeviceNeedReload engineNTAudioDeviceNeedReload;
            public FuncEngineNTReWireLoopDidChange engineNTReWireLoopDidChange;
            public FuncEngineNTReWireSampleRateDidChange engineNTReWireSampleRateDidChange;
            public FuncEngineNTReWireCurrentPositionDidChange engineNTReWireCurrentPositionDidChange;
            public FuncEngineNTReWireNeedRequestSampleRate engineNTReWireNeedRequestSampleRate;
        }

        /// <summary>
        /// Compares all 16 bytes of two GUIDs. A null or short Data4 reads as zero bytes, so a
        /// default GUID (Data4 null) equals one reset by init. Two GUIDs that differ in any Data4
        /// byte compare unequal.
        /// </summary>
        public static bool equals(GUID a, GUID b)
        {
            if (a.Data1 != b.Data1 || a.Data2 != b.Data2 || a.Data3 != b.Data3) return false;
            for (int i = 0; i < 8; i++)
            {
                byte x = (a.Data4 != null && i < a.Data4.Length) ? a.Data4[i] : (byte)0;
                byte y = (b.Data4 != null && i < b.Data4.Length) ? b.Data4[i] : (byte)0;
                if (x != y) return false;
            }
            return true;
        }

        /// <summary>
        /// Guid.ToByteArray stores the first three fields little-endian, and BitConverter reads
        /// them back in machine order. For example, the Guid 00112233-4455-6677-8899-aabbccddeeff
        /// gives the bytes 33 22 11 00 55 44 77 66 88 … ff. On a little-endian machine these decode
        /// to Data1 0x00112233, Data2 0x4455 and Data3 0x6677, with Data4 copied as the bytes 88
        /// through ff.
        /// </summary>
        public static GUID Guid2GUID(Guid guid)
        {
            byte[] bytes = guid.ToByteArray();
            GUID ret = new GUID();
            ret.Data1 = BitConverter.ToUInt32(bytes, 0);
            ret.Data2 = BitConverter.ToUInt16(bytes, 4);
            ret.Data3 = BitConverter.ToUInt16(bytes, 6);
            ret.Data4 = new byte[8];
            Array.Copy(bytes, 8, ret.Data4, 0, 8);
            return ret;
        }

        // Engine

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECInitialize(IntPtr hwnd);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECTerminate();

        /// <summary>
        /// The context is passed by ref, so the engine receives the pointer value and the function
        /// pointers built from the delegates. Those delegates must outlive the engine's use of
        /// them.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetAudioEngineContext(ref VEAudioEngineContext context);

        /// <summary>
        /// setting is read by the engine, and audiodevset and resultConnectMode return what it
        /// actually opened. Call init on setting first so its arrays exist. The short return value
        /// is a status.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern short VECStartEngine(ref VEDeviceConfig setting, out VEDeviceConfig audiodevset, short connectMode, out short resultConnectMode);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetEffectManager(IntPtr effectManager);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint VECGetFileSampleRate();

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern VEPerformanceLevel VECGetPerformanceLevel();

        // Transport

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECPlayStart();

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECPlayStop();

        /// <summary>
        /// Returns an int used as a boolean, where nonzero means playback is running.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VECIsPlaying();

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern double VECGetCurrentTime();

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetCurrentTime(double time);

        /// <summary>
        /// The range comes back as a struct by value, so the caller gets a copy.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern VETimeRange VECGetLoopRange();

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetLoopRange(VETimeRange timeRange);

        /// <summary>
        /// Both loop-enabled calls use an int for the flag instead of a bool.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VECGetLoopEnabled();

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetLoopEnabled(int enabled);

        // Audio devices

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort VECGetAudioDeviceCount();

        /// <summary>
        /// The device is filled through an out parameter, and the int return value reports the
        /// outcome.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VECGetAudioDevice(ushort index, ushort reload, out VEAudioDevice device);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECGetAudioDeviceConfig(out VEDeviceConfig config);

        /// <summary>
        /// Like VECStartEngine, this takes a config filled in by init and returns the applied
        /// settings through result, with a short status.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern short VECSetAudioDeviceConfig(ref VEDeviceConfig config, out VEDeviceConfig result);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECResetDevice();

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECShowControlPanel();

        // ReWire

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint VECGetReWireIdleTimerID();

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECReWireOnIdle();

        // Buses and mixer

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECGetBusInfo(out VEBusInfo busInfo);

        /// <summary>
        /// The struct is passed by value, so busbits must hold 4 entries and extbus 128 before the
        /// call.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetBusInfo(VEBusInfo busInfo);

        /// <summary>
        /// The caller allocates an unmanaged buffer of size bytes and passes it as name. The engine
        /// writes the name of external bus index into it, and the caller reads the string back from
        /// the buffer.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern short VECGetExtBusName(IntPtr name, uint size, uint index);

        /// <summary>
        /// The array is marshalled for the duration of the call. It must be large enough for the
        /// samples the engine writes for frameCount frames starting at frameIndex on bus busNo.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECRenderExtBusFloat(float[] data, long frameIndex, uint frameCount, uint busNo);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetMixerOutputGain(float gain);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetMixerInputGain(uint busNo, float gain);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetMixerInputPan(uint busNo, float pan);

        /// <summary>
        /// enabled is an int flag, where zero disables the bus input.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetMixerInputEnabled(uint busNo, int enabled);

        /// <summary>
        /// Each meter reading returns a VELevelMeterValue struct by value for the given bus and
        /// channel.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern VELevelMeterValue VECGetMixerInputLevel(uint busNo, uint channel);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern VELevelMeterValue VECGetMixerOutputLevel(uint channel);

        /// <summary>
        /// Clears the over indication that is reported through VELevelMeterValue.levelOver.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECResetMixerOutputLevelOver();

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECResetMixerInputLevelOver(uint busNo);

        // Soft synth

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetSoftSynthProgram(int bank, int program);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSoftSynthSound(int note, int onoff);

        // Mixdown

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern short VECSetMixdownMode(short mode);

        /// <summary>
        /// path is marshalled as a UTF-16 string, while the structs above use ANSI strings. The
        /// progress and completion delegates must stay referenced until completion has been called,
        /// because they are used as function pointers.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern short VECMixdownToFile([In, MarshalAs(UnmanagedType.LPWStr)] string path, int userkey, IntPtr ptr, VECMixdownProgress progress, VECMixdownCompletion completion);

        // Audio placement

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern short VECCreateAudioPlacement([In, MarshalAs(UnmanagedType.LPWStr)] string path, VETimeRange partRange, double clipOffset, int userkey, out IntPtr placement);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetVocaloidPartFade(IntPtr placement, double fadeTime);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VECSetAudioPartFade(IntPtr placement);

        /// <summary>
        /// Adding and replacing a placement both pass the handle from VECCreateAudioPlacement along
        /// with the track index.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern short VECAddAudioPlacement(uint trackIndex, IntPtr placement);

        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern short VECReplaceAudioPlacement(uint trackIndex, IntPtr placement);

        /// <summary>
        /// Removal identifies the placement by the userkey given at creation, not by its handle.
        /// </summary>
        [DllImport("vec", CallingConvention = CallingConvention.Cdecl)]
        public static extern short VECRemoveAudioPlacement(uint trackIndex, int userkey);
    }
}
