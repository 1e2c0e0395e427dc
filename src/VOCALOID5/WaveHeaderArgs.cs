/*
 * Holds the fields of a RIFF WAVE header: chunk tags and sizes, format code, channels, sample
 * rate, byte rate, block size and bits per sample.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// ヘッダ情報格納用の構造体
    /// </summary>
    public struct WaveHeaderArgs
    {
        public string FormatChunk;
        public int FormatChunkSize;
        public short FormatID;
        public short Channel;
        public int SampleRate;
        public int BytePerSec;
        /// <summary>
        /// In the WAVE format, block size is channels times bits per sample over 8, so 16-bit
        /// stereo gives 4, and byte rate is sample rate times block size, 44100 × 4 = 176400.
        /// </summary>
        public short BlockSize;
        public short BitPerSample;
        public string DataChunk;
        public int DataChunkSize;

        /// <summary>
        /// Wave全長の再生時間[msec]
        /// </summary>
        public double PlayTimeMsec;
    }
}
