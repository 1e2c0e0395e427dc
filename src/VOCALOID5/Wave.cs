using System.Collections.Generic;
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
                _totalLength += (ulong)(_data[i].left.Length);
            }
        }

        public bool isEmpty()
        {
            return (_totalLength <= _posTotal);
        }
    }
}
