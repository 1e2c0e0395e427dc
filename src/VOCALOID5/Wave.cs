/*
 * Holds a guide's audio as a list of stereo chunks and exposes them as per-channel jagged arrays
 * for playback. GuideWave sums the chunks' left lengths into a total, and isEmpty reports true
 * once the sample position reaches it; an empty list gives a total of 0, so it is empty from the
 * start. GuideSync, the play flags and the frame indexes are shared state for callers to
 * coordinate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5
{
    struct WaveData
    {
        public float[] left;
        public float[] right;

        public WaveData(int length)
        {
            left = new float[length];
            right = new float[length];
        }
    }

    class GuideWave
    {
        private uint _busNo;
        private int _dataIndex;         // _dataのインデックス
        private int _posInData;         // _data[_dataIndex]内のオフセット
        private ulong _posTotal;        // Wave全体の進行度[sample]
        private ulong _totalLength;     // Wave全体の長さ[sample]
        private List<WaveData> _data;

        public uint BusNo { get { return _busNo; } }

        public GuideWave(uint busNo, List<WaveData> data)
        {
            _busNo = busNo;
            _data = data;
            _dataIndex = 0;
            _posTotal = 0;
            _posInData = 0;
            _totalLength = 0;

            for (int i = 0; i < _data.Count; i++)
            {
                // Only left lengths count toward the total; arrays from WaveData's constructor
                // have equal left and right lengths.
                _totalLength += (ulong)(_data[i].left.Length);
            }
            // Chunks of 1024 and 512 samples give a total of 1536, ChannelsCount 2 and
            // ElementsCount 1024. The arrays are the chunks' own arrays, not copies.
            Waves = new WaveChannels { left = _data.Select(d => d.left).ToArray(), right = _data.Select(d => d.right).ToArray(), ElementsCount = _data.Count == 0 ? 0 : _data.Max(d => d.left.Length) };
        }

        public bool isEmpty()
        {
            return (_totalLength <= _posTotal);
        }

        /// <summary>
        /// The guide's waves as the engine callback plays them: one left/right array per wave.
        /// </summary>
        public class WaveChannels
        {
            public float[][] left;
            public float[][] right;
            public int ChannelsCount { get { return left.Length; } }
            public int ElementsCount;
        }

        public WaveChannels Waves { get; }

        public object GuideSync { get; } = new object();
        public bool IsStartedPlay { get; set; }
        public bool IsEndedPlay { get; set; }
        public long PreservedframeIndex { get; set; }
        public long FrameIndex { get; set; } = -1;
    }
}
