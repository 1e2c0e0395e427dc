using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.G2PA
{
    /// <summary>
    /// One syllable of a candidate reading and its phonemes.
    /// </summary>
    public class SyllableArgs
    {
        public string syllable;
        public string phoneme;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SyllableData
    {
        public string syllable;
        public string phonemes;
    }

    /// <summary>
    /// The syllables passed to G2PAManager.SetSyllables, one slot per syllable.
    /// </summary>
    public class SyllablesData
    {
        internal SyllableData[] _data;

        public void initializeData(int count)
        {
            _data = new SyllableData[count];
        }

        public void setSyllableData(SyllableData data, int index)
        {
            _data[index] = data;
        }

        public int dataSize()
        {
            return _data.Length;
        }
    }
}
