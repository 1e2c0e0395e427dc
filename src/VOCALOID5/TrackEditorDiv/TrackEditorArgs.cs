/*
 * Small data holders passed with track editor view updates. They say where to draw a part-division
 * line, whether a time signature is being edited in place, and what state a time-signature drag is
 * in. During a drag, TimeSigList keeps the dragged signatures sorted by bar, and each TimeSig
 * pairs one of them with a preview bar number that can change without touching the signature.
 */
using System.Collections.Generic;
using System.Linq;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// パート分割線の表示位置（Track が null か Time が負なら非表示）
    /// </summary>
    public class DividePartLineArgs
    {
        public WIVSMTrack Track { get; }
        public int Time { get; }

        public DividePartLineArgs(WIVSMTrack track, int time)
        {
            Track = track;
            Time = time;
        }
    }

    /// <summary>
    /// 拍子の直接編集の表示状態
    /// </summary>
    public class EditableTimeSigArgs
    {
        public bool IsShow { get; }
        public WIVSMTimeSig TimeSig { get; }

        public EditableTimeSigArgs(bool isShow, WIVSMTimeSig timeSig)
        {
            IsShow = isShow;
            TimeSig = timeSig;
        }
    }

    /// <summary>
    /// 拍子ドラッグのプレビュー情報
    /// </summary>
    public class DragTimeSigsArgs
    {
        public DragTimeSigsState State { get; set; } = DragTimeSigsState.Idle;
        public int PosBarDiff { get; set; }
        public TimeSigList TimeSigs { get; set; }
    }

    /// <summary>
    /// ドラッグ中の拍子（小節位置はプレビュー用の写し）
    /// </summary>
    public class TimeSig
    {
        public WIVSMTimeSig VSMTimeSig { get; }
        public int PosBar { get; set; }

        public TimeSig(WIVSMTimeSig timeSig)
        {
            VSMTimeSig = timeSig;
            // Starts as a copy of the signature's bar; setting PosBar changes only this preview
            // value.
            PosBar = timeSig.PosBar;
        }
    }

    /// <summary>
    /// ドラッグ開始時に選択されていた拍子の一覧。添字で取り出すたびに新しい TimeSig を返す
    /// </summary>
    public class TimeSigList
    {
        public List<WIVSMTimeSig> VSMTimeSigs { get; }

        public TimeSigList(IEnumerable<WIVSMTimeSig> timeSigs)
        {
            // Sorted by bar once at construction, so index 0 is the earliest signature.
            VSMTimeSigs = timeSigs.OrderBy(t => t.PosBar).ToList();
        }

        public int Count => VSMTimeSigs.Count;

        /// <summary>
        /// Because each call makes a new object, a PosBar set on one result is gone on the next
        /// list[i].
        /// </summary>
        public TimeSig this[int index] => new TimeSig(VSMTimeSigs[index]);
    }
}
