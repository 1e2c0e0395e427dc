using System;
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// The copy of a note shown while it is dragged or resized; the Original* values are those
    /// at the start of the drag. It is not positioned on its canvas: it draws itself where its
    /// Time (relative to the note's part), Length and Number put it.
    /// </summary>
    public class UIThumbNote : UIControl
    {
        public WIVSMNote Note { get; set; }

        public int OriginalTime { get; set; }

        public int Length { get; set; }

        public int OriginalLength { get; set; }

        public int Number { get; set; }

        public int OriginalNumber { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (Note == null)
            {
                return;
            }
            int partTick = Note.AbsPosition.Tick - Note.RelPosition.Tick;
            var rect = new Rect((partTick + Time) * WidthPerTick, (MainViewModel.MaxKeyNumber - Number) * Height,
                Math.Max(Length * WidthPerTick, 0), Height);
            dc.DrawRectangle(Background, null, rect);
        }
    }
}
