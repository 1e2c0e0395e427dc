using System;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// 音素を表す構造体
    /// </summary>
    public struct PhonemeDuration
    {
        /// <summary>
        /// 開始フレーム
        /// </summary>
        public Int64 BeginFrame;
        /// <summary>
        /// 終了フレーム
        /// </summary>
        public Int64 EndFrame;
        /// <summary>
        /// 音素
        /// </summary>
        public string Phoneme;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="beginFrame">開始フレーム</param>
        /// <param name="endFrame">終了フレーム</param>
        /// <param name="phoneme">音素</param>
        public PhonemeDuration(Int64 beginFrame, Int64 endFrame, string phoneme)
        {
            // The frames are stored unchecked, so EndFrame may precede BeginFrame if the caller
            // passes them that way.
            BeginFrame = beginFrame;
            EndFrame = endFrame;
            Phoneme = phoneme;
        }
    }
}
