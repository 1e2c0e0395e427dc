// The editor's logic that runs without WPF (src/VOCALOID5): enum display names and grid values,
// the mixer's dB rules, tick arithmetic, WAV reading and the installed-contents list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralleria.VOCALOID.VOCALOID5;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
using Ralleria.VOCALOID.VSM;
using Xunit;

namespace Tests
{
    public class AppLogicTests : IDisposable
    {
        readonly string wav = Path.Combine(Path.GetTempPath(), "apptest-" + Guid.NewGuid().ToString("N") + ".wav");

        public void Dispose()
        {
            File.Delete(wav);
        }

        // The quantize menu shows ItemName; the grid is a whole note (1920 ticks) over Denom.
        [Fact]
        public void QuantizeNameAndGrid()
        {
            var quantize = QuantizeTypeEnum.Eighth_Triplet;
            Assert.Equal("1/8T", quantize.GetItemName());
            Assert.Equal(160, (int)(1920d / quantize.GetDenom()));
        }

        // The converters turn a shown name back into its value, so names must be set and distinct.
        [Fact]
        public void EnumItemNamesAreDistinct()
        {
            foreach (var type in new[] { typeof(QuantizeTypeEnum), typeof(ControlParameterTypeEnum) })
            {
                var names = Enum.GetValues(type).Cast<Enum>().Select(e => e.GetItemName()).ToList();
                Assert.DoesNotContain(null, names);
                Assert.Equal(names.Count, names.Distinct().Count());
            }
        }

        // Every lane but Velocity and Mouth (note properties) has its own controller.
        [Fact]
        public void ControlParameterLanesMapToDistinctControllers()
        {
            var lanes = Enum.GetValues(typeof(ControlParameterTypeEnum)).Cast<ControlParameterTypeEnum>()
                .Where(t => t != ControlParameterTypeEnum.Velocity && t != ControlParameterTypeEnum.Mouth);
            var controllers = lanes.Select(Common.CtrlParamTypeToVSMControllerType).ToList();

            Assert.DoesNotContain(VSMControllerType.Unknown, controllers);
            Assert.Equal(controllers.Count, controllers.Distinct().Count());
            Assert.Equal(VSMControllerType.Unknown, Common.CtrlParamTypeToVSMControllerType(ControlParameterTypeEnum.Mouth));
            Assert.Equal("Pitch Bend", ControlParameterTypeEnum.PitchBend.GetItemName());
        }

        // The mixer shows CalcDB(1 - position) and sets the position of typed dB by CalcVolume.
        [Fact]
        public void FaderPositionAndDecibelsAreInverse()
        {
            Assert.Equal(6.0, Common.CalcDB(1 - 1.0), 9);
            double zeroDb = Common.CalcVolume(0.0);
            Assert.InRange(zeroDb, 0.5, 1.0);
            Assert.Equal(0.0, Common.CalcDB(1 - zeroDb), 9);
        }

        [Fact]
        public void FaderBottomIsSilenceAndTheFloorIsVolumeMinDB()
        {
            Assert.Equal(double.NegativeInfinity, Common.CalcDB(1 - 0.0));
            Assert.Equal(Common.VolumeMinDB, Common.CalcDB(1 - 0.001));
            Assert.Equal(0.0, Common.CalcVolume(Common.VolumeMinDB));
            Assert.Equal(0.0, Common.CalcVolume(-120.0));
        }

        // Positions and lengths in ticks.
        [Fact]
        public void TickArithmeticKeepsPositionsAndLengthsApart()
        {
            VSMAbsTick end = new VSMAbsTick(480) + new VSMRelTick(120);
            VSMRelTick length = end - new VSMAbsTick(1920);

            Assert.Equal(new VSMAbsTick(600), end);
            Assert.Equal(-1320, length.Tick);
            Assert.False(new VSMAbsTick(5).Equals(new VSMRelTick(5)));
            Assert.Equal(49, (new VSMRelTick(99) * 0.5).Tick);
        }

        // Track-editor moves, drops and clicks snap to the quantize grid; widths and
        // hit boxes (flag true) stay raw, so a 5 px handle is some ticks wide.
        [Fact]
        public void TrackEditorPositionsSnapUnlessRaw()
        {
            var vm = new TrackEditorViewModel();
            int raw = (int)(131 / vm.WidthPerTick);

            Assert.Equal(raw, vm.CalcViewPositionToTick(131, true));
            Assert.Equal(raw - raw % vm.TickPerQuantize, vm.CalcViewPositionToTick(131));
            Assert.NotEqual(raw, vm.CalcViewPositionToTick(131));
            Assert.True(vm.CalcViewPositionToTick(5, true) > 0);
        }

        // The repeat range is ordered whichever marker was set last.
        [Theory]
        [InlineData(960, 480)]
        [InlineData(480, 960)]
        public void LoopRangeNormalizeOrdersTheMarkers(int begin, int end)
        {
            var range = new VSMLoopRange(begin, end);
            range.Normalize();
            Assert.Equal(480, range.TickBegin);
            Assert.Equal(960, range.TickEnd);
        }

        // A 16-bit WAV: fmt with 2 extension bytes, a LIST chunk of `list` bytes (padded to even),
        // then data cut by `cut` bytes.
        static byte[] Wav(string riff, int rate, short channels, short[] samples, int cut, int list = 4)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(riff.ToCharArray());
            w.Write(0);
            w.Write("WAVEfmt ".ToCharArray());
            w.Write(18);
            w.Write((short)1);
            w.Write(channels);
            w.Write(rate);
            w.Write(rate * channels * 2);
            w.Write((short)(channels * 2));
            w.Write((short)16);
            w.Write((short)0);
            w.Write("LIST".ToCharArray());
            w.Write(list);
            w.Write(new byte[list + (list & 1)]);
            w.Write("data".ToCharArray());
            w.Write(samples.Length * 2);
            foreach (short s in samples)
                w.Write(s);
            byte[] bytes = ms.ToArray();
            Array.Resize(ref bytes, bytes.Length - cut);
            return bytes;
        }

        // A dropped or edited WAV is read into one array per channel, also when a
        // chunk before the data has an odd size and so a pad byte.
        [Theory]
        [InlineData(4)]
        [InlineData(3)]
        public void ReadsStereoWaveIntoChannels(int list)
        {
            File.WriteAllBytes(wav, Wav("RIFF", 44100, 2, new short[] { 1, -1, 2, -2, 3, -3 }, 0, list));
            var reader = new WaveReader();

            Assert.Equal(WaveReadError.None, reader.ReadWave(wav));
            Assert.Equal(new short[] { 1, 2, 3 }, reader.WaveDatas[0]);
            Assert.Equal(new short[] { -1, -2, -3 }, reader.WaveDatas[1]);
            Assert.Equal(3, reader.GetFrameLength());
            Assert.Equal(3 * 1000.0 / 44100, reader.GetPlayTime(), 9);
        }

        [Theory]
        [InlineData("RIFX", 44100, 0, false, (int)WaveReadError.InvalidFormat)]
        [InlineData("RIFF", 48000, 0, false, (int)WaveReadError.InvalidFormat)]
        [InlineData("RIFF", 44100, 2, false, (int)WaveReadError.OtherException)]
        [InlineData("RIFF", 44100, 2, true, (int)WaveReadError.None)]
        [InlineData("RIFF", 44100, 20, true, (int)WaveReadError.OtherException)]
        public void BadOrTruncatedWaveIsRefused(string riff, int rate, int cut, bool onlyFmtChunk, int expected)
        {
            File.WriteAllBytes(wav, Wav(riff, rate, 2, new short[] { 1, -1, 2, -2, 3, -3 }, cut));
            Assert.Equal((WaveReadError)expected, new WaveReader().ReadWave(wav, onlyFmtChunk));
        }

        [Fact]
        public void MissingWaveFileIsReported()
        {
            Assert.Equal(WaveReadError.FileNotExist, new WaveReader().ReadWave(wav));
        }
    }
}
