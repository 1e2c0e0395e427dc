/*
 * Tracks the audio devices that the VEC engine reports and the device config currently in use, and
 * picks, checks and applies that config. ReloadAudioDeviceList fills the device list. The current
 * device is never stored as an index: each read of AudioDeviceIndex searches the list for the GUID
 * in _audioDeviceConfig, and -1 means no device. SetupDevice refreshes that device, fits its
 * sample rate to one the device lists and pushes the config to the engine through SetDeviceConfig.
 * If any step fails, AutoSelectDevice tries each listed device in order with default settings.
 * Call ReloadAudioDeviceList before SetupDevice, since every device lookup searches the list it
 * builds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    namespace VOCALOID5
    {
        public class AudioDeviceManager
        {
            /// <summary>
            /// kHyphenString is what the stereo-out channel queries return when the engine is
            /// connected in a mode other than StandAlone. kAudioDeviceNoneString is what
            /// CurrentDeviceDisplayName shows when no device is current.
            /// </summary>
            public const string kHyphenString = "-";
            public const string kAudioDeviceNoneString = "No Device";
            /// <summary>
            /// Default hardware channel indexes that SetupDefaultChannel places in the two channel
            /// slots: master left on channel 0 and master right on channel 1.
            /// </summary>
            public const uint StereoOutMasterL = 0;
            public const uint StereoOutMasterR = 1;

            /// <summary>
            /// Defaults used by SelectValidAudioDevice: non-DS devices get 2048 buffer samples, and
            /// every device starts at 44100 Hz until UpdateSamplingRate replaces the rate with one
            /// the device lists.
            /// </summary>
            private const uint _kDefaultBufferSize = 2048;
            private const int _kDefaultSampleRate = 44100;

            /// <summary>
            /// DefaultBufferSizeIndex 3 selects 2048 from this table, so DS and other devices start
            /// with the same buffer size.
            /// </summary>
            public static uint[] DSBufferSizes { get; } = { 256, 512, 1024, 2048, 4096 };
            public const uint DefaultBufferSizeIndex = 3;

            /// <summary>
            /// Devices the engine returned on the last ReloadAudioDeviceList. Positions in this
            /// list are the indexes used by the public methods and by AudioDeviceIndex.
            /// </summary>
            private List<Ralleria.VOCALOID.AudioEngine.VEC.VEAudioDevice> _audioDevices = new List<Ralleria.VOCALOID.AudioEngine.VEC.VEAudioDevice>();

            /// <summary>
            /// Engine index for each entry of _audioDevices, kept in the same order. Devices the
            /// engine fails to return are skipped, so the two numberings can differ: if engine
            /// device 1 fails, list entry 1 holds engine device 2.
            /// </summary>
            private List<ushort> _audioDeviceEngineIndexes = new List<ushort>();

            /// <summary>
            /// The current config. Its guid picks the current device, device_type chooses between
            /// the DS and ASIO paths, and ci holds the channel map. IsNoDevice is true whenever the
            /// guid matches no listed device.
            /// </summary>
            private Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig _audioDeviceConfig;

            public Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig AudioDeviceConfig
            {
                get => _audioDeviceConfig;
                set => _audioDeviceConfig = value;
            }

            /// <summary>
            /// index is a position in the list, not an engine index.
            /// </summary>
            public Ralleria.VOCALOID.AudioEngine.VEC.VEAudioDevice GetAudioDevice(int index)
            {
                return _audioDevices[index];
            }

            public int GetAudioDeviceCount()
            {
                return _audioDevices.Count;
            }

            /// <summary>
            /// Needs a current device: when IsNoDevice is true the index is -1, and the list
            /// indexer throws.
            /// </summary>
            public Ralleria.VOCALOID.AudioEngine.VEC.VEAudioDevice GetCurrentAudioDevice()
            {
                return _audioDevices[AudioDeviceIndex];
            }

            /// <summary>
            /// Recomputed by a linear GUID search on every read, so a change to the guid or to the
            /// list takes effect at once.
            /// </summary>
            int AudioDeviceIndex
            {
                get
                {
                    return GetAudioDeviceIndexWithGUID(_audioDeviceConfig.guid);
                }
            }

            public bool IsNoDevice()
            {
                return AudioDeviceIndex == -1;
            }

            /// <summary>
            /// Returns the first device whose GUID matches according to VEC.equals, or -1 if none
            /// matches.
            /// </summary>
            int GetAudioDeviceIndexWithGUID(Ralleria.VOCALOID.AudioEngine.VEC.GUID guid)
            {
                for (var i = 0; i < _audioDevices.Count; i++)
                {
                    if (Ralleria.VOCALOID.AudioEngine.VEC.equals(_audioDevices[i].guid, guid))
                    {
                        return i;
                    }
                }
                return -1;
            }

            /// <summary>
            /// SetupDevice sets this to true once device setup has run.
            /// </summary>
            public bool AcceptComboBoxIndexChange { get; set; }

            /// <summary>
            /// Returns the hardware channel index of the slot that feeds master left when lr is 0,
            /// and master right for any other lr. It returns -1 when the engine is not StandAlone,
            /// for DS devices (they carry no channel map), when there is no device, or when no slot
            /// has that source. A null App.AudioEngine falls through to the config checks. With the
            /// default channel map, lr 0 gives 0 and lr 1 gives 1.
            /// </summary>
            public int StereoOutChannelIndex(int lr)
            {
                var audioe = App.AudioEngine;
                if ((audioe != null) &&
                    (audioe.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone))
                {
                    return -1;
                }
                if (_audioDeviceConfig.device_type == (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioDeviceType.VE_DS_DEVICE || IsNoDevice())
                {
                    return -1;
                }
                for (int i = 0; i < _audioDeviceConfig.ci.channel_count; i++)
                {
                    if (_audioDeviceConfig.ci.channels[i].channel_source == (lr == 0 ? (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioChannelSource.VE_CH_SRC_MASTER_L : (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioChannelSource.VE_CH_SRC_MASTER_R))
                    {
                        return (int)_audioDeviceConfig.ci.channels[i].channel_index;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Runs the same search as StereoOutChannelIndex but returns the channel name. It gives
            /// a hyphen when the engine is not StandAlone and "" in the other fallback cases.
            /// Formatting with "{0}" turns a null name into "".
            /// </summary>
            public string StereoOutChannelName(int lr)
            {
                var audioe = App.AudioEngine;
                if ((audioe != null) &&
                    (audioe.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone))
                {
                    return kHyphenString;
                }
                if (_audioDeviceConfig.device_type == (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioDeviceType.VE_DS_DEVICE || IsNoDevice())
                {
                    return "";
                }
                for (int i = 0; i < _audioDeviceConfig.ci.channel_count; i++)
                {
                    if (_audioDeviceConfig.ci.channels[i].channel_source == (lr == 0 ? (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioChannelSource.VE_CH_SRC_MASTER_L : (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioChannelSource.VE_CH_SRC_MASTER_R))
                    {
                        return string.Format("{0}", _audioDeviceConfig.ci.channels[i].name);
                    }
                }
                return "";
            }

            /// <summary>
            /// Lists the names of every configured slot in slot order, not only the master slots.
            /// The fallback cases return a one-element list, so callers always get at least one
            /// entry.
            /// </summary>
            public List<string> StereoOutChannelNames()
            {
                var names = new List<string>();
                var audioe = App.AudioEngine;
                if ((audioe != null) &&
                    (audioe.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone))
                {
                    names.Add(kHyphenString);
                    return names;
                }
                if (_audioDeviceConfig.device_type == (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioDeviceType.VE_DS_DEVICE || IsNoDevice())
                {
                    names.Add("");
                    return names;
                }
                for (int i = 0; i < _audioDeviceConfig.ci.channel_count; i++)
                {
                    var name = string.Format("{0}", _audioDeviceConfig.ci.channels[i].name);
                    names.Add(name);
                }
                return names;
            }

            /// <summary>
            /// True only when a current device exists and it is an ASIO device.
            /// </summary>
            public bool AudioDevicePanelEnabled()
            {
                if (IsNoDevice()) return false;
                return _audioDeviceConfig.device_type == (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioDeviceType.VE_ASIO_DEVICE;
            }

            /// <summary>
            /// Replaces the config with a freshly initialized one.
            /// </summary>
            public void Init()
            {
                _audioDeviceConfig = new Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig();
                _audioDeviceConfig.init();
            }

            /// <summary>
            /// Builds both new lists first and then assigns them together, so _audioDevices and
            /// _audioDeviceEngineIndexes stay aligned.
            /// </summary>
            public void ReloadAudioDeviceList()
            {
                var deviceList = new List<Ralleria.VOCALOID.AudioEngine.VEC.VEAudioDevice>();
                var engineIndexes = new List<ushort>();
                ushort num_devices = Ralleria.VOCALOID.AudioEngine.VEC.VECGetAudioDeviceCount();
                for (ushort i = 0; i < num_devices; i++)
                {
                    var device = new Ralleria.VOCALOID.AudioEngine.VEC.VEAudioDevice();
                    device.init();
                    ushort dum = 0;
                    // A nonzero return counts as success here. Devices that return zero are left
                    // out, which creates the gaps that _audioDeviceEngineIndexes records.
                    if (Ralleria.VOCALOID.AudioEngine.VEC.VECGetAudioDevice(i, dum, out device) != 0)
                    {
                        deviceList.Add(device);
                        engineIndexes.Add(i);
                    }
                }
                _audioDevices = deviceList;
                _audioDeviceEngineIndexes = engineIndexes;
                // If the current GUID is still in the new list, that device's entry is queried
                // again through ReloadAudioDeviceInfo.
                if ((_audioDevices.Count > 0) && !IsNoDevice())
                {
                    ReloadAudioDeviceInfo(AudioDeviceIndex);
                }
            }

            /// <summary>
            /// Builds a config from the saved settings without touching _audioDeviceConfig.
            /// Audio_DeviceGuid must hold a string that new Guid can parse, or the constructor
            /// throws. DS devices get no channels and take the saved buffer size only if it parses.
            /// Other devices get two slots set from the saved left and right channels. The sample
            /// rate is set only if the saved value parses.
            /// </summary>
            public Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig GetLastUseAudioDeviceConfig()
            {
                var deviceConfig = new Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig();
                deviceConfig.init();
                deviceConfig.device_type = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Auidio_DeviceType;
                deviceConfig.guid = Ralleria.VOCALOID.AudioEngine.VEC.Guid2GUID(new Guid(Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_DeviceGuid));
                uint buffersize;
                if (deviceConfig.device_type == (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioDeviceType.VE_DS_DEVICE)
                {
                    deviceConfig.ci.channel_count = 0;
                    if (uint.TryParse(Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_BufferSize, out buffersize))
                    {
                        deviceConfig.buffer_sample = buffersize;
                    }
                }
                else
                {
                    deviceConfig.ci.channel_count = 2;
                    deviceConfig.ci.channels[0].channel_index = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_StereoOutL;
                    deviceConfig.ci.channels[0].channel_group_index = 0;
                    deviceConfig.ci.channels[0].channel_source = (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioChannelSource.VE_CH_SRC_MASTER_L;
                    deviceConfig.ci.channels[1].channel_index = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_StereoOutR;
                    deviceConfig.ci.channels[1].channel_group_index = 0;
                    deviceConfig.ci.channels[1].channel_source = (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioChannelSource.VE_CH_SRC_MASTER_R;
                }
                uint samplingrate;
                if (uint.TryParse(Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_SamplingRate, out samplingrate))
                {
                    deviceConfig.sample_rate = samplingrate;
                }
                return deviceConfig;
            }

            /// <summary>
            /// First refreshes the current device, then fits its rate and applies the config.
            /// Failure at either step falls back to AutoSelectDevice with the not-found message
            /// enabled. The combo-box flag is set in every case.
            /// </summary>
            public void SetupDevice(Window window)
            {
                if (ReloadAudioDeviceInfo(AudioDeviceIndex))
                {
                    if (!UpdateSamplingRateAndSetDeviceConfig())
                    {
                        AutoSelectDevice(window, true);
                    }
                }
                else
                {
                    AutoSelectDevice(window, true);
                }
                AcceptComboBoxIndexChange = true;
            }

            /// <summary>
            /// Returns whether a usable device was found. When none is found, the message is
            /// parented to window, or to the main window if window is null.
            /// </summary>
            public bool AutoSelectDevice(Window window, bool showNoDeviceMessage)
            {
                bool ret = SelectValidAudioDevice();
                if (!ret)
                {
                    SetNoDevice();
                    if (showNoDeviceMessage)
                    {
                        Window errorWindow = window ?? Application.Current.MainWindow;
                        MessageBoxDeliverer.GeneralError(errorWindow, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_AudioDevice_NotFound);
                    }
                }
                return ret;
            }

            /// <summary>
            /// Resets only the GUID. Device type, sample rate, buffer size and channels stay as
            /// they were.
            /// </summary>
            void SetNoDevice()
            {
                _audioDeviceConfig.guid.init();
            }

            public bool ReloadDevice(uint sampleRate)
            {
                // Resets the engine, then adopts the requested rate and the buffer and channels the engine reports.
                // The stored device type and GUID are kept.
                Ralleria.VOCALOID.AudioEngine.VEC.VECResetDevice();
                if (!ReloadAudioDeviceInfo(AudioDeviceIndex))
                {
                    return false;
                }

                // Read only so that the buffer size and channel map the engine reports after the
                // reset can be copied.
                Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig tmp;
                tmp = default(Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig);
                Ralleria.VOCALOID.AudioEngine.VEC.VECGetAudioDeviceConfig(out tmp);

                // The requested rate can still be replaced by UpdateSamplingRate if the device
                // does not list it.
                _audioDeviceConfig.sample_rate = sampleRate;
                _audioDeviceConfig.buffer_sample = tmp.buffer_sample;
                _audioDeviceConfig.ci = tmp.ci;

                return UpdateSamplingRateAndSetDeviceConfig();
            }

            /// <summary>
            /// samplingRateIndex indexes the current device's reported sample-rate table, so a
            /// current device must exist.
            /// </summary>
            public uint GetCurrentDeviceSamplingRate(int samplingRateIndex)
            {
                return _audioDevices[AudioDeviceIndex].sri.sample_rates[samplingRateIndex];
            }

            /// <summary>
            /// Passes the config to the engine by ref. Here a zero return means success, unlike
            /// VECGetAudioDevice. On success the config takes the buffer size and channel map the
            /// engine returns; on failure the device is cleared. NotifyAudioDeviceChanged runs in
            /// both cases.
            /// </summary>
            public bool SetDeviceConfig()
            {
                bool ret;
                var tmp = new Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig();
                tmp.init();
                if (Ralleria.VOCALOID.AudioEngine.VEC.VECSetAudioDeviceConfig(ref _audioDeviceConfig, out tmp) == 0)
                {
                    ret = true;
                    _audioDeviceConfig.buffer_sample = tmp.buffer_sample;
                    _audioDeviceConfig.ci = tmp.ci;
                }
                else
                {
                    SetNoDevice();
                    ret = false;
                }
                NotifyAudioDeviceChanged();
                return ret;
            }

            void NotifyAudioDeviceChanged()
            {
            }

            /// <summary>
            /// With an empty list it returns true and changes nothing. A device that lists no rates
            /// gives false. Otherwise, if the config rate is not among the listed rates, the first
            /// listed rate is used. Example: config 44100 and device rates {48000, 96000} give
            /// 48000.
            /// </summary>
            private bool UpdateSamplingRate()
            {
                if (_audioDevices.Count == 0)
                {
                    return true;
                }
                var device = GetCurrentAudioDevice();
                if (device.sri.sample_rate_count == 0)
                {
                    return false;
                }
                var find = false;
                for (var i = 0; i < device.sri.sample_rate_count; i++)
                {
                    if (_audioDeviceConfig.sample_rate == device.sri.sample_rates[i])
                    {
                        find = true;
                        break;
                    }
                }
                if (!find)
                {
                    _audioDeviceConfig.sample_rate = device.sri.sample_rates[0];
                }
                return true;
            }

            /// <summary>
            /// Both steps must succeed. A device with no usable rate stops before the engine is
            /// called.
            /// </summary>
            public bool UpdateSamplingRateAndSetDeviceConfig()
            {
                if (!UpdateSamplingRate())
                {
                    return false;
                }
                if (!SetDeviceConfig())
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Tries devices in list order. For each one that refreshes, it copies the current
            /// config, puts in that device's type and GUID plus the default rate, buffer size and
            /// channels, and tries to apply it. The first success stops the loop.
            /// </summary>
            bool SelectValidAudioDevice()
            {
                bool ret = false;
                for (ushort i = 0; i < _audioDevices.Count; i++)
                {
                    if (ReloadAudioDeviceInfo(i))
                    {
                        var tmp = _audioDeviceConfig;
                        tmp.device_type = GetAudioDevice(i).device_type;
                        tmp.guid = GetAudioDevice(i).guid;
                        SetupDefaultSampleRate(ref tmp);
                        SetupDefaultBufferSize(ref tmp);
                        SetupDefaultChannel(ref tmp);

                        // Must be stored before applying, because UpdateSamplingRate and
                        // SetDeviceConfig work on the stored config and find the device by its
                        // GUID.
                        AudioDeviceConfig = tmp;
                        if (UpdateSamplingRateAndSetDeviceConfig())
                        {

                            ret = true;
                            break;
                        }
                    }
                }
                if (!ret)
                {
                    SetNoDevice();
                    NotifyAudioDeviceChanged();
                }
                return ret;
            }

            /// <summary>
            /// Not checked here. UpdateSamplingRate checks the rate against the device on the next
            /// UpdateSamplingRateAndSetDeviceConfig.
            /// </summary>
            public void SetAudioDeviceConfigSampleRate(uint sampleRate)
            {
                _audioDeviceConfig.sample_rate = sampleRate;
            }

            /// <summary>
            /// Returns text such as "ASIO:" followed by the device description, or "No Device".
            /// </summary>
            public string CurrentDeviceDisplayName() => IsNoDevice() ? kAudioDeviceNoneString : _audioDevices[AudioDeviceIndex].DisplayName();

            public static void SetupDefaultSampleRate(ref Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig config)
            {
                config.sample_rate = _kDefaultSampleRate;
            }

            /// <summary>
            /// Both branches currently give 2048: DSBufferSizes[3] for DS and _kDefaultBufferSize
            /// for the rest.
            /// </summary>
            public static void SetupDefaultBufferSize(ref Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig config)
            {
                if (config.device_type == (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioDeviceType.VE_DS_DEVICE)
                {
                    config.buffer_sample = DSBufferSizes[DefaultBufferSizeIndex];
                }
                else
                {
                    config.buffer_sample = _kDefaultBufferSize;
                }
            }

            /// <summary>
            /// DS configs carry no channel slots. Others get master L on channel 0 and master R on
            /// channel 1, both in group 0.
            /// </summary>
            public static void SetupDefaultChannel(ref Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig config)
            {
                if (config.device_type == (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioDeviceType.VE_DS_DEVICE)
                {
                    config.ci.channel_count = 0;
                }
                else
                {
                    config.ci.channel_count = 2;
                    config.ci.channels[0].channel_index = StereoOutMasterL;
                    config.ci.channels[0].channel_group_index = 0;
                    config.ci.channels[0].channel_source = (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioChannelSource.VE_CH_SRC_MASTER_L;
                    config.ci.channels[1].channel_index = StereoOutMasterR;
                    config.ci.channels[1].channel_group_index = 0;
                    config.ci.channels[1].channel_source = (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioChannelSource.VE_CH_SRC_MASTER_R;
                }
            }

            /// <summary>
            /// Turns a list index into its engine index. An index outside the list is passed on as
            /// a ushort cast. On a nonzero return the list entry is replaced with the fresh data.
            /// On failure the entry stays unchanged and false is returned.
            /// </summary>
            public bool ReloadAudioDeviceInfo(int index)
            {
                Ralleria.VOCALOID.AudioEngine.VEC.VEAudioDevice tmp;
                tmp = default(Ralleria.VOCALOID.AudioEngine.VEC.VEAudioDevice);
                tmp.init();
                ushort dum = 1;
                ushort engineIndex = (index >= 0 && index < _audioDeviceEngineIndexes.Count) ? _audioDeviceEngineIndexes[index] : (ushort)index;
                int ret = Ralleria.VOCALOID.AudioEngine.VEC.VECGetAudioDevice(engineIndex, dum, out tmp);
                if (ret != 0)
                {
                    _audioDevices[index] = tmp;
                }
                return ret != 0;
            }

            /// <summary>
            /// Returns the description of the first device whose GUID matches, or "" if none
            /// matches.
            /// </summary>
            string DeviceDescFromGUID(Ralleria.VOCALOID.AudioEngine.VEC.GUID guid)
            {
                foreach (var item in _audioDevices)
                {
                    if (Ralleria.VOCALOID.AudioEngine.VEC.equals(guid, item.guid))
                    {
                        return item.desc;
                    }
                }
                return "";
            }
        }

        public static class VEAudioDeviceExtension
        {
            /// <summary>
            /// Every type other than DS is labelled "ASIO".
            /// </summary>
            public static string DisplayName(this Ralleria.VOCALOID.AudioEngine.VEC.VEAudioDevice device)
            {
                return string.Format("{0}:{1}",
                                     device.device_type == (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioDeviceType.VE_DS_DEVICE ? "DS" : "ASIO",
                                     device.desc);
            }
        }

        public static class VEDeviceChannelInfoExtension
        {
            /// <summary>
            /// Returns the slot position holding the given hardware channel index, or -1. Only the
            /// first channel_count slots are checked.
            /// </summary>
            public static int GetIndexWithChannelIndex(this Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceChannelInfo ci, uint channel_index)
            {
                for (int i = 0; i < ci.channel_count; i++)
                {
                    if (ci.channels[i].channel_index == channel_index)
                    {
                        return i;
                    }
                }
                return -1;
            }
            /// <summary>
            /// Returns the slot position, not the hardware channel index that StereoOutChannelIndex
            /// returns, or -1 if no slot has that master source.
            /// </summary>
            public static int GetIndexWithMasterLR(this Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceChannelInfo ci, int lr)
            {
                for (int i = 0; i < ci.channel_count; i++)
                {
                    if (ci.channels[i].channel_source == (lr == 0 ? (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioChannelSource.VE_CH_SRC_MASTER_L : (uint)Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioChannelSource.VE_CH_SRC_MASTER_R))
                    {
                        return i;
                    }
                }
                return -1;
            }
        }


        /// <summary>
        /// Bundles a part with a user key, an effect-bypass flag and a path. The constructor copies
        /// the four arguments unchanged.
        /// </summary>
        class VEPartMixdownInfo
        {
            public Ralleria.VOCALOID.VSM.WIVSMPart part;
            public int userkey;
            public bool bypassEffect;
            public string path;

            public VEPartMixdownInfo(Ralleria.VOCALOID.VSM.WIVSMPart part, int userkey, bool bypassEffect, string path)
            {
                this.part = part;
                this.userkey = userkey;
                this.bypassEffect = bypassEffect;
                this.path = path;
            }
        }

    }
}
