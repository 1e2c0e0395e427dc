/*
 * Draws one automation lane of a track (breakpoint values over ticks) and runs the drag previews
 * used to edit it. Derived classes supply the breakpoint list, value range, default, fold state,
 * height and the update flags they react to; VolumeLaneControl and PanpotLaneControl bind these to
 * the track's volume and panpot lists. DrawCanvas rebuilds lines and markers from the model
 * whenever UpdateView sees a matching flag. Pencil drags collect points through
 * UpdateDragPencilThumbnail. Point drags run BeginBreakPointDrag, then UpdateBreakPointDrag, then
 * EndBreakPointDrag, which also resets the pencil state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// トラックの可変点レーン（ボリューム・パンポット）の基底。マスタートラックビューと同じ描き方で、
    /// 可変点・線・ドラッグ中のサムネイルをトラック単位で描く
    /// </summary>
    public abstract class LaneControlBase : TrackControlLaneControlBase
    {
        /// <summary>
        /// Subtracted when a view Y is turned into a value, so that a click is measured from the
        /// centre of a breakpoint marker.
        /// </summary>
        private const double _breakPointRadius = 2.5;

        /// <summary>
        /// The three canvases are added in this order, so lines lie under markers and markers under
        /// the drag thumbnails.
        /// </summary>
        public Grid CanvasGrid { get; } = new Grid();
        public FastCanvas xLineCanvas { get; } = new FastCanvas();
        public FastCanvas xBreakPointCanvas { get; } = new FastCanvas();
        public Canvas xThumbnailCanvas { get; } = new Canvas();

        /// <summary>
        /// Holds already converted (tick, value) pairs, not view coordinates, kept sorted by tick.
        /// </summary>
        public List<Point> DragPoints { get; set; } = new List<Point>();

        /// <summary>
        /// (-1, -1) marks "no previous pencil point"; EndBreakPointDrag puts it back.
        /// </summary>
        public Point PrevDragPoint { get; set; } = new Point(-1, -1);

        /// <summary>
        /// Set in InitDrawCanvas from the theme resources; drawings made before that call get no
        /// themed brushes or pens.
        /// </summary>
        private Brush _brushBreakPoint;
        private Brush _brushBreakPointSelected;
        private Brush _brushThumb;
        private Pen _penLine;
        private Pen _penThumb;

        protected LaneControlBase()
        {
            CanvasGrid.Children.Add(xLineCanvas);
            CanvasGrid.Children.Add(xBreakPointCanvas);
            CanvasGrid.Children.Add(xThumbnailCanvas);
            // All three canvases share the grid's scale transform, so zooming scales lines,
            // markers and thumbnails together.
            CanvasGrid.RenderTransform = _scaleTransform;
            Content = CanvasGrid;
            // The left margin is read once, on Loaded, from ViewLeftMargin; it is 0 when
            // DataContext is not a TrackEditorViewModel.
            Loaded += (s, e) => CanvasGrid.Margin = new Thickness((DataContext as TrackEditorViewModel)?.ViewLeftMargin ?? 0.0, 0, 0, 0);
        }

        #region 派生で決めるもの

        protected abstract List<WIVSMBreakPoint> GetBreakPoints();
        protected abstract int MinValue { get; }
        protected abstract int MaxValue { get; }
        protected abstract int DefaultValue { get; }
        protected abstract bool IsFolded { get; }
        protected abstract double LaneHeight { get; }
        protected abstract UpdateViewTypeFlag HeightFlag { get; }
        protected abstract UpdateViewTypeFlag SelectionFlag { get; }
        protected abstract Type BreakPointType { get; }
        protected abstract bool RemoveBreakPoint(WIVSMTrack track, WIVSMBreakPoint breakPoint);
        protected abstract void UpdateLaneViewport(TrackEditorViewModel vm);

        #endregion

        /// <summary>
        /// A folded lane has height 0, so every height derived from it collapses too.
        /// </summary>
        private double ViewHeight => IsFolded ? 0 : LaneHeight;

        /// <summary>
        /// Drawn height is lane height times zoom; for example, 60 × 1.5 gives 90.
        /// </summary>
        protected override void SliderVerticalZoomPropertyChenged(DependencyPropertyChangedEventArgs args)
        {
            if (Track == null) return;
            DrawHeight = ViewHeight * (double)args.NewValue;
            Height = DrawHeight;
            DrawCanvas();
        }

        /// <summary>
        /// Missing resources fall back to gray, red and gray, so drawing still works without a
        /// theme.
        /// </summary>
        public override void InitDrawCanvas()
        {
            _brushBreakPoint = TryFindResource("MasterVolumeBreakPointFillBrush") as Brush ?? Brushes.Gray;
            _brushBreakPointSelected = TryFindResource("MasterVolumeBreakPointSelectedBrush") as Brush ?? Brushes.Red;
            _brushThumb = TryFindResource("BreakPointThumbBrush") as Brush ?? Brushes.Gray;
            _penLine = new Pen(_brushBreakPoint, 1);
            _penThumb = new Pen(_brushThumb, 1);
            Height = DrawHeight = ViewHeight * SliderVerticalZoom;
            DrawCanvas();
        }

        /// <summary>
        /// Flags are compared with ==, so a value that combines several flags matches none of these
        /// branches; the Model branch reacts only when the observer reports this lane's own
        /// breakpoint type.
        /// </summary>
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (Track == null) return;
            if (typeFlags == HeightFlag || typeFlags == UpdateViewTypeFlag.LaneFold)
            {
                Height = DrawHeight = ViewHeight * SliderVerticalZoom;
                DrawCanvas();
            }
            else if (typeFlags == SelectionFlag || typeFlags == UpdateViewTypeFlag.AllParameterSelection || typeFlags == UpdateViewTypeFlag.HorizontalZoomed)
            {
                DrawCanvas();
            }
            else if (typeFlags == UpdateViewTypeFlag.Model && observer?.ObjectsType == BreakPointType)
            {
                DrawCanvas();
            }
        }

        /// <summary>
        /// 可変点と線を描き直す（可変点は時間順、先頭が0より後なら既定値の点から、末尾は楽曲終端まで伸ばす）
        /// </summary>
        private void DrawCanvas()
        {
            // Both canvases are cleared before the early return, so a lane without a sequence or
            // track is left empty.
            xBreakPointCanvas.ClearElement();
            xLineCanvas.ClearElement();
            var vm = DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null || Track == null) return;

            var line = new UIStraightLine { Minimum = MinValue, Maximum = MaxValue, PenLine = _penLine, WidthPerTick = vm.WidthPerTick, ViewHeight = DrawHeight };
            // Sorted by tick, because the line joins its points in list order.
            foreach (WIVSMBreakPoint breakPoint in GetBreakPoints().OrderBy(b => (int)b.RelPosition))
            {
                var item = new UIBreakPoint
                {
                    BreakPoint = breakPoint,
                    Time = (int)breakPoint.RelPosition,
                    Value = breakPoint.Value,
                    Minimum = MinValue,
                    Maximum = MaxValue,
                    ToolTip = string.Format("{0}", breakPoint.Value),
                    IsSelected = breakPoint.IsSelected,
                    Background = breakPoint.IsSelected ? _brushBreakPointSelected : _brushBreakPoint,
                    WidthPerTick = vm.WidthPerTick,
                    ViewHeight = DrawHeight,
                };
                // X is tick × WidthPerTick; for example, tick 480 at 0.1 gives 48.
                Canvas.SetLeft(item, item.Time * vm.WidthPerTick);
                Canvas.SetTop(item, 0);
                // When the first breakpoint lies after tick 0, a default-valued point is put at 0
                // so the line starts at the beginning; for a first point at 960, the list becomes
                // (0, default), (960, …).
                if (line.BreakPoints.Count == 0 && 0 < item.Time)
                {
                    line.BreakPoints.Add(new UIBreakPoint { Time = 0, Value = DefaultValue });
                }
                line.BreakPoints.Add(item);
                xBreakPointCanvas.AddElement(item);
            }
            // No breakpoints gives a flat line at the default value.
            if (line.BreakPoints.Count == 0)
            {
                line.BreakPoints.Add(new UIBreakPoint { Time = 0, Value = DefaultValue });
            }
            // The closing point repeats the last value at the song end, so the line runs flat to
            // the end of the song.
            line.BreakPoints.Add(new UIBreakPoint { Time = vm.SongEnd.Tick, Value = line.BreakPoints[line.BreakPoints.Count - 1].Value });
            line.Width = line.GetLineLength() * vm.WidthPerTick;
            line.Height = 0;
            Canvas.SetLeft(line, line.GetHeadBreakPoint().Time * vm.WidthPerTick);
            Canvas.SetTop(line, 0);
            xLineCanvas.AddElement(line);
            // The viewport is refreshed after every redraw.
            UpdateLaneViewport(vm);
        }

        /// <summary>
        /// Returns the first marker hit, in the tick order DrawCanvas added them; returns null when
        /// nothing is hit or there is no view model.
        /// </summary>
        public UIBreakPoint FindUIBreakPoint(Point pt)
        {
            var vm = DataContext as TrackEditorViewModel;
            if (vm == null) return null;
            var children = xBreakPointCanvas.VirtualChildren;
            for (int i = 0; i < children.Count; i++)
            {
                var item = children[i] as UIBreakPoint;
                if (item?.IsHit(vm, pt, DrawHeight) == true)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// ビュー座標を (Tick, 値) に変換する
        /// </summary>
        public void ConvertViewPointToBreakPointValue(ref Point pt)
        {
            var vm = DataContext as TrackEditorViewModel;
            if (vm == null) return;
            double height = DrawHeight;
            pt.X = vm.CalcViewPositionToTick(pt.X, true);
            // Value units per pixel over the height less 5. For example, with a range of 0–100 and
            // a height of 105, this is 1; then pt.Y 52.5 becomes (105 − 52.5 − 2.5) × 1 + 0 = 50.
            double gridly = (MaxValue - MinValue) / (height - 5);
            // Y is flipped so that the lane's top is the maximum, rounded away from zero and then
            // clamped to the range.
            pt.Y = (int)Math.Round((height - pt.Y - _breakPointRadius) * gridly + MinValue, MidpointRounding.AwayFromZero);
            pt.Y = Math.Max(MinValue, Math.Min(MaxValue, pt.Y));
        }

        /// <summary>
        /// start～end の可変点を削除する。isAllDelete でなければドラッグ中のサムネイルにある点は残す
        /// </summary>
        protected bool RemoveBreakPoints(WIVSMTrack track, int start, int end, bool isAllDelete)
        {
            if (track == null) return false;
            // The derived classes return a new list, so removing from the track during this loop
            // does not change the sequence being iterated.
            foreach (WIVSMBreakPoint breakPoint in GetBreakPoints())
            {
                // Both ends of the range are inclusive.
                if (breakPoint.RelPosition.Tick < start || end < breakPoint.RelPosition.Tick) continue;
                // Only thumbnails made by BeginBreakPointDrag carry a BreakPoint; pencil
                // thumbnails have none, so they never protect a point.
                if (!isAllDelete && xThumbnailCanvas.Children.OfType<UIThumbBreakPoint>().Any(t => t.BreakPoint?.Equals(breakPoint) == true)) continue;
                // Stops at the first failed removal and returns false; points already removed in
                // this call stay removed.
                if (!RemoveBreakPoint(track, breakPoint)) return false;
            }
            return true;
        }

        /// <summary>
        /// 鉛筆ツールのドラッグで描いた点をサムネイル表示する（前回の点から今回の点までの間にあった点は描き直し）
        /// </summary>
        public void UpdateDragPencilThumbnail(Point ptInsert)
        {
            var vm = DataContext as TrackEditorViewModel;
            if (vm == null) return;
            ConvertViewPointToBreakPointValue(ref ptInsert);
            // Skipped on the first pencil point of a drag, when the sentinel is still set.
            if (PrevDragPoint.X != -1 && PrevDragPoint.Y != -1)
            {
                Point prevPt = PrevDragPoint, insPt = ptInsert;
                // Earlier points between the last point and this one are dropped, so moving back
                // over a stretch replaces it; for prev 100 and new 300, points with 100 < X ≤ 300
                // go, and the point at 100 stays.
                if (prevPt.X < insPt.X) DragPoints.RemoveAll(p => prevPt.X < p.X && p.X <= insPt.X);
                else if (insPt.X < prevPt.X) DragPoints.RemoveAll(p => insPt.X <= p.X && p.X < prevPt.X);
                else DragPoints.RemoveAll(p => p.X == insPt.X);
            }
            DragPoints.Add(ptInsert);
            // Keeps ticks ascending so that thumbnails and lines connect in time order.
            DragPoints.Sort((a, b) => (int)(a.X - b.X));
            PrevDragPoint = ptInsert;

            xThumbnailCanvas.Children.Clear();
            UIThumbBreakPoint prev = null;
            foreach (Point pt in DragPoints)
            {
                var thumb = new UIThumbBreakPoint { Time = (int)pt.X, Value = (int)pt.Y, ToolTip = string.Format("{0}", pt.Y), Minimum = MinValue, Maximum = MaxValue, Background = _brushThumb, WidthPerTick = vm.WidthPerTick, ViewHeight = DrawHeight };
                // A thumb with the same value as the one before gets no marker, but it still
                // becomes prev and a line end, so a flat run shows one marker joined by lines.
                if (prev == null || prev.Value != thumb.Value)
                {
                    xThumbnailCanvas.Children.Add(thumb);
                }
                if (prev != null)
                {
                    xThumbnailCanvas.Children.Add(new UIThumbBreakPointLine { BreakPointPrev = prev, BreakPointNext = thumb, PenLine = _penThumb, WidthPerTick = vm.WidthPerTick, ViewHeight = DrawHeight });
                }
                prev = thumb;
            }
        }

        /// <summary>
        /// 選択中の可変点のドラッグ開始（サムネイルを作る）
        /// </summary>
        public void BeginBreakPointDrag()
        {
            var vm = DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return;
            // Only selected points are used, sorted by tick. The first child is therefore the
            // earliest thumb, which UpdateBreakPointDrag reads at index 0; lines are interleaved
            // between thumbs.
            xThumbnailCanvas.Children.Clear();
            UIThumbBreakPoint prev = null;
            foreach (WIVSMBreakPoint breakPoint in GetBreakPoints().Where(b => b.IsSelected).OrderBy(b => (int)b.RelPosition))
            {
                var thumb = new UIThumbBreakPoint
                {
                    BreakPoint = breakPoint,
                    Time = (int)breakPoint.RelPosition,
                    OriginalTime = (int)breakPoint.RelPosition,
                    Value = breakPoint.Value,
                    OriginalValue = breakPoint.Value,
                    Minimum = MinValue,
                    Maximum = MaxValue,
                    Background = _brushThumb,
                    WidthPerTick = vm.WidthPerTick,
                    ViewHeight = DrawHeight,
                };
                xThumbnailCanvas.Children.Add(thumb);
                if (prev != null)
                {
                    xThumbnailCanvas.Children.Add(new UIThumbBreakPointLine { BreakPointPrev = prev, BreakPointNext = thumb, PenLine = _penThumb, WidthPerTick = vm.WidthPerTick, ViewHeight = DrawHeight });
                }
                prev = thumb;
            }
        }

        /// <summary>
        /// ドラッグ中：サムネイルを掴んだ点の移動量だけ動かす（先頭が0より前に出ないように）
        /// </summary>
        public void UpdateBreakPointDrag(Point pt, Point ptStart, UIBreakPoint targetBp)
        {
            var vm = DataContext as TrackEditorViewModel;
            if (vm == null || targetBp?.BreakPoint == null || xThumbnailCanvas.Children.Count == 0) return;
            int range = MaxValue - MinValue;
            // The new tick is clamped at 0 and measured against the grabbed breakpoint's model
            // position, so every thumb moves by the same offset.
            int newTime = Math.Max(0, vm.CalcViewPositionToTick(pt.X, true));
            int changeTime = newTime - (int)targetBp.BreakPoint.RelPosition;
            // Moving the pointer up raises the value; for a height of 100, a range of 100, a start
            // Y of 60 and a current Y of 40, the change is 60 − 40 = +20.
            int changeValue = (int)(ptStart.Y / DrawHeight * range) - (int)(pt.Y / DrawHeight * range);
            var head = xThumbnailCanvas.Children[0] as UIThumbBreakPoint;
            // Limits the shift so the earliest thumb never goes before tick 0; for an original
            // tick of 120 and a change of −200, the change becomes −120.
            if (head.OriginalTime + changeTime < 0)
            {
                changeTime = -head.OriginalTime;
            }
            foreach (var child in xThumbnailCanvas.Children)
            {
                if (child is UIThumbBreakPoint bp)
                {
                    // Always computed from the original values, so repeated updates don't pile up.
                    bp.Time = bp.OriginalTime + changeTime;
                    bp.Value = Math.Max(MinValue, Math.Min(MaxValue, bp.OriginalValue + changeValue));
                }
                (child as UIElement)?.InvalidateVisual();
            }
        }

        /// <summary>
        /// Clears both the point-drag thumbnails and the pencil state; call it after either kind of
        /// drag.
        /// </summary>
        public void EndBreakPointDrag()
        {
            xThumbnailCanvas.Children.Clear();
            DragPoints.Clear();
            PrevDragPoint = new Point(-1, -1);
        }
    }

    /// <summary>
    /// トラックボリュームレーン
    /// </summary>
    public class VolumeLaneControl : LaneControlBase
    {
        /// <summary>
        /// Builds a new list on every call; Track must be set, which UpdateView and the other
        /// callers check first.
        /// </summary>
        protected override List<WIVSMBreakPoint> GetBreakPoints() => Track.Volumes.Cast<WIVSMBreakPoint>().ToList();
        protected override int MinValue => WIVSMVolume.MinValue;
        protected override int MaxValue => WIVSMVolume.MaxValue;
        protected override int DefaultValue => WIVSMVolume.DefaultValue;
        protected override bool IsFolded => Track.IsFoldedVolumeLane;
        protected override double LaneHeight => Track.HeightVolumeLane;
        protected override UpdateViewTypeFlag HeightFlag => UpdateViewTypeFlag.VolumeLaneHeight;
        protected override UpdateViewTypeFlag SelectionFlag => UpdateViewTypeFlag.TrackVolumeSelection;
        protected override Type BreakPointType => typeof(WIVSMTrackVolume);
        /// <summary>
        /// The point passed here comes from Track.Volumes, which is why the cast holds.
        /// </summary>
        protected override bool RemoveBreakPoint(WIVSMTrack track, WIVSMBreakPoint breakPoint) => track.RemoveVolume((WIVSMTrackVolume)breakPoint);
        protected override void UpdateLaneViewport(TrackEditorViewModel vm) => vm.UpdateTrackVolumeViewport();

        /// <summary>
        /// The public range delete for the volume lane; it returns false on the first removal that
        /// fails.
        /// </summary>
        public bool RemoveTrackVolume(WIVSMTrack track, int start, int end, bool isAllDelete) => RemoveBreakPoints(track, start, end, isAllDelete);
    }

    /// <summary>
    /// パンポットレーン
    /// </summary>
    public class PanpotLaneControl : LaneControlBase
    {
        protected override List<WIVSMBreakPoint> GetBreakPoints() => Track.Panpots.Cast<WIVSMBreakPoint>().ToList();
        protected override int MinValue => WIVSMPanpot.MinValue;
        protected override int MaxValue => WIVSMPanpot.MaxValue;
        protected override int DefaultValue => WIVSMPanpot.DefaultValue;
        protected override bool IsFolded => Track.IsFoldedPanpotLane;
        protected override double LaneHeight => Track.HeightPanpotLane;
        protected override UpdateViewTypeFlag HeightFlag => UpdateViewTypeFlag.PanpotLaneHeight;
        protected override UpdateViewTypeFlag SelectionFlag => UpdateViewTypeFlag.PanpotSelection;
        protected override Type BreakPointType => typeof(WIVSMPanpot);
        /// <summary>
        /// The point passed here comes from Track.Panpots, which is why the cast holds.
        /// </summary>
        protected override bool RemoveBreakPoint(WIVSMTrack track, WIVSMBreakPoint breakPoint) => track.RemovePanpot((WIVSMPanpot)breakPoint);
        protected override void UpdateLaneViewport(TrackEditorViewModel vm) => vm.UpdatePanpotViewport();

        /// <summary>
        /// The public range delete for the panpot lane, with the same inclusive tick range as the
        /// volume lane.
        /// </summary>
        public bool RemovePanpot(WIVSMTrack track, int start, int end, bool isAllDelete) => RemoveBreakPoints(track, start, end, isAllDelete);
    }
}
