/*
 * WPF controls that draw an editor's pieces straight into OnRender: breakpoint dots and the lines
 * joining them on a value lane, copies of those that also keep Original* values, measure and beat
 * lines, part boxes with a name and a progress fill, audio waveform segments, and recorded notes.
 * Most controls turn an integer Value into a pixel height with the same formula: the lane height
 * less the 5-pixel dot is split evenly over Maximum - Minimum, larger values sit higher, and half
 * a dot height is added back. Line controls read Time, Value, Minimum and Maximum from the
 * breakpoint controls they hold, so those must be filled in before a line renders. The properties
 * are plain CLR properties, so setting one does not repaint by itself; only the two MIDI-part
 * handlers call InvalidateVisual.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region Conductor track

    /// <summary>
    /// Dot for one breakpoint. OnRender draws it at X = 0 of its own box, so horizontal placement
    /// is left to whoever arranges it, while the hit tests place it by Time in ticks horizontally
    /// and pixels vertically.
    /// </summary>
    public class UIBreakPoint : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;

        /// <summary>
        /// Scratch rectangle shared by OnRender and both hit tests; each of them sets all four
        /// fields before reading it, so nothing carries over between calls.
        /// </summary>
        private Rect _rect;
        private Rect _rectHit;

        public WIVSMBreakPoint BreakPoint { get; set; }

        public int Value { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        public bool IsLast { get; set; }

        public bool IsSelected { get; set; }

        public UIBreakPoint()
        {
            Width = _bpWidth;
            Height = _bpHeight;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // With ViewHeight 105, Minimum 0, Maximum 100 and Value 25 the offset is 100 and Y =
            // 100 - 25 * 1 + 2.5 = 77.5; the division is floating point because the offset is a
            // double.
            var viewHeightOffset = ViewHeight - _bpHeight;

            _rect.X = 0;
            _rect.Y = viewHeightOffset - (Value - Minimum) * (viewHeightOffset / (Maximum - Minimum)) + _bpHeight / 2;
            _rect.Width = 0;
            _rect.Height = 0;
            // Inflating a zero-size rectangle by half the dot size on each side gives a 5 by 5 box
            // centred on the computed point, spanning -2.5 to 2.5 horizontally.
            _rect.Inflate(_bpWidth / 2, _bpHeight / 2);

            var ellipseGeometry = new EllipseGeometry();
            ellipseGeometry.Center = new Point(_rect.Left + _rect.Width / 2, _rect.Top + _rect.Height / 2);
            ellipseGeometry.RadiusX = _rect.Width / 2;
            ellipseGeometry.RadiusY = _rect.Height / 2;

            // Filled with Background and no pen, so the dot has no outline.
            dc.DrawGeometry(Background, null, ellipseGeometry);
        }

        /// <summary>
        /// Rectangle test in mixed units: targetRect must be in ticks horizontally and pixels
        /// vertically. Before layout ActualHeight is 0 and the dot never counts as hit.
        /// </summary>
        public bool IsHitInside(TrackEditorViewModel vm, Rect targetRect, double viewHeight)
        {
            if (ActualHeight == 0)
            {
                return false;
            }

            // Holds ActualWidth converted to ticks; halving it below is integer division, so 7
            // gives a box from Time - 3 that is 7 ticks wide.
            int widthPerTick = vm.CalcViewPositionToTick(ActualWidth, true);

            _rect.X = Time - widthPerTick / 2;
            // Uses the viewHeight argument rather than OnRender's offset: viewHeight 100, range 0
            // to 100, Value 25 gives 100 - 25 - 2.5 = 72.5, so the box spans 72.5 to 77.5.
            _rect.Y = viewHeight - viewHeight / (Maximum - Minimum) * (Value - Minimum) - ActualHeight / 2;
            _rect.Width = widthPerTick;
            _rect.Height = ActualHeight;

            return targetRect.IntersectsWith(_rect);
        }

        /// <summary>
        /// Point test built on the same box as IsHitInside: the point's X is turned into ticks and
        /// wrapped in a 1 by 1 rectangle so IntersectsWith can be reused.
        /// </summary>
        public bool IsHit(TrackEditorViewModel vm, Point targetPt, double viewHeight)
        {
            if (ActualHeight == 0)
            {
                return false;
            }

            int widthPerTick = vm.CalcViewPositionToTick(ActualWidth, true);

            _rect.X = Time - widthPerTick / 2;
            _rect.Y = viewHeight - viewHeight / (Maximum - Minimum) * (Value - Minimum) - ActualHeight / 2;
            _rect.Width = widthPerTick;
            _rect.Height = ActualHeight;

            _rectHit.X = vm.CalcViewPositionToTick(targetPt.X, true);
            _rectHit.Y = targetPt.Y;
            _rectHit.Width = 1;
            _rectHit.Height = 1;

            return _rectHit.IntersectsWith(_rect);
        }
    }

    /// <summary>
    /// Same geometry and hit testing as UIBreakPoint, but carrying a tempo item instead of a
    /// breakpoint.
    /// </summary>
    public class UITempoBreakPoint : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;

        private Rect _rect;
        private Rect _rectHit;

        public WIVSMTempo Tempo { get; set; }

        public int Value { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        public bool IsLast { get; set; }

        public bool IsSelected { get; set; }

        public UITempoBreakPoint()
        {
            Width = _bpWidth;
            Height = _bpHeight;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var viewHeightOffset = ViewHeight - _bpHeight;

            _rect.X = 0;
            _rect.Y = viewHeightOffset - (Value - Minimum) * (viewHeightOffset / (Maximum - Minimum)) + _bpHeight / 2;
            _rect.Width = 0;
            _rect.Height = 0;
            _rect.Inflate(_bpWidth / 2, _bpHeight / 2);

            var ellipseGeometry = new EllipseGeometry();
            ellipseGeometry.Center = new Point(_rect.Left + _rect.Width / 2, _rect.Top + _rect.Height / 2);
            ellipseGeometry.RadiusX = _rect.Width / 2;
            ellipseGeometry.RadiusY = _rect.Height / 2;

            dc.DrawGeometry(Background, null, ellipseGeometry);
        }

        public bool IsHitInside(TrackEditorViewModel vm, Rect targetRect, double viewHeight)
        {
            if (ActualHeight == 0)
            {
                return false;
            }

            int widthPerTick = vm.CalcViewPositionToTick(ActualWidth, true);

            _rect.X = Time - widthPerTick / 2;
            _rect.Y = viewHeight - viewHeight / (Maximum - Minimum) * (Value - Minimum) - ActualHeight / 2;
            _rect.Width = widthPerTick;
            _rect.Height = ActualHeight;

            return targetRect.IntersectsWith(_rect);
        }

        public bool IsHit(TrackEditorViewModel vm, Point targetPt, double viewHeight)
        {
            if (ActualHeight == 0)
            {
                return false;
            }

            int widthPerTick = vm.CalcViewPositionToTick(ActualWidth, true);

            _rect.X = Time - widthPerTick / 2;
            _rect.Y = viewHeight - viewHeight / (Maximum - Minimum) * (Value - Minimum) - ActualHeight / 2;
            _rect.Width = widthPerTick;
            _rect.Height = ActualHeight;

            _rectHit.X = vm.CalcViewPositionToTick(targetPt.X, true);
            _rectHit.Y = targetPt.Y;
            _rectHit.Width = 1;
            _rectHit.Height = 1;

            return _rectHit.IntersectsWith(_rect);
        }
    }

    /// <summary>
    /// Polyline through BreakPoints in list order, so the list must be kept sorted by Time for the
    /// line to run left to right. X is measured from the first breakpoint's Time, which puts the
    /// first point at X = 0 of this control. An empty list opens no figure and draws nothing; a
    /// single breakpoint only opens a figure.
    /// </summary>
    public class UIStraightLine : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;

        private Point _pt;

        public System.Collections.Generic.List<UIBreakPoint> BreakPoints { get; set; } = new System.Collections.Generic.List<UIBreakPoint>();

        public Pen PenLine { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var viewHeightOffset = ViewHeight - _bpHeight;

            var breakPointsGeometry = new StreamGeometry();
            using (var sgc = breakPointsGeometry.Open())
            {
                for (int i = 0, size = BreakPoints.Count; i < size; i++)
                {
                    var breakPoint = BreakPoints[i];
                    if (i == 0)
                    {
                        _pt.X = 0;
                        _pt.Y = viewHeightOffset - (breakPoint.Value - Minimum) * (viewHeightOffset / (Maximum - Minimum)) + _bpHeight / 2;
                        sgc.BeginFigure(_pt, false, false);
                    }
                    else
                    {
                        // First Time 480, this Time 960 and WidthPerTick 0.1 give X = 48.
                        _pt.X = (breakPoint.Time - BreakPoints[0].Time) * WidthPerTick;
                        _pt.Y = viewHeightOffset - (breakPoint.Value - Minimum) * (viewHeightOffset / (Maximum - Minimum)) + _bpHeight / 2;
                        sgc.LineTo(_pt, true, false);
                    }
                }
            }

            // Freezing the finished geometry makes it unmodifiable, so WPF can render it without
            // tracking changes.
            breakPointsGeometry.Freeze();

            dc.DrawGeometry(null, PenLine, breakPointsGeometry);
        }

        /// <summary>
        /// Needs at least one breakpoint; with exactly one it returns 0.
        /// </summary>
        public int GetLineLength() => BreakPoints[BreakPoints.Count - 1].Time - BreakPoints[0].Time;

        /// <summary>
        /// Returns null both for an empty list and, through the null-conditional index, for a null
        /// list.
        /// </summary>
        public UIBreakPoint GetHeadBreakPoint() => BreakPoints?.Count == 0 ? null : BreakPoints?[0];

        /// <summary>
        /// Same null rules as GetHeadBreakPoint; when the list is null the index argument is never
        /// evaluated.
        /// </summary>
        public UIBreakPoint GetTailBreakPoint() => BreakPoints?.Count == 0 ? null : BreakPoints?[BreakPoints.Count - 1];
    }

    /// <summary>
    /// Step line: from each breakpoint it runs flat at that value until the next breakpoint's time,
    /// then straight up or down to the next value. Values 120 at tick 0 and 140 at tick 480 give a
    /// flat run at 120's height to X = 480 * WidthPerTick, then a vertical drop or rise to 140's
    /// height. The last value is not carried past the last breakpoint.
    /// </summary>
    public class UITempoLine : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;

        private Point _ptPrev;
        private Point _ptNext;

        public System.Collections.Generic.List<UITempoBreakPoint> BreakPoints { get; set; } = new System.Collections.Generic.List<UITempoBreakPoint>();

        public Pen PenLine { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var viewHeightOffset = ViewHeight - _bpHeight;

            var breakPointsGeometry = new StreamGeometry();
            using (var sgc = breakPointsGeometry.Open())
            {
                for (int i = 0, size = BreakPoints.Count; i < size; i++)
                {
                    var breakPoint = BreakPoints[i];
                    if (i == 0)
                    {
                        _ptPrev.X = 0;
                        _ptPrev.Y = viewHeightOffset - (breakPoint.Value - Minimum) * (viewHeightOffset / (Maximum - Minimum)) + _bpHeight / 2;
                        sgc.BeginFigure(_ptPrev, false, false);
                    }
                    else
                    {
                        _ptNext.X = (breakPoint.Time - BreakPoints[0].Time) * WidthPerTick;
                        // Keeping the previous Y makes this first segment flat.
                        _ptNext.Y = _ptPrev.Y;
                        sgc.LineTo(_ptNext, true, false);

                        _ptPrev = _ptNext;
                        // X is unchanged from the flat segment, so this second segment is
                        // vertical.
                        _ptNext.Y = viewHeightOffset - (breakPoint.Value - Minimum) * (viewHeightOffset / (Maximum - Minimum)) + _bpHeight / 2;
                        sgc.LineTo(_ptNext, true, false);

                        // Carries the new height forward as the level of the next flat run.
                        _ptPrev = _ptNext;
                    }
                }
            }

            breakPointsGeometry.Freeze();

            dc.DrawGeometry(null, PenLine, breakPointsGeometry);
        }

        public int GetLineLength() => BreakPoints[BreakPoints.Count - 1].Time - BreakPoints[0].Time;

        public UITempoBreakPoint GetHeadBreakPoint() => BreakPoints?.Count == 0 ? null : BreakPoints?[0];

        public UITempoBreakPoint GetTailBreakPoint() => BreakPoints?.Count == 0 ? null : BreakPoints?[BreakPoints.Count - 1];
    }

    /// <summary>
    /// Flat line at Value's height that starts at X = Time and is as long as the control's Width;
    /// Time is used as pixels as is, with no WidthPerTick scaling.
    /// </summary>
    public class UIBaseLine : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;

        private Point _pt;

        public Pen PenLine { get; set; }

        public int Value { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var viewHeightOffset = ViewHeight - _bpHeight;

            var baseLineGeometry = new StreamGeometry();
            using (var sgc = baseLineGeometry.Open())
            {
                _pt.X = Time;
                _pt.Y = viewHeightOffset - (Value - Minimum) * (viewHeightOffset / (Maximum - Minimum)) + _bpHeight / 2;
                sgc.BeginFigure(_pt, false, false);
                _pt.X += Width;
                sgc.LineTo(_pt, true, false);
            }

            baseLineGeometry.Freeze();

            dc.DrawGeometry(null, PenLine, baseLineGeometry);
        }
    }

    /// <summary>
    /// Dot placed at Time * WidthPerTick inside its own box, unlike UITempoBreakPoint which draws
    /// at X = 0. OriginalTime and OriginalValue are kept beside the current values and are not read
    /// during rendering.
    /// </summary>
    public class UIThumbTempoBreakPoint : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;

        private Rect _rect;

        public WIVSMTempo Tempo { get; set; }

        public int OriginalTime { get; set; }

        public int Value { get; set; }

        public int OriginalValue { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var viewHeightOffset = ViewHeight - _bpHeight;

            _rect.X = Time * WidthPerTick;
            _rect.Y = viewHeightOffset - (Value - Minimum) * (viewHeightOffset / (Maximum - Minimum)) + _bpHeight / 2;
            _rect.Width = 0;
            _rect.Height = 0;
            _rect.Inflate(_bpWidth / 2, _bpHeight / 2);

            var ellipseGeometry = new EllipseGeometry();
            ellipseGeometry.Center = new Point(_rect.Left + _rect.Width / 2, _rect.Top + _rect.Height / 2);
            ellipseGeometry.RadiusX = _rect.Width / 2;
            ellipseGeometry.RadiusY = _rect.Height / 2;

            dc.DrawGeometry(Background, null, ellipseGeometry);
        }
    }

    /// <summary>
    /// Step connector between two tempo dots: flat at the previous dot's height to the next dot's
    /// X, then vertical to the next dot's height. Each end is mapped with its own Minimum and
    /// Maximum, and both dots must be set before rendering.
    /// </summary>
    public class UIThumbTempoLine : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;

        private Point[] _points = new Point[3];

        public UIThumbTempoBreakPoint BreakPointPrev { get; set; }

        public UIThumbTempoBreakPoint BreakPointNext { get; set; }

        public Pen PenLine { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var viewHeightOffset = ViewHeight - _bpHeight;

            _points[0].X = BreakPointPrev.Time * WidthPerTick;
            _points[0].Y = viewHeightOffset - (BreakPointPrev.Value - BreakPointPrev.Minimum) * (viewHeightOffset / (BreakPointPrev.Maximum - BreakPointPrev.Minimum)) + _bpHeight / 2;
            _points[2].X = BreakPointNext.Time * WidthPerTick;
            _points[2].Y = viewHeightOffset - (BreakPointNext.Value - BreakPointNext.Minimum) * (viewHeightOffset / (BreakPointNext.Maximum - BreakPointNext.Minimum)) + _bpHeight / 2;

            // The corner takes the next dot's X and the previous dot's Y.
            _points[1].X = _points[2].X;
            _points[1].Y = _points[0].Y;

            dc.DrawLine(PenLine, _points[0], _points[1]);
            dc.DrawLine(PenLine, _points[1], _points[2]);
        }
    }

    /// <summary>
    /// Like UIThumbTempoBreakPoint, but Y is added to the mapped height as an extra vertical shift,
    /// so Y = 40 draws the dot 40 pixels lower. The track index fields are not read during
    /// rendering.
    /// </summary>
    public class UIThumbBreakPoint : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;

        private Rect _rect;

        public WIVSMBreakPoint BreakPoint { get; set; }

        public int OriginalTime { get; set; }

        public double Y { get; set; }

        public int Value { get; set; }

        public int OriginalValue { get; set; }

        public int TrackIndex { get; set; }

        public int OriginalTrackIndex { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var viewHeightOffset = ViewHeight - _bpHeight;

            _rect.X = Time * WidthPerTick;
            _rect.Y = Y + viewHeightOffset - (Value - Minimum) * (viewHeightOffset / (Maximum - Minimum)) + _bpHeight / 2;
            _rect.Width = 0;
            _rect.Height = 0;
            _rect.Inflate(_bpWidth / 2, _bpHeight / 2);

            var ellipseGeometry = new EllipseGeometry();
            ellipseGeometry.Center = new Point(_rect.Left + _rect.Width / 2, _rect.Top + _rect.Height / 2);
            ellipseGeometry.RadiusX = _rect.Width / 2;
            ellipseGeometry.RadiusY = _rect.Height / 2;

            dc.DrawGeometry(Background, null, ellipseGeometry);
        }
    }

    /// <summary>
    /// Straight segment between the centres of two dots, each mapped with its own Minimum and
    /// Maximum.
    /// </summary>
    public class UIThumbBreakPointLine : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;

        private Point _pt1;
        private Point _pt2;

        public UIThumbBreakPoint BreakPointPrev { get; set; }

        public UIThumbBreakPoint BreakPointNext { get; set; }

        public Pen PenLine { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var viewHeightOffset = ViewHeight - _bpHeight;

            _pt1.X = BreakPointPrev.Time * WidthPerTick;
            _pt1.Y = viewHeightOffset - (BreakPointPrev.Value - BreakPointPrev.Minimum) * (viewHeightOffset / (BreakPointPrev.Maximum - BreakPointPrev.Minimum)) + _bpHeight / 2;
            _pt2.X = BreakPointNext.Time * WidthPerTick;
            _pt2.Y = viewHeightOffset - (BreakPointNext.Value - BreakPointNext.Minimum) * (viewHeightOffset / (BreakPointNext.Maximum - BreakPointNext.Minimum)) + _bpHeight / 2;

            dc.DrawLine(PenLine, _pt1, _pt2);
        }
    }

    #endregion

    #region Measure ruler

    /// <summary>
    /// Public setters with protected getters: outside code can only supply these values, and only
    /// the ruler and track controls read them.
    /// </summary>
    public abstract class UIMeasureBase : Control
    {
        public VSMTimeSigEvent TimeSigValue { protected get; set; }

        public bool IsHideBeatLine { protected get; set; }

        public Pen MeasureLinePen { protected get; set; }

        public Pen BeatLinePen { protected get; set; }
    }

    /// <summary>
    /// Draws one measure cell: a measure line on the left edge from one third of the height down to
    /// the bottom, the measure number, and, unless hidden, short beat lines in the bottom fifth.
    /// </summary>
    public class UIMeasureRuler : UIMeasureBase
    {
        private Rect _rect;
        private Point _pt;
        /// <summary>
        /// One-element array so PolyLineTo can take a single point; reused for every line.
        /// </summary>
        private Point[] _points = new Point[1];

        public FormattedText FormattedNumber { private get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            _rect.X = 0;
            _rect.Y = 0;
            _rect.Width = ActualWidth;
            _rect.Height = ActualHeight;

            var streamGeometry = new StreamGeometry();
            using (var sgc = streamGeometry.Open())
            {
                _pt.X = _rect.TopLeft.X;
                // H - H / 1.5 is H / 3, so a 30-pixel ruler gets a line from 10 down to 30.
                _pt.Y = _rect.Height - _rect.Height / 1.5;
                _points[0] = _rect.BottomLeft;
                sgc.BeginFigure(_pt, false, false);
                sgc.PolyLineTo(_points, true, false);
            }

            streamGeometry.Freeze();

            dc.DrawGeometry(null, MeasureLinePen, streamGeometry);

            _pt.X = 2;
            // Text starts 2 pixels in and 5 pixels above the vertical middle.
            _pt.Y = _rect.Height / 2 - (5);
            dc.DrawText(FormattedNumber, _pt);

            if (IsHideBeatLine)
            {
                return;
            }

            // A signature with a non-positive numerator or denominator falls back to 4/4; only the
            // numerator spaces the beat lines.
            var timeSigValue = TimeSigValue.Numer > 0 && TimeSigValue.Denom > 0 ? TimeSigValue : new VSMTimeSigEvent(4, 4);

            streamGeometry = new StreamGeometry();
            using (var sgc = streamGeometry.Open())
            {
                // Beat lines sit at i / Numer of the width for i from 1 to Numer - 1: 3/4 on a
                // 120-pixel cell gives X = 40 and 80, and a numerator of 1 draws none.
                for (var i = 1; i < timeSigValue.Numer; i++)
                {
                    _pt.X = _rect.TopLeft.X + (_rect.Width / timeSigValue.Numer) * i;
                    // In a 30-pixel ruler the beat line runs from 24 down to 30.
                    _pt.Y = _rect.Height - _rect.Height / 5;
                    _points[0].X = _pt.X;
                    _points[0].Y = _rect.BottomLeft.Y;

                    sgc.BeginFigure(_pt, false, false);
                    sgc.PolyLineTo(_points, true, false);
                }
            }

            streamGeometry.Freeze();

            dc.DrawGeometry(null, BeatLinePen, streamGeometry);
        }
    }

    /// <summary>
    /// Track-area counterpart of UIMeasureRuler: the measure line and beat lines both run the full
    /// height, and no number is drawn.
    /// </summary>
    public class UIMeasureTrack : UIMeasureBase
    {
        private Rect _rect;
        private Point _pt;
        private Point[] _points = new Point[1];

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            _rect.X = 0;
            _rect.Y = 0;
            _rect.Width = ActualWidth;
            _rect.Height = ActualHeight;

            var streamGeometry = new StreamGeometry();
            using (var sgc = streamGeometry.Open())
            {
                sgc.BeginFigure(_rect.TopLeft, false, false);
                _points[0] = _rect.BottomLeft;
                sgc.PolyLineTo(_points, true, false);
            }

            streamGeometry.Freeze();

            dc.DrawGeometry(null, MeasureLinePen, streamGeometry);

            if (IsHideBeatLine)
            {
                return;
            }

            // Same 4/4 fallback and numerator spacing as the ruler.
            var timeSigValue = TimeSigValue.Numer > 0 && TimeSigValue.Denom > 0 ? TimeSigValue : new VSMTimeSigEvent(4, 4);

            streamGeometry = new StreamGeometry();
            using (var sgc = streamGeometry.Open())
            {
                for (var i = 1; i < timeSigValue.Numer; i++)
                {
                    _pt.X = _rect.TopLeft.X + (_rect.Width / timeSigValue.Numer) * i;
                    _pt.Y = 0;
                    _points[0].X = _pt.X;
                    _points[0].Y = _rect.BottomLeft.Y;

                    sgc.BeginFigure(_pt, false, false);
                    sgc.PolyLineTo(_points, true, false);
                }
            }

            streamGeometry.Freeze();

            dc.DrawGeometry(null, BeatLinePen, streamGeometry);
        }
    }

    #endregion

    #region Part

    /// <summary>
    /// Part can only be assigned by derived classes. Time and Length are held for callers and are
    /// not used in the rendering here.
    /// </summary>
    public abstract class UIPartBase : Control
    {
        public WIVSMPart Part { get; protected set; }

        public int Time { get; set; }

        public int Length { get; set; }

        public bool IsSelected { get; set; }

        public FormattedText FormattedName { protected get; set; }

        public double PartNameFontSize { protected get; set; }
    }

    public class UIMIDIPart : UIPartBase
    {
        private Rect _rect;
        private Point _pt;
        private Brush _transparentBrush;

        /// <summary>
        /// Hides the base Part with a typed view; reading throws InvalidCastException if base.Part
        /// holds another kind of part, and a null part reads as null.
        /// </summary>
        public new WIVSMMidiPart Part { get => (WIVSMMidiPart)(object)base.Part; set => base.Part = value; }

        public Pen FramePen { private get; set; }

        public int RenderingProgressRate { private get; set; }

        public UIMIDIPart() : base()
        {
            // A non-null fill, even a transparent one, makes the frame's interior respond to WPF
            // hit testing; freezing lets the same brush be reused on every render.
            _transparentBrush = new SolidColorBrush(Colors.Transparent);
            if (_transparentBrush.CanFreeze)
            {
                _transparentBrush.Freeze();
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            _rect.X = 0;
            _rect.Y = 0;
            _rect.Width = ActualWidth;
            _rect.Height = ActualHeight;

            dc.DrawRoundedRectangle(_transparentBrush, FramePen, _rect, 1, 1);

            // Progress is clamped to 0 to 100 and fills from the bottom: ActualHeight 40 and
            // progress 25 give a 10-pixel bar starting at Y = 30.
            var renderingProgressRate = Math.Max(0, Math.Min(100, RenderingProgressRate));
            _rect.Height = (renderingProgressRate * ActualHeight) / 100;
            _rect.Y = ActualHeight - _rect.Height;

            dc.DrawRoundedRectangle(Background, null, _rect, 1, 1);

            // Resizes the caller's FormattedText in place; the name is drawn only if it fits the
            // full width, and is never trimmed.
            FormattedName.SetFontSize(PartNameFontSize);
            if (FormattedName.Width <= ActualWidth)
            {
                _pt.X = 4;
                _pt.Y = 1;
                dc.DrawText(FormattedName, _pt);
            }
        }

        /// <summary>
        /// Reacts only when the event's MIDI part equals this control's Part, then stores the
        /// progress and repaints.
        /// </summary>
        public void OnRendererProgressed(RendererObserverProgressEventArgs args)
        {
            if (args.MidiPart.Equals(Part))
            {
                RenderingProgressRate = args.Progress;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Completion fills the whole height by setting progress to 100.
        /// </summary>
        public void OnRendererCompleted(RendererObserverCompleteEventArgs args)
        {
            if (args.MidiPart.Equals(Part))
            {
                RenderingProgressRate = 100;
                InvalidateVisual();
            }
        }
    }

    /// <summary>
    /// Cached waveform for one zoom index and part width: PointBuffer holds one list of segment
    /// end-point pairs per channel. Copying the struct copies the reference, so copies share the
    /// same PointBuffer list.
    /// </summary>
    public struct ConvertedWave
    {
        public double ZoomIndex;
        public double PartWidth;
        public System.Collections.Generic.List<System.Collections.Generic.List<Tuple<Point, Point>>> PointBuffer;

        public ConvertedWave(double zoomIndex, double partWidth)
        {
            ZoomIndex = zoomIndex;
            PartWidth = partWidth;
            PointBuffer = new System.Collections.Generic.List<System.Collections.Generic.List<Tuple<Point, Point>>>();
        }
    }

    /// <summary>
    /// Draws the part box with Background and FramePen, plus the name when it fits. The waveform
    /// lists and Channel are public fields filled and read by other code.
    /// </summary>
    public class UIAudioPart : UIPartBase
    {
        private Rect _rect;
        private Point _pt;

        public new WIVSMAudioPart Part { get => (WIVSMAudioPart)(object)base.Part; set => base.Part = value; }

        public Pen FramePen { private get; set; }

        public System.Collections.Generic.List<System.Collections.Generic.List<short>> OptimizedWave = new System.Collections.Generic.List<System.Collections.Generic.List<short>>();
        public System.Collections.Generic.List<ConvertedWave> ConvertedWaves = new System.Collections.Generic.List<ConvertedWave>();
        public int Channel;

        public double WavePlayTime { get; set; }

        public UIAudioPart() : base()
        {

        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            _rect.X = 0;
            _rect.Y = 0;
            _rect.Width = ActualWidth;
            _rect.Height = ActualHeight;

            dc.DrawRoundedRectangle(Background, FramePen, _rect, 1, 1);

            FormattedName.SetFontSize(PartNameFontSize);
            if (ActualWidth >= FormattedName.Width)
            {
                _pt.X = 4;
                _pt.Y = 1;
                dc.DrawText(FormattedName, _pt);
            }
        }

        /// <summary>
        /// Passes the part's position and WavePlayTime to the sequence's GetTickFromMillisec and
        /// subtracts that position, so the result is the span in ticks from the part's start.
        /// Returns zero when Part or its Sequence is null.
        /// </summary>
        public VSMAbsTick GetWaveDuration()
        {
            if (Part?.Sequence == null)
            {
                return VSMAbsTick.Zero;
            }

            var start = Part.Sequence.GetTickFromMillisec(Part.AbsPosition, WavePlayTime);
            return start - Part.AbsPosition;
        }
    }

    /// <summary>
    /// Draws the segments of the first Channel channel lists in Points, so Channel must not exceed
    /// Points.Count. Each segment is its own figure, so consecutive pairs are not joined.
    /// </summary>
    public class UIAudioWave : UIControl
    {
        private Point _pt;

        public TrackEditorViewModel VM { get; set; }

        public WIVSMAudioPart Part { get; set; }

        public System.Collections.Generic.List<System.Collections.Generic.List<Tuple<Point, Point>>> Points { get; set; } = new System.Collections.Generic.List<System.Collections.Generic.List<Tuple<Point, Point>>>();

        public int Channel { private get; set; }

        public Pen WavePen { private get; set; }

        public Brush WaveBrush { private get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var streamGeometry = new StreamGeometry();

            using (var sgc = streamGeometry.Open())
            {
                for (int i = 0; i < Channel; i++)
                {
                    for (int j = 0; j < Points[i].Count; j++)
                    {
                        _pt = Points[i][j].Item1;
                        // Shifts each channel left by the X of its first segment's start so it
                        // begins at 0: first X 200 and a segment at 205 gives 5. An empty channel
                        // list skips the loop, so its index 0 is never read.
                        _pt.X = _pt.X - Points[i][0].Item1.X;
                        sgc.BeginFigure(_pt, false, false);

                        _pt = Points[i][j].Item2;
                        _pt.X = _pt.X - Points[i][0].Item1.X;
                        sgc.LineTo(_pt, true, false);
                    }
                }
            }

            streamGeometry.Freeze();

            dc.DrawGeometry(Background, WavePen, streamGeometry);
        }
    }

    /// <summary>
    /// Rounded box drawn from tick values with its own WidthPerTick, since this derives from
    /// Control: Time 960, Length 480 and WidthPerTick 0.05 give X = 48 and width 24. The Original*
    /// and track index properties are carried for callers and are not read during rendering.
    /// </summary>
    public class UIThumbPart : Control
    {
        private Rect _rect;

        public WIVSMPart Part { get; set; }

        public int Time { get; set; }

        public int OriginalTime { get; set; }

        public double Y { get; set; }

        public int Length { get; set; }

        public int OriginalLength { get; set; }

        public int TrackIndex { get; set; }

        public int TempTrackIndex { get; set; }

        public int OriginalTrackIndex { get; set; }

        public double ThumbHeight { get; set; }

        public double WidthPerTick { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            _rect.X = Time * WidthPerTick;
            _rect.Y = Y;
            _rect.Width = Length * WidthPerTick;
            _rect.Height = ThumbHeight;

            dc.DrawRoundedRectangle(Background, null, _rect, 1, 1);
        }
    }
    #endregion

    #region Recording part

    /// <summary>
    /// Background box from Time for Duration, with each recorded note drawn as a bar in its key
    /// row. Duration and each note's length go through the same tick conversion as positions to
    /// give widths, and VM must be set before rendering.
    /// </summary>
    public class UIRecordingPart : Control
    {
        private Rect _rect;

        public TrackEditorViewModel VM { get; set; }

        public WIVSMTrack Track { get; set; }

        public int Time { get; set; }

        public int Duration { get; set; }

        public System.Collections.Generic.List<RecNoteInfo> noteList { get; set; } = new System.Collections.Generic.List<RecNoteInfo>();

        public Brush NoteBrush { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            _rect.X = VM.CalcTickToViewPosition(Time);
            _rect.Y = 0;
            _rect.Width = VM.CalcTickToViewPosition(Duration);
            _rect.Height = this.ActualHeight;
            dc.DrawRoundedRectangle(Background, null, _rect, 1, 1);

            // Rows come from Height, while the background uses ActualHeight; Height 1280 with 128
            // keys gives 10-pixel rows.
            var keyHeight = this.Height / MainViewModel.MaxKeyCount;
            for (int i = 0; i < noteList.Count; i++)
            {
                var note = noteList[i];
                if (note == null)
                {
                    continue;
                }
                // Counted up from the bottom: a note 59 above MinKeyNumber gets y = 1280 - 60 * 10
                // = 680, and MinKeyNumber itself fills the bottom row.
                var y = this.Height - (note.noteNumber - MainViewModel.MinKeyNumber + 1) * keyHeight;
                _rect.X = VM.CalcTickToViewPosition(note.tick);
                _rect.Y = y;
                _rect.Width = VM.CalcTickToViewPosition(note.length);
                _rect.Height = keyHeight;
                dc.DrawRectangle(NoteBrush, null, _rect);
            }
        }
    }
    #endregion
}
