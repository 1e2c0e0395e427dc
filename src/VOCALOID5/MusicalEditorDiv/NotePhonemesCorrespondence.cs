using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// 音符と音素の対応情報を示す構造体
    /// </summary>
    public struct NotePhonemesCorrespondence
    {
        /// <summary>
        /// 音符
        /// </summary>
        public WIVSMNote Note;
        /// <summary>
        /// 開始の音素のインデックス
        /// </summary>
        public int BeginIndex;
        /// <summary>
        /// 終了の音素のインデックス
        /// </summary>
        public int EndIndex;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="note">音符</param>
        /// <param name="beginIndex">開始の音素のインデックス</param>
        /// <param name="endIndex">終了の音素のインデックス</param>
        public NotePhonemesCorrespondence(WIVSMNote note, int beginIndex, int endIndex)
        {
            // The indices are stored as given; nothing here checks that BeginIndex is no greater
            // than EndIndex.
            Note = note;
            BeginIndex = beginIndex;
            EndIndex = endIndex;
        }
    }
}
