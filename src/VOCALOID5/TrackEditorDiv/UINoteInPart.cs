/*
 * Draws one note as a filled rectangle inside a MIDI part block, skipping notes whose start tick
 * lies outside the part. Ticks scale horizontally by WidthPerTick, and pitch picks one of
 * MaxKeyCount equal-height rows.
 */
using Ralleria.VOCALOID.VSM;
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class UINoteInPart : UIElement
    {
        private Rect _rect;
        public WIVSMNote Note { get; set; }
        public int Time { get; set; }
        public int Length { get; set; }
        public int Number { get; set; }

        public WIVSMMidiPart Part { get; set; }
        public int PartLength { get; set; }
        public double UIMIDIPartWidth { get; set; }
        public double UIMIDIPartHeight { get; set; }
        public double WidthPerTick { get; set; }
        public Brush Background { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            int partStartTime = Part.AbsPosition.Tick;
            int partEndTime = partStartTime + Part.Duration.Tick;
            // The range is half-open: for a part at tick 480 with duration 960, notes starting at
            // ticks 480 through 1439 are drawn.
            if (Time < partStartTime || partEndTime <= Time)
            {
                return;
            }

            _rect.Width = Length * WidthPerTick;
            _rect.Height = UIMIDIPartHeight / MainViewModel.MaxKeyCount;
            // X uses Time as given, not offset by the part's start tick.
            _rect.X = Time * WidthPerTick;
            // Y is measured down from the block's bottom edge, so higher Number values sit higher;
            // a note at MinKeyNumber has its bottom edge at the full height.
            _rect.Y = UIMIDIPartHeight - (Number - MainViewModel.MinKeyNumber + 1) * _rect.Height;

            var streamGeometry = new StreamGeometry();
            using (var ctx = streamGeometry.Open())
            {
                var rect = _rect;
                // The figure starts at TopLeft, and the three buffered corners close it clockwise.
                ctx.BeginFigure(rect.TopLeft, true, true);
                _points[0] = rect.TopRight;
                _points[1] = rect.BottomRight;
                _points[2] = rect.BottomLeft;
                // Edges are not stroked, matching the null pen used when drawing.
                ctx.PolyLineTo(_points, false, true);
            }
            // Freezing makes the geometry unmodifiable, so WPF need not track changes to it.
            streamGeometry.Freeze();

            dc.DrawGeometry(Background, null, streamGeometry);
        }

        /// <summary>
        /// Shared buffer for the three corners after TopLeft, overwritten on each render.
        /// </summary>
        private Point[] _points = new Point[3];
    }
}
