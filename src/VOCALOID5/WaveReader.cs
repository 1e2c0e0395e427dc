/*
 * Reads a RIFF/WAVE file into one Int16 array per channel and keeps its format for the getters.
 * ReadWave resets all state, checks the RIFF and WAVE tags, then walks the chunks until it has
 * both "fmt " and "data", skipping any other; only uncompressed 16-bit, 44100 Hz, mono or stereo
 * audio is accepted. The getters report what the last ReadWave found.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class WaveReader
    {
        string _waveFilePath;
        WaveHeaderArgs _waveHeaderArgs;

        public List<Int16[]> WaveDatas { get; private set; }
        = new List<Int16[]>();

        public WaveReadError ReadWave(string waveFilePath, bool onlyFmtChunk = false)
        {
            _waveFilePath = waveFilePath;
            _waveHeaderArgs = new WaveHeaderArgs();
            // Cleared before any check, so a failed read never leaves samples from an earlier
            // file.
            this.WaveDatas.Clear();

            if (!File.Exists(waveFilePath)) { return WaveReadError.FileNotExist; }

            using (var fs = new FileStream(waveFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    BinaryReader br = new BinaryReader(fs);

                    System.Text.Encoding enc = System.Text.Encoding.ASCII;
                    String RIFF = enc.GetString(br.ReadBytes(4));
                    Int32 FileSize = BitConverter.ToInt32(br.ReadBytes(4), 0);
                    String WAVE = enc.GetString(br.ReadBytes(4));

                    if ((RIFF != "RIFF") | (WAVE != "WAVE")) { fs.Close(); return WaveReadError.InvalidFormat; }

                    while ((_waveHeaderArgs.FormatChunk == null) || (_waveHeaderArgs.DataChunk == null))
                    {
                        String chunk = enc.GetString(br.ReadBytes(4));
                        if (chunk.ToLower().CompareTo("fmt ") == 0)
                        {
                            _waveHeaderArgs.FormatChunk = chunk;
                            _waveHeaderArgs.FormatChunkSize = BitConverter.ToInt32(br.ReadBytes(4), 0);
                            _waveHeaderArgs.FormatID = BitConverter.ToInt16(br.ReadBytes(2), 0);
                            _waveHeaderArgs.Channel = BitConverter.ToInt16(br.ReadBytes(2), 0);
                            _waveHeaderArgs.SampleRate = BitConverter.ToInt32(br.ReadBytes(4), 0);
                            _waveHeaderArgs.BytePerSec = BitConverter.ToInt32(br.ReadBytes(4), 0);
                            _waveHeaderArgs.BlockSize = BitConverter.ToInt16(br.ReadBytes(2), 0);
                            _waveHeaderArgs.BitPerSample = BitConverter.ToInt16(br.ReadBytes(2), 0);

                            if (_waveHeaderArgs.FormatID != 1 || _waveHeaderArgs.Channel < 1 || _waveHeaderArgs.Channel > 2 || _waveHeaderArgs.SampleRate != 44100 || _waveHeaderArgs.BitPerSample != 16)
                            {
                                fs.Close();
                                return WaveReadError.InvalidFormat;
                            }

                            // The format fields read above take 16 bytes; a longer chunk, say of
                            // size 18, has its remaining 2 bytes skipped.
                            int fChunkRest = _waveHeaderArgs.FormatChunkSize - 16;
                            if (fChunkRest > 0) { fs.Seek(fChunkRest, SeekOrigin.Current); }

                        }
                        else if (chunk.ToLower().CompareTo("data") == 0)
                        {
                            _waveHeaderArgs.DataChunk = chunk;
                            _waveHeaderArgs.DataChunkSize = BitConverter.ToInt32(br.ReadBytes(4), 0);

                            // With onlyFmtChunk only the data size is recorded and no samples are
                            // read.
                            if (!onlyFmtChunk)
                            {
                                // A data chunk met before the fmt chunk leaves Channel at 0 and
                                // fails here, as does a size larger than the bytes left in the
                                // file.
                                if (_waveHeaderArgs.Channel < 1 || _waveHeaderArgs.DataChunkSize < 0 || _waveHeaderArgs.DataChunkSize > fs.Length - fs.Position)
                                {
                                    fs.Close();
                                    return WaveReadError.OtherException;
                                }

                                // Interleaved samples are split per channel: a 16-byte stereo
                                // chunk holds 16 / (2 * 2) = 4 frames read as L, R, L, R; bytes
                                // past the last whole frame are not read.
                                int frames = _waveHeaderArgs.DataChunkSize / (_waveHeaderArgs.Channel * 2);
                                for (int i = 0; i < _waveHeaderArgs.Channel; ++i)
                                {
                                    this.WaveDatas.Add(new Int16[frames]);
                                }

                                for (int i = 0; i < frames; ++i)
                                {
                                    for (int j = 0; j < _waveHeaderArgs.Channel; ++j)
                                    {
                                        WaveDatas[j][i] = br.ReadInt16();
                                    }
                                }
                            }
                        }
                        else
                        {
                            Int32 size = BitConverter.ToInt32(br.ReadBytes(4), 0);
                            if (0 < size)
                            {
                                // Chunks are word-aligned, so an odd size is padded by one byte: a
                                // size of 5 skips 6.
                                fs.Seek(size + (size & 1), SeekOrigin.Current);
                            }
                        }
                    }
                }
                catch { fs.Close(); return WaveReadError.OtherException; }
            }

            int frameBytes = _waveHeaderArgs.SampleRate * _waveHeaderArgs.BlockSize;
            // Duration in ms from bytes per second: 176400 data bytes at 44100 Hz with BlockSize 4
            // give 176400 / 176400 * 1000 = 1000 ms.
            _waveHeaderArgs.PlayTimeMsec = ((double)_waveHeaderArgs.DataChunkSize * 1.0 / (double)frameBytes) * 1000.0;

            return WaveReadError.None;
        }

        public double GetPlayTime() { return _waveHeaderArgs.PlayTimeMsec; }

        public int GetChannel() { return _waveHeaderArgs.Channel; }

        public int GetSampleRate() { return _waveHeaderArgs.SampleRate; }

        /// <summary>
        /// Counted from the header's data size and block size, so it holds even when onlyFmtChunk
        /// skipped the samples.
        /// </summary>
        public int GetFrameLength() { return _waveHeaderArgs.DataChunkSize / _waveHeaderArgs.BlockSize; }
    }
}
