/*
 * Draws and edits one parameter lane of the musical editor for the active part. It works in two
 * modes. Velocity and Mouth show one UIBar per note, valued 0 to 127. Every other type shows
 * controller breakpoints joined by UILine segments, each spanning at most _maxLineLength ticks.
 * The view model's UpdateViewEvent reaches UpdateView, which decides whether to rebuild,
 * reposition or patch the virtual children of xCanvasBreakPoint and xCanvasLine. A height change
 * is first shown by stretching a shared ScaleTransform and is redrawn properly when a 300 ms
 * debounce timer fires. Drags build preview objects on the thumb canvases through CreateMoveThumb
 * or UpdateDragPencilThumbnail, shift them with UpdateMoveThumbnail, and discard them with
 * ClearThumbObjects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// ParameterControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ParameterControl : ViewBase
    {
        /// <summary>
        /// Lane height at the last real redraw, stored by DrawBreakPointCanvas and
        /// RedrawBreakPointCanvas. OnParameterControlSizeChanged divides the new height by it to
        /// get a temporary vertical stretch. While it is still 0 no stretch is applied.
        /// </summary>
        private double _drawnCanvasHeight;
        /// <summary>
        /// Pixel width under which DrawBaseCanvas draws a measure with its beat lines hidden and
        /// then skips following measures until their summed width reaches this value again.
        /// </summary>
        private const double _minWidthToDisplayUIMeasure = 30;
        /// <summary>
        /// Debounces resize redraws. Every size change restarts it, so the full redraw runs only
        /// once the height has been stable for its interval.
        /// </summary>
        private DispatcherTimer _delayDrawingTimer;
        /// <summary>
        /// One transform instance is shared by all seven canvases, so a single ScaleX or ScaleY
        /// change stretches every layer together. Each redraw method puts ScaleY back to 1.
        /// </summary>
        private ScaleTransform _scaleTransform = new ScaleTransform(1, 1);
        /// <summary>
        /// Thickness is a struct, so after editing this copy it has to be assigned to
        /// xDragRectangle.Margin again before the change takes effect.
        /// </summary>
        private Thickness _rangeSelectionRectangleMargin;
        /// <summary>
        /// Scratch margin reused for both outside-part dark layers. Like any struct field, it must
        /// be reassigned to Margin after each edit.
        /// </summary>
        private Thickness _thickness;
        private Brush _brushBackground;
        private Brush _brushControlParameterFill;
        private Brush _brushControlParameterSelectedFill;
        private Brush _brushPencilToolThumbnail;
        private Pen _measureLinePen;
        private Pen _penBreakPointLine;
        private Pen _penPencilToolThumbnail;
        private Style _styleMeasureLine;
        /// <summary>
        /// Snap grid in ticks, filled by PrepareDragBreakPoint and read by UpdateMoveThumbnail.
        /// Being a SortedSet it is ascending and free of duplicates, so the neighbour search there
        /// can break at the first tick greater than the pointer.
        /// </summary>
        private SortedSet<int> _parameterSnapPositionList = new SortedSet<int>();
        /// <summary>
        /// Largest tick span a single line object may cover. CreateThumbLine, CreateLineObject and
        /// the uniform branch of CreateControlParameterObject all split longer spans into chained
        /// pieces.
        /// </summary>
        private const int _maxLineLength = 20000;
        private Point[] _points = new Point[3];
        /// <summary>
        /// Pencil stroke samples for the current drag. UpdateDragPencilThumbnail keeps them sorted
        /// by X and turns X into a thumb Time and Y into a thumb Value.
        /// </summary>
        public List<Point> DragPoints { get; set; } = new List<Point>();
        /// <summary>
        /// (-1, -1) marks that no sample has been taken yet, so the first UpdateDragPencilThumbnail
        /// call removes nothing.
        /// </summary>
        public Point PrevDragPoint { get; set; } = new Point(-1, -1);
        #region Constructors
        public ParameterControl()
        {
            InitializeComponent();
            // Every layer gets the same transform so that stretching during a resize or zoom keeps
            // the measures, bars, lines, thumbs and selection rectangle aligned.
            xCanvasBase.RenderTransform = _scaleTransform;
            xCanvasLine.RenderTransform = _scaleTransform;
            xCanvasBreakPoint.RenderTransform = _scaleTransform;
            xCanvasOutsideActivePart.RenderTransform = _scaleTransform;
            xCanvasThumbLine.RenderTransform = _scaleTransform;
            xCanvasThumbBreakPoint.RenderTransform = _scaleTransform;
            xCanvasRectangle.RenderTransform = _scaleTransform;
            
            // DispatcherTimer raises Tick on the dispatcher thread, so the redraw in
            // OnDelayDrawingTimerTick may touch the canvases directly.
            this._delayDrawingTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
            this._delayDrawingTimer.Interval = TimeSpan.FromMilliseconds(300);
            this._delayDrawingTimer.Tick += OnDelayDrawingTimerTick;
            
            // Resources and the view-model subscription are deferred to Loaded, when the
            // DataContext and the resource lookup chain are available.
            this.Loaded += OnParameterControlLoaded;
        }
        #endregion
        private void OnParameterControlLoaded(object sender, RoutedEventArgs args)
        {
            // Each brush and pen is looked up once and frozen when possible, so later renders
            // share an immutable instance. Frozen objects cannot be changed afterwards. The
            // as-casts yield null if a key resolves to a non-brush, and the CanFreeze checks then
            // dereference it.
            this._brushBackground = FindResource("ControlParameterBackgroundBrush") as Brush;
            if (this._brushBackground.CanFreeze)
                this._brushBackground.Freeze();

            this._brushControlParameterFill = FindResource("BreakPointFillBrush") as Brush;
            if (this._brushControlParameterFill.CanFreeze)
                this._brushControlParameterFill.Freeze();

            this._brushControlParameterSelectedFill = FindResource("BreakPointSelectedFillBrush") as Brush;
            if (this._brushControlParameterSelectedFill.CanFreeze)
                this._brushControlParameterSelectedFill.Freeze();
            
            this._brushPencilToolThumbnail = FindResource("BarFillBrush") as Brush;
            if (this._brushPencilToolThumbnail.CanFreeze)
                this._brushPencilToolThumbnail.Freeze();

            this._measureLinePen = new Pen(FindResource("MeasureLineBrush") as Brush, 1);
            if (this._measureLinePen.CanFreeze)
                this._measureLinePen.Freeze();

            // The breakpoint line pen is built from the breakpoint fill brush, so connecting lines
            // match the colour of unselected breakpoints.
            this._penBreakPointLine = new Pen(this._brushControlParameterFill, 1);
            if (this._penBreakPointLine.CanFreeze)
                this._penBreakPointLine.Freeze();

            this._penPencilToolThumbnail = new Pen(this._brushPencilToolThumbnail, 1);
            if (this._penPencilToolThumbnail.CanFreeze)
                this._penPencilToolThumbnail.Freeze();

            this._styleMeasureLine = FindResource("MeasureLineStyle") as Style;

            // Without this subscription UpdateView never runs. If the DataContext is not yet a
            // MusicalEditorViewModel when Loaded fires, the control receives no update
            // notifications at all.
            MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
            if (vm != null)
                vm.UpdateViewEvent += UpdateView;

            // Detaching after the first run keeps the resource setup and the event subscription
            // from being repeated, since WPF can raise Loaded again when the element is
            // re-attached to a tree.
            Loaded -= OnParameterControlLoaded;
        }
        /// <summary>
        /// Instead of redrawing on every resize step, stretches the existing drawing by new height
        /// divided by drawn height. For example, content drawn at 100 px shown at 150 px gets
        /// ScaleY 1.5. Restarting the timer on each event delays the real redraw until 300 ms after
        /// the last change.
        /// </summary>
        private void OnParameterControlSizeChanged(object sender, SizeChangedEventArgs args)
        {
            MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
            if (vm == null) { return; }

            if (0 < this._drawnCanvasHeight)
            {
                if (vm.ParameterControlHeight != this._drawnCanvasHeight)
                {
                    this._scaleTransform.ScaleY = vm.ParameterControlHeight / this._drawnCanvasHeight;
                    this._delayDrawingTimer.Stop();
                    this._delayDrawingTimer.Start();
                }
            }

            // At zero height nothing can be shown, so the realised breakpoint children are
            // dropped. Later create or redraw calls rebuild them.
            if (vm.ParameterControlHeight == 0)
            {
                this.xCanvasBreakPoint.Children.Clear();
            }
        }
        /// <summary>
        /// Stopping first makes the timer one-shot per burst of resizes. The redraw lays everything
        /// out at the real height; RedrawBreakPointCanvas also resets ScaleY to 1 and records the
        /// new drawn height.
        /// </summary>
        private void OnDelayDrawingTimerTick(object sender, EventArgs args)
        {
            this._delayDrawingTimer.Stop();

            MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
            if (vm == null) { return; }

            DrawBaseCanvas(vm);
            RedrawBreakPointCanvas(vm);
            UpdateOutsideActivePartLayer(vm);
            vm.UpdateViewport();
        }
        /// <summary>
        /// Scans the virtual breakpoint list in order and returns the first UIBreakPoint whose
        /// IsHit accepts the point at the current lane height. Bars and other controls fail the
        /// as-cast and are skipped. Returns null when there is no view model, no canvas or no hit.
        /// </summary>
        public UIBreakPoint FindBreakPointParameter(Point pt)
        {
            MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
            if (vm == null) { return null; }

            List<UIControl> virtualChildren = this.xCanvasBreakPoint?.VirtualChildren;
            if (virtualChildren == null) { return null; }

            for (int i = 0; i < virtualChildren.Count; ++i)
            {
                UIBreakPoint breakPoint = virtualChildren[i] as UIBreakPoint;
                if (breakPoint?.IsHit(vm, pt, vm.ParameterControlHeight) == true)
                {
                    return breakPoint;
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike FindBreakPointParameter, this uses WPF visual hit testing, so only bars that are
        /// actually realised in the visual tree can be found.
        /// </summary>
        public UIBar FindBarParameter(Point pt)
        {
            if (!(this.DataContext is MusicalEditorViewModel vm)) { return null; }

            UIBar barHit = null;
            VisualTreeHelper.HitTest(
                this.xCanvasBreakPoint as Visual,
                (DependencyObject o) =>
                {
                    // Plain Canvas and FastCanvas are passed through so their children get tested.
                    // A UIBar is tested without descending into its content, and any other visual
                    // is skipped together with its subtree, so only bars can produce a result.
                    return o.GetType() == typeof(Canvas) ? HitTestFilterBehavior.ContinueSkipSelf :
                           o.GetType() == typeof(FastCanvas) ? HitTestFilterBehavior.ContinueSkipSelf :
                           o.GetType() == typeof(UIBar) ? HitTestFilterBehavior.ContinueSkipChildren : HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                },
                (HitTestResult r) =>
                {
                    // The first UIBar hit ends the search, so with overlapping bars the topmost
                    // one returned by the hit test wins.
                    barHit = r.VisualHit as UIBar;
                    if (barHit != null) return HitTestResultBehavior.Stop;
                    else return HitTestResultBehavior.Continue;
                },
                new PointHitTestParameters(pt)
            );
            return barHit;
        }
        /// <summary>
        /// Moves the preview objects built by CreateMoveThumb to follow the pointer. Velocity and
        /// Mouth shift bar heights in pixels. Other types move breakpoint thumbs in ticks and
        /// values and report those offsets through the ref parameters so the caller can apply them.
        /// </summary>
        public void UpdateMoveThumbnail(Point pt, Point ptStart, UIControl targetCtrl, ref int horizontalOffset, ref int verticalOffset)
        {
            MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
            if (vm == null) { return; }

            if (this.ControlParameterType == ControlParameterTypeEnum.Velocity || this.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                // Y grows downward, so dragging up gives a positive delta. For example, a start Y
                // of 80 and a current Y of 50 add 30 px to every bar's OriginalValue, clamped to
                // 0..ParameterControlHeight. The ref offsets are left untouched in this branch.
                int relativeValue = (int)(ptStart.Y - pt.Y);
                if (relativeValue != 0)
                {
                    foreach (object child in this.xCanvasThumbBreakPoint.Children)
                    {
                        UIThumbBar thumbBar = child as UIThumbBar;
                        if (thumbBar != null)
                        {
                            thumbBar.Value = thumbBar.OriginalValue + relativeValue;
                            if (thumbBar.Value < 0)
                                thumbBar.Value = 0;
                            else if (vm.ParameterControlHeight < thumbBar.Value)
                                thumbBar.Value = (int)vm.ParameterControlHeight;
                            thumbBar.InvalidateVisual();
                        }
                    }
                }
            }
            else
            {
                UIBreakPoint bp = targetCtrl as UIBreakPoint;
                if (bp == null) { return; }

                // originalPosition is the grabbed breakpoint's tick relative to its part. position
                // is the absolute tick under the pointer, with negative values raised to 0.
                int originalPosition = (int)bp.Controller.RelPosition;
                int position = vm.CalcViewPositionToTick(pt.X, true);
                if (position < 0) { position = 0; }
                // Rounds position to the nearest snap tick. The first pass finds the neighbours,
                // half their gap is added, and the second pass floors the result. With a grid of
                // 0, 480, 960: 700 becomes 940 and floors to 480, while 800 becomes 1040, is
                // capped at 960 and stays 960.
                if (vm.Quantize != QuantizeTypeEnum.Off)
                {
                    int tickPrev = 0;
                    int tickNext = 0;
                    foreach (int editLimit in this._parameterSnapPositionList)
                    {
                        if (editLimit <= position)
                            tickPrev = editLimit;
                        if (position < editLimit)
                        {
                            tickNext = editLimit;
                            break;
                        }
                    }
                    // If the pointer lies past the last grid tick, tickNext is still 0. Raising it
                    // to tickPrev makes the half step zero instead of negative.
                    if (tickNext < tickPrev)
                        tickNext = tickPrev;
                    position += (tickNext - tickPrev) / 2;
                    if (tickNext < position)
                        position = tickNext;

                    // Second pass takes the largest grid tick at or below the adjusted position.
                    // If no grid tick qualifies, div stays 0.
                    int div = 0;
                    foreach (int editLimit in this._parameterSnapPositionList)
                    {
                        if (editLimit <= position)
                            div = editLimit;
                        if (position < editLimit)
                            break;
                    }
                    position = div;
                }

                WIVSMMidiPart part = vm?.ActivePart;
                if (part == null) { return; }

                int viewStart = 0;
                int viewEnd = 0;
                VSMControllerType vsmType = Common.CtrlParamTypeToVSMControllerType(this.ControlParameterType);
                switch (vsmType)
                {
                case VSMControllerType.PitchBend:
                case VSMControllerType.Exciter:
                case VSMControllerType.Character:
                    // Maps pixel Y to a controller value, with top at -min and bottom at -max.
                    // With min -100, max 100 and a height of 200, Y = 50 gives 200 - 50 - 100 =
                    // 50. Only the difference between end and start is used.
                    viewStart = part.GetMaxControllerValue(vsmType) - part.GetMinControllerValue(vsmType) - (int)(ptStart.Y / vm.ParameterControlHeight * (part.GetMaxControllerValue(vsmType) - part.GetMinControllerValue(vsmType))) - part.GetMaxControllerValue(vsmType);
                    viewEnd = part.GetMaxControllerValue(vsmType) - part.GetMinControllerValue(vsmType) - (int)(pt.Y / vm.ParameterControlHeight * (part.GetMaxControllerValue(vsmType) - part.GetMinControllerValue(vsmType))) - part.GetMaxControllerValue(vsmType);
                    break;
                default:
                    // Unipolar mapping: top is max and bottom is 0. With max 127 and a height of
                    // 100, Y = 25 gives 127 - (int)31.75 = 96.
                    viewStart = part.GetMaxControllerValue(vsmType) - (int)(ptStart.Y / vm.ParameterControlHeight * part.GetMaxControllerValue(vsmType));
                    viewEnd = part.GetMaxControllerValue(vsmType) - (int)(pt.Y / vm.ParameterControlHeight * part.GetMaxControllerValue(vsmType));
                    break;
                }

                // Turns the snapped absolute tick into an offset from the breakpoint's current
                // place. For example, with the part at 1920, the breakpoint at relative 480 and
                // the pointer snapped to 2880, the offset is 2880 - 480 - 1920 = 480 ticks.
                int time = position - originalPosition - part.AbsPosition.Tick;
                int value = viewEnd - viewStart;

                // Stops the head selected controller from moving before tick 0. For example, with
                // AbsBegin 0, relative 100 and time -300, the sum is -200, so time becomes -100
                // and the head lands exactly on 0.
                WIVSMMidiController targetController = vm.GetHeadSelectedControlParameter();
                if (targetController != null)
                {
                    if (0 > part.AbsBegin.Tick + targetController.RelPosition.Tick + time)
                    {
                        time -= part.AbsBegin.Tick + targetController.RelPosition.Tick + time;
                    }
                }

                // Thumbs are always offset from their original time and value, so repeated calls
                // do not accumulate. Values are clamped to the part's range, and the preview line
                // is rebuilt afterwards. The offsets are reported even when both are zero.
                if (time != 0 || value != 0)
                {
                    foreach (object child in this.xCanvasThumbBreakPoint.Children)
                    {
                        UIThumbBreakPoint thumbBreakPoint = child as UIThumbBreakPoint;
                        if (thumbBreakPoint != null)
                        {
                            thumbBreakPoint.Time = thumbBreakPoint.OriginalTime + time;
                            thumbBreakPoint.Value = thumbBreakPoint.OriginalValue + value;
                            if (thumbBreakPoint.Value < part.GetMinControllerValue(vsmType))
                                thumbBreakPoint.Value = part.GetMinControllerValue(vsmType);
                            else if (part.GetMaxControllerValue(vsmType) < thumbBreakPoint.Value)
                                thumbBreakPoint.Value = part.GetMaxControllerValue(vsmType);
                            thumbBreakPoint.InvalidateVisual();
                        }
                    }

                    // Same resource key as the cached unselected breakpoint brush, so moving
                    // previews are drawn in the normal breakpoint colour.
                    Brush brushLine = FindResource("BreakPointFillBrush") as Brush;
                    this.CreateThumbLine(vm, vsmType, brushLine);
                }
                horizontalOffset = time;
                verticalOffset = value;
            }
        }
        /// <summary>
        /// Each new pencil sample overwrites earlier samples between it and the previous one.
        /// Moving from X 100 to 140 removes points with 100 &lt; X ≤ 140; moving back to 60 removes
        /// 60 ≤ X &lt; 100; staying at the same X removes points at that X. The new sample is then
        /// inserted.
        /// </summary>
        public void UpdateDragPencilThumbnail(Point ptInsert)
        {
            MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
            WIVSMMidiPart part = vm?.ActivePart;
            if (part == null) { return; }

            if (PrevDragPoint.X != -1)
            {
                if (PrevDragPoint.Y != -1)
                {
                    if (0 < DragPoints.Count)
                    {
                        // Walking backwards keeps RemoveAt from shifting unvisited items into an
                        // index the loop has already passed.
                        for (int i = DragPoints.Count - 1; 0 <= i; --i)
                        {
                            if (PrevDragPoint.X < ptInsert.X)
                            {
                                if (PrevDragPoint.X < DragPoints[i].X)
                                {
                                    if (DragPoints[i].X <= ptInsert.X)
                                    {
                                        DragPoints.RemoveAt(i);
                                    }
                                }
                            }
                            else if (ptInsert.X < PrevDragPoint.X)
                            {
                                if (ptInsert.X <= DragPoints[i].X)
                                {
                                    if (DragPoints[i].X < PrevDragPoint.X)
                                    {
                                        DragPoints.RemoveAt(i);
                                    }
                                }
                            }
                            else if (PrevDragPoint.X == ptInsert.X)
                            {
                                if (ptInsert.X == DragPoints[i].X)
                                {
                                    DragPoints.RemoveAt(i);
                                }
                            }
                        }
                    }
                }
            }
            DragPoints.Add(ptInsert);
            // The comparer truncates the X difference to int, so points less than one unit apart
            // compare as equal, and List.Sort does not preserve their order.
            DragPoints.Sort((Point a, Point b) => (int)(a.X - b.X));
            PrevDragPoint = ptInsert;

            VSMControllerType type = Common.CtrlParamTypeToVSMControllerType(this.ControlParameterType);
            int min = 0;
            int max = 0;
            // Bar types always use a fixed 0..127 range. Curve types use the active part's
            // controller range for this type.
            if (this.ControlParameterType == ControlParameterTypeEnum.Velocity || this.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                min = 0;
                max = 127;
            }
            else
            {
                min = part.GetMinControllerValue(type);
                max = part.GetMaxControllerValue(type);
            }

            UIThumbBreakPoint prevBreakPoint = null;
            // All thumb visuals are rebuilt from the full DragPoints list on every sample, so no
            // stale preview survives a removal.
            ClearThumbObjects();
            foreach (Point point in DragPoints)
            {
                UIThumbBreakPoint curBreakPoint = new UIThumbBreakPoint()
                {
                    Time = (int)point.X, Value = (int)point.Y, ToolTip = $"{point.Y}",
                    Minimum = min, Maximum = max,
                    Background = this._brushPencilToolThumbnail,
                    WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                };
                // Curve types drop a sample whose value equals the previous sample's value.
                // Because prevBreakPoint advances even for dropped samples, the comparison is with
                // the previous sample, not the last one added. Bar types add no points, only
                // UIThumbBarLine segments between consecutive samples.
                if (this.ControlParameterType != ControlParameterTypeEnum.Velocity && this.ControlParameterType != ControlParameterTypeEnum.Mouth)
                {
                    if (prevBreakPoint == null)
                    {
                        xCanvasThumbBreakPoint.Children.Add(curBreakPoint);
                    }
                    else
                    {
                        if (prevBreakPoint.Value != curBreakPoint.Value)
                        {
                            xCanvasThumbBreakPoint.Children.Add(curBreakPoint);
                        }
                    }
                }
                else
                {
                    if (prevBreakPoint != null)
                    {
                        UIThumbBarLine ctrlLine = new UIThumbBarLine()
                        {
                            BreakPointPrev = prevBreakPoint, BreakPointNext = curBreakPoint, PenLine = this._penPencilToolThumbnail,
                            WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight,
                        };
                        xCanvasThumbLine.Children.Add(ctrlLine);
                    }
                }
                prevBreakPoint = curBreakPoint;
            }
            // CreateThumbLine joins the curve thumbs, and it does nothing unless at least two
            // thumb children exist.
            if (this.ControlParameterType != ControlParameterTypeEnum.Velocity && this.ControlParameterType != ControlParameterTypeEnum.Mouth)
            {
                CreateThumbLine(vm, type, this._brushPencilToolThumbnail);
            }
            RedrawThumbnailCanvas(vm);
        }
        /// <summary>
        /// Builds the preview objects for a move drag and returns whether the target kind was
        /// recognised. Only selected items become thumbs. For breakpoints, the scan covers a window
        /// reaching one viewport width beyond each side of the visible area.
        /// </summary>
        public bool CreateMoveThumb(UIControl targetCtrl, Point ptDown)
        {
            MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
            WIVSMMidiPart part = vm?.ActivePart;
            if (part == null) { return false; }

            ZoomScrollViewer scroller = (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.xPianorollViewer;
            // For example, with HorizontalOffset 1000 and ViewportWidth 800, the visible span
            // 1000..1800 widens to pixels 200..2600 before conversion to ticks.
            int start = vm.CalcViewPositionToTick(scroller.HorizontalOffset - scroller.ViewportWidth, false);
            int end = vm.CalcViewPositionToTick(scroller.HorizontalOffset + scroller.ViewportWidth * 2, false);
            double height = vm.ParameterControlHeight;
            // Bar thumbs work in pixels. A 0..127 value is scaled by height / 127; for example,
            // velocity 64 at a height of 254 becomes 128 px. Minimum and Maximum are 0 and the
            // lane height, matching the clamping in UpdateMoveThumbnail.
            if (targetCtrl is UIBar)
            {
                foreach (UIControl ctrl in this.xCanvasBreakPoint.VirtualChildren)
                {
                    UIBar bar = ctrl as UIBar;
                    if (bar != null && bar.IsSelected == true)
                    {
                        UIThumbBar thumbBar = new UIThumbBar()
                        {
                            Time = part.AbsPosition.Tick + bar.Note.RelPosition.Tick,
                            Value = (int)(this.ControlParameterType == ControlParameterTypeEnum.Velocity ? bar.Note.NoteVelocity * (height / 127) : bar.Note.GetNoteExpression().Opening * (height / 127)),
                            OriginalValue = (int)(this.ControlParameterType == ControlParameterTypeEnum.Velocity ? bar.Note.NoteVelocity * (height / 127) : bar.Note.GetNoteExpression().Opening * (height / 127)),
                            Minimum = 0, Maximum = (int)height,
                            Background = bar.Note.GetOverlayFillBrush(),
                            WidthPerTick = vm.WidthPerTick, ViewHeight = height
                        };
                        this.xCanvasThumbBreakPoint.Children.Add(thumbBar);
                    }
                }
                return true;
            }
            else if (targetCtrl is UIBreakPoint)
            {
                UIBreakPoint bp = targetCtrl as UIBreakPoint;
                if (bp == null) { return false; }

                // The snap grid has to exist before UpdateMoveThumbnail runs, since that method
                // reads it for every pointer move.
                PrepareDragBreakPoint(ptDown, bp);

                bool first = true;
                bool findDown = false;
                WIVSMMidiController prevController = null;
                UIThumbBreakPoint curThumbBreakPoint = null;
                Brush brushLine = FindResource("BreakPointFillBrush") as Brush;

                VSMControllerType type = Common.CtrlParamTypeToVSMControllerType(this.ControlParameterType);
                ulong numController = part.GetNumController(type);
                // Controllers before the window only update prevController. The first controller
                // past the end stops the scan, except that a selected one becomes a single
                // trailing thumb. Selected controllers inside the window become thumbs; for the
                // first of them, a selected prevController is added first so the preview line
                // reaches in from outside the window.
                for (ulong controllerPos = 0; controllerPos < numController; ++controllerPos)
                {
                    WIVSMMidiController controller = part.GetController(type, controllerPos);
                    if (controller == null)
                    {
                        continue;
                    }
                    if (part.AbsBegin.Tick + controller.RelPosition.Tick < start)
                    {
                        prevController = controller;
                    }
                    else if (part.AbsBegin.Tick + controller.RelPosition.Tick > end)
                    {
                        if (controller.Selected == false)
                        {
                            break;
                        }
                        else
                        {
                            curThumbBreakPoint = new UIThumbBreakPoint()
                            {
                                Controller = controller, Time = part.AbsPosition.Tick + controller.RelPosition.Tick, OriginalTime = part.AbsPosition.Tick + controller.RelPosition.Tick,
                                Value = controller.Value, OriginalValue = controller.Value,
                                Minimum = part.GetMinControllerValue(type), Maximum = part.GetMaxControllerValue(type),
                                Background = brushLine,
                                WidthPerTick = vm.WidthPerTick, ViewHeight = height
                            };
                            findDown = true;
                            break;
                        }
                    }
                    else
                    {
                        if (controller.Selected == true)
                        {
                            UIThumbBreakPoint thumb = null;
                            if (first == true)
                            {
                                first = false;
                                int numSelectedController = vm.GetNumSelectedControlParameter();
                                if (prevController != null && prevController.Selected == true)
                                {
                                    thumb = new UIThumbBreakPoint()
                                    {
                                        Controller = prevController, Time = part.AbsBegin.Tick + prevController.RelPosition.Tick, OriginalTime = part.AbsBegin.Tick + prevController.RelPosition.Tick,
                                        Value = prevController.Value, OriginalValue = prevController.Value,
                                        Minimum = part.GetMinControllerValue(type), Maximum = part.GetMaxControllerValue(type),
                                        Background = brushLine,
                                        WidthPerTick = vm.WidthPerTick, ViewHeight = height
                                    };
                                    this.xCanvasThumbBreakPoint.Children.Add(thumb);
                                }
                            }
                            thumb = new UIThumbBreakPoint()
                            {
                                Controller = controller, Time = part.AbsBegin.Tick + controller.RelPosition.Tick, OriginalTime = part.AbsBegin.Tick + controller.RelPosition.Tick,
                                Value = controller.Value, OriginalValue = controller.Value,
                                Minimum = part.GetMinControllerValue(type), Maximum = part.GetMaxControllerValue(type),
                                Background = brushLine,
                                WidthPerTick = vm.WidthPerTick, ViewHeight = height
                            };
                            this.xCanvasThumbBreakPoint.Children.Add(thumb);
                            curThumbBreakPoint = thumb;
                        }
                    }
                }

                // Adding the trailing thumb after the loop puts it last in Children, which
                // CreateThumbLine treats as the tail.
                if (findDown == true)
                {
                    if (curThumbBreakPoint != null)
                    {
                        this.xCanvasThumbBreakPoint.Children.Add(curThumbBreakPoint);
                    }
                }
                this.CreateThumbLine(vm, type, brushLine);
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Joins the thumb breakpoints, in Children order, into UIThumbLine pieces. A piece is
        /// closed when GetLineLength reaches _maxLineLength, the next piece starts from a copy of
        /// its tail, and longer gaps are filled with flat points. For example, a head at 0 followed
        /// by a point at 50000 yields flat pieces ending at 20000 and 40000, and then 40000..50000
        /// ramps to the new value.
        /// </summary>
        private void CreateThumbLine(MusicalEditorViewModel vm, VSMControllerType vsmType, Brush brushLine)
        {
            // With fewer than two thumbs there is nothing to join, and any existing thumb lines
            // are left in place because the clear comes after this check.
            if (this.xCanvasThumbBreakPoint.Children.Count < 2)
            {
                return;
            }

            this.xCanvasThumbLine.Children.Clear();

            WIVSMMidiPart part = vm?.ActivePart;
            if (part == null) { return; }

            Pen pen = new Pen(brushLine, 1);
            UIThumbLine curLine = new UIThumbLine()
            {
                Minimum = part.GetMinControllerValue(vsmType), Maximum = part.GetMaxControllerValue(vsmType),
                PenLine = pen,
                WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
            };

            int index = 0;
            // The last child is the tail, and the walk stops once the current child Equals it. Any
            // child that is not a UIThumbBreakPoint ends the walk early through the null from the
            // as-cast.
            UIThumbBreakPoint tailBreakPoint = this.xCanvasThumbBreakPoint.Children[this.xCanvasThumbBreakPoint.Children.Count - 1] as UIThumbBreakPoint;
            UIThumbBreakPoint curBreakPoint = this.xCanvasThumbBreakPoint.Children[index] as UIThumbBreakPoint;
            while (curBreakPoint != null)
            {
                curLine.BreakPoints.Add(curBreakPoint);
                if (_maxLineLength <= curLine.GetLineLength())
                {
                    curLine.BreakPoints.Remove(curBreakPoint);

                    curLine.Width = curLine.GetLineLength() * vm.WidthPerTick;
                    curLine.Height = 0;
                    Canvas.SetLeft(curLine, curLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
                    Canvas.SetTop(curLine, 0);

                    this.xCanvasThumbLine.Children.Add(curLine);

                    UIThumbBreakPoint newHeadBreakPoint = new UIThumbBreakPoint() { Time = curLine.GetTailBreakPoint().Time, Value = curLine.GetTailBreakPoint().Value };
                    curLine = new UIThumbLine()
                    {
                        Minimum = part.GetMinControllerValue(vsmType), Maximum = part.GetMaxControllerValue(vsmType),
                        PenLine = pen,
                        WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                    };
                    curLine.BreakPoints.Add(newHeadBreakPoint);

                    if (_maxLineLength < curBreakPoint.Time - curLine.GetHeadBreakPoint().Time)
                    {
                        for (int t = curLine.GetHeadBreakPoint().Time + _maxLineLength; t < curBreakPoint.Time; t += _maxLineLength)
                        {
                            UIThumbBreakPoint insertedBreakPoint = new UIThumbBreakPoint() { Time = t, Value = newHeadBreakPoint.Value };
                            curLine.BreakPoints.Add(insertedBreakPoint);

                            curLine.Width = curLine.GetLineLength() * vm.WidthPerTick;
                            curLine.Height = 0;
                            Canvas.SetLeft(curLine, curLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
                            Canvas.SetTop(curLine, 0);

                            this.xCanvasThumbLine.Children.Add(curLine);

                            curLine = new UIThumbLine()
                            {
                                Minimum = part.GetMinControllerValue(vsmType), Maximum = part.GetMaxControllerValue(vsmType),
                                PenLine = pen,
                                WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                            };
                            curLine.BreakPoints.Add(insertedBreakPoint);
                        }
                    }
                    curLine.BreakPoints.Add(curBreakPoint);
                }
                if (curBreakPoint.Equals(tailBreakPoint))
                {
                    curBreakPoint = null;
                }
                else
                {
                    ++index;
                    curBreakPoint = this.xCanvasThumbBreakPoint.Children[index] as UIThumbBreakPoint;
                }
            }

            if (0 != curLine.BreakPoints.Count)
            {
                // Sorted by Time before sizing, so GetHeadBreakPoint and the width refer to the
                // earliest point of the final piece.
                curLine.BreakPoints.Sort((UIThumbBreakPoint a, UIThumbBreakPoint b) => a.Time - b.Time);

                curLine.Width = curLine.GetLineLength() * vm.WidthPerTick;
                curLine.Height = 0;
                Canvas.SetLeft(curLine, curLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
                Canvas.SetTop(curLine, 0);

                this.xCanvasThumbLine.Children.Add(curLine);
            }
        }
        public void ClearThumbObjects()
        {
            this.xCanvasThumbBreakPoint.Children.Clear();
            this.xCanvasThumbLine.Children.Clear();
        }
        /// <summary>
        /// Starts the selection rectangle as a zero-size box at the press point. DragRectangle only
        /// resizes it while it is visible.
        /// </summary>
        public void BeginDragRectangle(Point pt)
        {
            this._rangeSelectionRectangleMargin.Left = pt.X;
            this._rangeSelectionRectangleMargin.Top = pt.Y;
            this._rangeSelectionRectangleMargin.Right = 0;
            this._rangeSelectionRectangleMargin.Bottom = 0;
            this.xDragRectangle.Margin = this._rangeSelectionRectangleMargin;

            this.xDragRectangle.Width = 0;
            this.xDragRectangle.Height = 0;

            this.xDragRectangle.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Normalises the four drag directions so that Margin.Left and Margin.Top are always the
        /// top-left corner and width and height are never negative. For example, a start of (100,
        /// 50) and a pointer at (40, 80) give left 40, top 50, width 60 and height 30.
        /// </summary>
        public void DragRectangle(Point pt, Point ptStart)
        {
            if (this.xDragRectangle.Visibility == Visibility.Visible)
            {
                if (!(this.DataContext is MusicalEditorViewModel vm)) { return; }

                if (0 <= (pt.X - ptStart.X) && 0 <= (pt.Y - ptStart.Y))
                {
                    this._rangeSelectionRectangleMargin.Left = ptStart.X;
                    this._rangeSelectionRectangleMargin.Top = ptStart.Y;
                    this._rangeSelectionRectangleMargin.Right = 0;
                    this._rangeSelectionRectangleMargin.Bottom = 0;
                    this.xDragRectangle.Margin = this._rangeSelectionRectangleMargin;
                    this.xDragRectangle.Width = pt.X - ptStart.X;
                    this.xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if ((pt.X - ptStart.X) < 0 && 0 <= (pt.Y - ptStart.Y))
                {
                    this._rangeSelectionRectangleMargin.Left = pt.X;
                    this._rangeSelectionRectangleMargin.Top = ptStart.Y;
                    this._rangeSelectionRectangleMargin.Right = 0;
                    this._rangeSelectionRectangleMargin.Bottom = 0;
                    this.xDragRectangle.Margin = this._rangeSelectionRectangleMargin;
                    this.xDragRectangle.Width = ptStart.X - pt.X;
                    this.xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if (0 <= (pt.X - ptStart.X) && (pt.Y - ptStart.Y) < 0)
                {
                    this._rangeSelectionRectangleMargin.Left = ptStart.X;
                    this._rangeSelectionRectangleMargin.Top = pt.Y;
                    this._rangeSelectionRectangleMargin.Right = 0;
                    this._rangeSelectionRectangleMargin.Bottom = 0;
                    this.xDragRectangle.Margin = this._rangeSelectionRectangleMargin;
                    this.xDragRectangle.Width = pt.X - ptStart.X;
                    this.xDragRectangle.Height = ptStart.Y - pt.Y;
                }
                else
                {
                    this._rangeSelectionRectangleMargin.Left = pt.X;
                    this._rangeSelectionRectangleMargin.Top = pt.Y;
                    this._rangeSelectionRectangleMargin.Right = 0;
                    this._rangeSelectionRectangleMargin.Bottom = 0;
                    this.xDragRectangle.Margin = this._rangeSelectionRectangleMargin;
                    this.xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
                    this.xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
                }                
            }
        }
        /// <summary>
        /// Collapsing the size before hiding means the next BeginDragRectangle never flashes the
        /// previous box.
        /// </summary>
        public void EndDragRectangle()
        {
            this.xDragRectangle.Width = 0;
            this.xDragRectangle.Height = 0;
            this.xDragRectangle.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Resets selected bars: velocity to 64, or mouth opening to 127. Returns false at the
        /// first note whose SetNoteExpression fails, leaving notes already processed changed. For
        /// curve types no bar matches, so it returns true with nothing changed.
        /// </summary>
        public bool SetDefaultBarParameter()
        {
            foreach (UIControl ctrl in this.xCanvasBreakPoint.VirtualChildren)
            {
                UIBar bar = ctrl as UIBar;
                if (bar?.IsSelected == true)
                {
                    if (this.ControlParameterType == ControlParameterTypeEnum.Velocity)
                    {
                        bar.Note.NoteVelocity = 64;
                    }
                    else if (this.ControlParameterType == ControlParameterTypeEnum.Mouth)
                    {
                        VSMNoteExpression ex = bar.Note.GetNoteExpression();
                        ex.Opening = 127;
                        if (!bar.Note.SetNoteExpression(ex)) { return false; }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the snap grid from three passes that the set merges: multiples of TickPerQuantize
        /// from 0 to SongEnd, and steps down and up from the breakpoint's relative tick. For
        /// example, with a step of 480 and a breakpoint at 100, the grid becomes 0, 100, 480, 580,
        /// 960, 1060 and so on. It stays empty when quantize is off or either view model is
        /// missing.
        /// </summary>
        public void PrepareDragBreakPoint(Point pt, UIBreakPoint bp)
        {
            this._parameterSnapPositionList.Clear();

            TrackEditorViewModel teVM = (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            MusicalEditorViewModel meVM = DataContext as MusicalEditorViewModel;
            if (teVM == null || meVM == null) { return; }

            if (meVM.Quantize != QuantizeTypeEnum.Off)
            {

                for (int tick = 0; tick <= teVM.SongEnd.Tick; tick += meVM.TickPerQuantize)
                {
                    this._parameterSnapPositionList.Add(tick);
                }

                for (int tick = (int)bp.Controller.RelPosition; 0 <= tick; tick -= meVM.TickPerQuantize)
                {
                    this._parameterSnapPositionList.Add(tick);
                }

                for (int tick = (int)bp.Controller.RelPosition; tick <= teVM.SongEnd.Tick; tick += meVM.TickPerQuantize)
                {
                    this._parameterSnapPositionList.Add(tick);
                }
            }
        }
        /// <summary>
        /// Routes each view-update flag to the lightest work that keeps the lane correct: full
        /// rebuild, reposition at a new zoom, in-place value patch, recolour, or nothing. Flags not
        /// listed go to the default branch, which uses the observer arguments.
        /// </summary>
        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.NONE) { return; }

            MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
            if (vm == null) { return; }

            switch (typeFlags)
            {
                // Loading or changing the selection layout needs everything rebuilt: objects,
                // measures, outside-part shading and the recorded drawn height.
                case UpdateViewTypeFlag.LOAD_SEQUENCE:
                case UpdateViewTypeFlag.SETTING_SELECTION_DIV:
                    CreateControlParameterObject(vm, this.ControlParameterType);
                    DrawBaseCanvas(vm);
                    UpdateOutsideActivePartLayer(vm);
                    DrawBreakPointCanvas(vm);
                    vm.UpdateViewport();
                    break;
                case UpdateViewTypeFlag.SELECT_PART:
                    CreateControlParameterObject(vm, this.ControlParameterType);
                    DrawBaseCanvas(vm);
                    UpdateOutsideActivePartLayer(vm);
                    DrawBreakPointCanvas(vm);
                    // CreateControlParameterObject returns before clearing when there is no active
                    // part, so the old objects must be cleared here explicitly.
                    if (vm.ActivePart == null) { ClearControlParameterObject(); }
                    vm.UpdateViewport();
                    break;
                // Zoom only changes WidthPerTick, so existing objects are repositioned rather than
                // rebuilt. ScaleX goes back to 1 because the redraw replaces the stretch applied
                // by the ViewCanvasHorizontalZoom callback.
                case UpdateViewTypeFlag.ZOOM_IN:
                case UpdateViewTypeFlag.ZOOM_OUT:
                case UpdateViewTypeFlag.HorizontalZoomed:
                    DrawBaseCanvas(vm);
                    UpdateOutsideActivePartLayer(vm);
                    RedrawBreakPointCanvas(vm);
                    vm.UpdateViewport();
                    if (this._scaleTransform.ScaleX != 1)
                    {
                        this._scaleTransform.ScaleX = 1;
                    }
                    break;
                // Only bar values change, so UpdateVelocityObject patches them in place without
                // rebuilding.
                case UpdateViewTypeFlag.VELOCITY_CHANGED:
                    UpdateVelocityObject(vm);
                    vm.UpdateViewport();
                    break;
                case UpdateViewTypeFlag.MOUTH_CHANGED:
                    UpdateMouthObject(vm);
                    vm.UpdateViewport();
                    break;
                case UpdateViewTypeFlag.UPDATE_VERTICAL_RESOLUTION:
                    CreateControlParameterObject(vm, this.ControlParameterType);
                    vm.UpdateViewport();
                    break;
                // Selection changes only need recolouring, done by
                // RedrawSelectChangedControlParameters.
                case UpdateViewTypeFlag.SELECT_PART_UPDATED:
                case UpdateViewTypeFlag.UNSELECT_PART_UPDATED:
                    RedrawSelectChangedControlParameters();
                    vm.UpdateViewport();
                    break;
                case UpdateViewTypeFlag.SELECTED_PART_MOVED:
                    break;
                case UpdateViewTypeFlag.VIEW_TOGGLE_CONTROL_PARAMETER:
                    {
                        // The new type comes in addition and is used for the rebuild instead of
                        // the ControlParameterType property. All parameter selections are cleared
                        // first, and the choice is saved to settings.
                        ControlParameterTypeEnum type = (ControlParameterTypeEnum)addition;
                        vm.SelectAllControlParameters(false);
                        CreateControlParameterObject(vm, type);
                        DrawBaseCanvas(vm);
                        DrawBreakPointCanvas(vm);
                        vm.UpdateViewport();
                        Settings.Default.Musical_ControlParameter_Type = (ushort)type;
                    }
                    break;
                case UpdateViewTypeFlag.UPDATE_PARTS_RANGE:
                case UpdateViewTypeFlag.UPDATE_PART_FIRST_SELECTED:
                    RedrawBreakPointCanvas(vm);
                    vm.UpdateViewport();
                    break;
                // Restores the saved parameter type onto the view model, turns the lane's show
                // setting on, and then rebuilds everything.
                case UpdateViewTypeFlag.MIDI_CONTROLLER_SERIALIZED:
                    vm.ControlParameterType = (ControlParameterTypeEnum)(ushort)Settings.Default.Musical_ControlParameter_Type;
                    Settings.Default.Musical_ControlParameter_Show = true;
                    CreateControlParameterObject(vm, this.ControlParameterType);
                    DrawBaseCanvas(vm);
                    DrawBreakPointCanvas(vm);
                    UpdateOutsideActivePartLayer(vm);
                    vm.UpdateViewport();
                    break;
                case UpdateViewTypeFlag.UPDATE_PARTS_FORWARD:
                    RedrawBreakPointCanvas(vm);
                    vm.UpdateViewport();
                    break;
                case UpdateViewTypeFlag.OPENING_CHANGED:
                    {
                        // Opening changes affect only bar lanes; curve lanes ignore them.
                        if (this.ControlParameterType != ControlParameterTypeEnum.Velocity && this.ControlParameterType != ControlParameterTypeEnum.Mouth) { break; }
                        CreateControlParameterObject(vm, this.ControlParameterType);
                        vm.UpdateViewport();
                    }
                    break;
                case UpdateViewTypeFlag.TIMESIG_INSERT:
                case UpdateViewTypeFlag.TIMESIG_MOVED:
                case UpdateViewTypeFlag.SELECT_TRACK_UPDATED:
                case UpdateViewTypeFlag.UNSELECT_TRACK_UPDATED:
                case UpdateViewTypeFlag.SELECT_TRACK_SELECTED:
                case UpdateViewTypeFlag.UNSELECT_TRACK_SELECTED:
                case UpdateViewTypeFlag.TRACK_MOVED:
                case UpdateViewTypeFlag.PITCH_EDIT_MODE_CHANGED:
                case UpdateViewTypeFlag.VerticalZoomed:
                    break;
                // Uses the observer to patch or rebuild. observer is dereferenced here, so it must
                // be non-null whenever an active track and part exist. Track notifications clear
                // the lane on removal when the active part has left the active track; otherwise
                // each object is patched. Other removals and position or duration changes rebuild
                // everything, and remaining changes are patched per object.
                default:
                    if (vm.ActiveTrack == null || vm.ActivePart == null)
                    {
                        ClearControlParameterObject();
                    }
                    else if (observer.ObjectsType == typeof(WIVSMMidiTrack))
                    {
                        foreach (object obj in observer.Objects)
                        {
                            if (observer.NotifyType == VSMNotifyType.DidRemove)
                            {
                                if (!vm.ActivePart.Parent.Equals(vm.ActiveTrack))
                                {
                                    ClearControlParameterObject();
                                    break;
                                }
                            }
                            else
                            {
                                UpdateBreakPointObject(vm, observer.NotifyType, obj, observer.ObjectsType);
                            }
                        }
                    }
                    else if (vm.ActivePart.Parent.Equals(vm.ActiveTrack))
                    {
                        if (observer.NotifyType == VSMNotifyType.DidRemove)
                        {
                            ClearControlParameterObject();
                            CreateControlParameterObject(vm, this.ControlParameterType);
                        }
                        else if (observer.NotifyType == VSMNotifyType.DidUpdatePos || observer.NotifyType == VSMNotifyType.DidUpdateDuration)
                        {
                            ClearControlParameterObject();
                            CreateControlParameterObject(vm, this.ControlParameterType);
                            UpdateOutsideActivePartLayer(vm);
                        }
                        else
                        {
                            foreach (object obj in observer.Objects)
                            {
                                UpdateBreakPointObject(vm, observer.NotifyType, obj, observer.ObjectsType);
                            }
                        }
                    }
                    // Every default-path notification ends with measures redrawn and all objects
                    // laid out again at the current scale.
                    DrawBaseCanvas(vm);
                    RedrawBreakPointCanvas(vm);
                    vm.UpdateViewport();
                    break;
            }
        }
        #region
        /// <summary>
        /// Shares the view model's horizontal zoom property through AddOwner. A value other than 1
        /// is applied at once as ScaleX, stretching the current drawing until a zoom update redraws
        /// it and resets ScaleX to 1.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty = MusicalEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(ParameterControl), new PropertyMetadata(1.0,
            (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            {
                double val = (double)e.NewValue;
                if (val != 1)
                {
                    (d as ParameterControl)._scaleTransform.ScaleX = val;
                }
                return;
            })
        );
        public double ViewCanvasHorizontalZoom
        {
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }
        /// <summary>
        /// Shares the view model's parameter-type property through AddOwner, with Velocity as the
        /// default. A change rebuilds the attached behaviours to suit the new type.
        /// </summary>
        public static readonly DependencyProperty ControlParameterTypeProperty = MusicalEditorViewModel.ControlParameterTypeProperty.AddOwner(typeof(ParameterControl), new PropertyMetadata(ControlParameterTypeEnum.Velocity,
            (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            {
                (d as ParameterControl).ControlParameterTypePropertyChanged(e);
                return;
            })
        );
        public ControlParameterTypeEnum ControlParameterType
        {
            get { return (ControlParameterTypeEnum)GetValue(ControlParameterTypeProperty); }
            set { SetValue(ControlParameterTypeProperty, value); }
        }
        /// <summary>
        /// Chooses the attached behaviours from the current EditMode. Idle removes all of them.
        /// Arrow, Scissors and Emotion restore the default cursor and install the selection, move
        /// and song-position behaviours. Pencil sets the pencil cursor and installs insert, move
        /// and single-select behaviours. Any other EditMode value leaves the behaviours as they
        /// are.
        /// </summary>
        private void ControlParameterTypePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            EditModeME modeME = (EditModeME)args.NewValue;
            var behaviors = System.Windows.Interactivity.Interaction.GetBehaviors(this);
            switch (this.EditMode)
            {
                case EditModeME.Idle:
                    behaviors.Clear();
                    break;

                case EditModeME.Arrow:
                case EditModeME.Scissors:
                case EditModeME.Emotion:
                    this.Cursor = null;
                    if (this.ControlParameterType == ControlParameterTypeEnum.Velocity || this.ControlParameterType == ControlParameterTypeEnum.Mouth)
                    {
                        behaviors.Clear();
                        behaviors.Add(new ParameterViewArrowIdleBehavior());
                        behaviors.Add(new ParameterViewParameterRectangleSelectBehavior());
                        behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
                        behaviors.Add(new ParameterViewParameterMoveBehavior());
                        behaviors.Add(new ParameterViewParameterCtrlSelectBehavior());
                        behaviors.Add(new ParameterViewParameterShiftSelectBehavior());
                        behaviors.Add(new ParameterViewParameterSingleSelectBehavior());
                        behaviors.Add(new ParameterViewSongPositionJumpBehavior());
                    }
                    else
                    {
                        behaviors.Clear();
                        behaviors.Add(new ParameterViewArrowIdleBehavior());
                        behaviors.Add(new ParameterViewParameterRectangleSelectBehavior());
                        behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
                        behaviors.Add(new ParameterViewParameterMoveBehavior());
                        behaviors.Add(new ParameterViewParameterCtrlSelectBehavior());
                        behaviors.Add(new ParameterViewParameterShiftSelectBehavior());
                        behaviors.Add(new ParameterViewParameterSingleSelectBehavior());
                        behaviors.Add(new ParameterViewSongPositionJumpBehavior());
                    }
                    break;

                case EditModeME.Pencil:
                    this.Cursor = VocCursors.Pencil;
                    if (this.ControlParameterType == ControlParameterTypeEnum.Velocity || this.ControlParameterType == ControlParameterTypeEnum.Mouth)
                    {
                        behaviors.Clear();
                        behaviors.Add(new ParameterViewPencilIdleBehavior());
                        behaviors.Add(new ParameterViewParameterInsertWaitBehavior());
                        behaviors.Add(new ParameterViewParameterInsertBehavior());
                        behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
                        behaviors.Add(new ParameterViewParameterMoveBehavior());
                        behaviors.Add(new ParameterViewParameterSingleSelectBehavior());
                    }
                    else
                    {
                        behaviors.Clear();
                        behaviors.Add(new ParameterViewPencilIdleBehavior());
                        behaviors.Add(new ParameterViewParameterInsertWaitBehavior());
                        behaviors.Add(new ParameterViewParameterInsertBehavior());
                        behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
                        behaviors.Add(new ParameterViewParameterMoveBehavior());
                        behaviors.Add(new ParameterViewParameterSingleSelectBehavior());
                    }
                    break;
            }
            return;
        }
        /// <summary>
        /// Shares the piano roll's EditMode property through AddOwner, with Idle as the default, so
        /// both views switch tools together.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = PianorollView.EditModeProperty.AddOwner(typeof(ParameterControl), new PropertyMetadata(EditModeME.Idle,
            (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            {
                (d as ParameterControl).EditModePropertyChanged(e);
                return;
            })
        );
        public EditModeME EditMode
        {
            get { return (EditModeME)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }
        /// <summary>
        /// Inside a property-changed callback, this.EditMode already returns the new value, so the
        /// switch works on the mode just set. The resulting behaviour sets are the same as those
        /// chosen when the parameter type changes.
        /// </summary>
        private void EditModePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            EditModeME modeME = (EditModeME)args.NewValue;
            var behaviors = System.Windows.Interactivity.Interaction.GetBehaviors(this);
            switch (this.EditMode)
            {
                case EditModeME.Idle:
                    behaviors.Clear();
                    break;

                case EditModeME.Arrow:
                case EditModeME.Scissors:
                case EditModeME.Emotion:
                    this.Cursor = null;
                    if (this.ControlParameterType == ControlParameterTypeEnum.Velocity || this.ControlParameterType == ControlParameterTypeEnum.Mouth)
                    {
                        behaviors.Clear();
                        behaviors.Add(new ParameterViewArrowIdleBehavior());
                        behaviors.Add(new ParameterViewParameterRectangleSelectBehavior());
                        behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
                        behaviors.Add(new ParameterViewParameterMoveBehavior());
                        behaviors.Add(new ParameterViewParameterCtrlSelectBehavior());
                        behaviors.Add(new ParameterViewParameterShiftSelectBehavior());
                        behaviors.Add(new ParameterViewParameterSingleSelectBehavior());
                        behaviors.Add(new ParameterViewSongPositionJumpBehavior());
                    }
                    else
                    {
                        behaviors.Clear();
                        behaviors.Add(new ParameterViewArrowIdleBehavior());
                        behaviors.Add(new ParameterViewParameterRectangleSelectBehavior());
                        behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
                        behaviors.Add(new ParameterViewParameterMoveBehavior());
                        behaviors.Add(new ParameterViewParameterCtrlSelectBehavior());
                        behaviors.Add(new ParameterViewParameterShiftSelectBehavior());
                        behaviors.Add(new ParameterViewParameterSingleSelectBehavior());
                        behaviors.Add(new ParameterViewSongPositionJumpBehavior());
                    }
                    break;

                case EditModeME.Pencil:
                    this.Cursor = VocCursors.Pencil;
                    if (this.ControlParameterType == ControlParameterTypeEnum.Velocity || this.ControlParameterType == ControlParameterTypeEnum.Mouth)
                    {
                        behaviors.Clear();
                        behaviors.Add(new ParameterViewPencilIdleBehavior());
                        behaviors.Add(new ParameterViewParameterInsertWaitBehavior());
                        behaviors.Add(new ParameterViewParameterInsertBehavior());
                        behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
                        behaviors.Add(new ParameterViewParameterMoveBehavior());
                        behaviors.Add(new ParameterViewParameterSingleSelectBehavior());
                    }
                    else
                    {
                        behaviors.Clear();
                        behaviors.Add(new ParameterViewPencilIdleBehavior());
                        behaviors.Add(new ParameterViewParameterInsertWaitBehavior());
                        behaviors.Add(new ParameterViewParameterInsertBehavior());
                        behaviors.Add(new ParameterViewParameterMoveWaitBehavior());
                        behaviors.Add(new ParameterViewParameterMoveBehavior());
                        behaviors.Add(new ParameterViewParameterSingleSelectBehavior());
                    }
                    break;
            }
            return;
        }
        #endregion
        private void ClearControlParameterObject()
        {
            this.xCanvasBreakPoint.ClearElement();
            this.xCanvasLine.ClearElement();
        }
        /// <summary>
        /// Draws the measure grid. The background is made transparent first, so the lane shows
        /// empty when there is no track, sequence or track editor view model. Bars are walked from
        /// 0 until a bar starts after SongEnd. A time signature found at a bar replaces the current
        /// one, which starts as the sequence default.
        /// </summary>
        private void DrawBaseCanvas(MusicalEditorViewModel vm)
        {
            xPanel.Background = new SolidColorBrush(Colors.Transparent);
            this.xCanvasBase.ClearElement();
            if (vm?.ActiveTrack == null || vm?.Sequence == null) { return; }
            TrackEditorViewModel trackEditorVm = (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (trackEditorVm == null)
            {
                return;
            }
            xPanel.Background = this._brushBackground;

            VSMTimeSigEvent tse = vm.Sequence.DefaultTimeSigValue;
            bool hideBeatLine = false;
            double hideWidth = 0;
            int bar = 0;
            while (true)
            {
                int tick = vm.Sequence.GetTickFromBar(bar).Tick;
                if (tick > trackEditorVm.SongEnd.Tick)
                {
                    break;
                }

                var txsig = trackEditorVm.GetTimeSigFromPosBar(bar);
                tse = txsig == null ? tse : txsig.Value;

                UIMeasurePianoroll measure = null;
                // Measure width scales the full-measure width by the signature. For example,
                // MeasureWidth 160 in 3/4 gives 160 / 4 * 3 = 120 px.
                double artualWidth = vm.MeasureWidth / tse.Denom * tse.Numer;
                // When measures are narrow, a drawn measure hides its beat lines and the following
                // measures are skipped until their widths add up to the minimum. For example, with
                // 12 px measures, measure 0 is drawn, measures 1 and 2 are skipped (24, then 36),
                // and measure 3 is drawn, so one in three appears.
                if (hideBeatLine)
                {
                    hideWidth += artualWidth;
                    if (hideWidth >= _minWidthToDisplayUIMeasure)
                    {
                        hideBeatLine = false;
                        hideWidth = 0;
                    }
                }
                else
                {
                    if (artualWidth < _minWidthToDisplayUIMeasure)
                    {
                        hideWidth = artualWidth;
                        hideBeatLine = true;
                    }
                    var left = tick * vm.WidthPerTick;
                    var top = 0.0;

                    measure = new UIMeasurePianoroll()
                    {
                        TimeSigValue = tse,
                        MeasureLinePen = this._measureLinePen,
                        IsHideBeatLine = hideBeatLine,
                        Height = vm.ParameterControlHeight,
                        Width = artualWidth,
                        SnapsToDevicePixels = false
                    };
                    Canvas.SetLeft(measure, left);
                    Canvas.SetTop(measure, top);
                    this.xCanvasBase.AddElement(measure);
                }
                ++bar;
            }
        }
        /// <summary>
        /// Darkens everything outside the active part. With no part, the left layer covers the
        /// whole canvas and the right layer is collapsed. Otherwise the left layer runs from 0 to
        /// the part start and the right layer from the part end to SongWidth. For example, at 0.1
        /// px per tick a part spanning 1920..3840 with SongWidth 1000 gives a left layer of 192 px
        /// and a right layer at 384 with width 616.
        /// </summary>
        private void UpdateOutsideActivePartLayer(MusicalEditorViewModel vm)
        {
            if (vm?.ActivePart == null)
            {
                if (this.xOutsideActivePartLeftDarkLayer.Visibility != Visibility.Visible)
                {
                    this.xOutsideActivePartLeftDarkLayer.Visibility = Visibility.Visible;
                }
                this._thickness.Left = 0;
                this._thickness.Top = 0;
                this._thickness.Right = 0;
                this._thickness.Bottom = 0;
                this.xOutsideActivePartLeftDarkLayer.Margin = this._thickness;
                this.xOutsideActivePartLeftDarkLayer.Width = this.xCanvasOutsideActivePart.ActualWidth;
                this.xOutsideActivePartLeftDarkLayer.Height = vm.ParameterControlHeight;

                if (this.xOutsideActivePartRightDarkLayer.Visibility == Visibility.Visible)
                {
                    this.xOutsideActivePartRightDarkLayer.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                double left = (double)(vm.ActivePart.AbsPosition.Tick * vm.WidthPerTick);
                if (this.xOutsideActivePartLeftDarkLayer.Visibility != Visibility.Visible)
                {
                    this.xOutsideActivePartLeftDarkLayer.Visibility = Visibility.Visible;
                }
                this._thickness.Left = 0;
                this._thickness.Top = 0;
                this._thickness.Right = 0;
                this._thickness.Bottom = 0;
                this.xOutsideActivePartLeftDarkLayer.Margin = this._thickness;
                this.xOutsideActivePartLeftDarkLayer.Width = left < 0 ? 0 : left;
                this.xOutsideActivePartLeftDarkLayer.Height = vm.ParameterControlHeight;

                double right = (double)(vm.ActivePart.AbsEnd.Tick * vm.WidthPerTick);
                if (this.xOutsideActivePartRightDarkLayer.Visibility != Visibility.Visible)
                {
                    this.xOutsideActivePartRightDarkLayer.Visibility = Visibility.Visible;
                }
                this._thickness.Left = (double)(vm.ActivePart.AbsEnd.Tick * vm.WidthPerTick);
                this._thickness.Top = 0;
                this._thickness.Right = 0;
                this._thickness.Bottom = 0;
                this.xOutsideActivePartRightDarkLayer.Margin = this._thickness;
                this.xOutsideActivePartRightDarkLayer.Width = vm.SongWidth < right ? 0 : (double)(vm.SongWidth - right);
                this.xOutsideActivePartRightDarkLayer.Height = vm.ParameterControlHeight;
            }
        }
        /// <summary>
        /// Draws nothing itself. It only drops any resize stretch and, when a track is active,
        /// records the current height as the drawn height that later resizes are scaled against.
        /// </summary>
        private void DrawBreakPointCanvas(MusicalEditorViewModel vm)
        {
            this._scaleTransform.ScaleY = 1;
            if (vm?.ActiveTrack == null) { return; }
            this._drawnCanvasHeight = vm.ParameterControlHeight;
        }
        /// <summary>
        /// Lays out every existing object again with the current WidthPerTick and height: left
        /// equals Time times WidthPerTick, bars are recoloured by selection, and each line spans
        /// its first to last breakpoint. The height is then recorded for later resize scaling.
        /// </summary>
        private void RedrawBreakPointCanvas(MusicalEditorViewModel vm)
        {
            this._scaleTransform.ScaleY = 1;

            List<UIControl> virtualChildren = this.xCanvasBreakPoint?.VirtualChildren;
            if (virtualChildren == null) { return; }

            for (int i = 0; i < virtualChildren.Count; ++i)
            {
                UIControl virtualControl = virtualChildren[i];
                if (virtualControl != null)
                {
                    virtualControl.WidthPerTick = vm.WidthPerTick;
                    virtualControl.ViewHeight = vm.ParameterControlHeight;
                    Canvas.SetLeft(virtualControl, virtualControl.Time * virtualControl.WidthPerTick);
                    Canvas.SetTop(virtualControl, 0);
                    if (this.ControlParameterType == ControlParameterTypeEnum.Velocity || this.ControlParameterType == ControlParameterTypeEnum.Mouth)
                    {
                        UIBar bar = virtualControl as UIBar;
                        if (bar != null)
                        {
                            bar.Background = bar.IsSelected ? bar.Note.GetSelectedFillBrush() : bar.Note.GetUnselectedFillBrush();
                        }
                    }
                    virtualControl.InvalidateVisual();
                }
            }

            List<UIControl> virtualLines = this.xCanvasLine?.VirtualChildren;
            if (virtualLines == null) { return; }

            for (int i = 0; i < virtualLines.Count; ++i)
            {
                UILine line = virtualLines[i] as UILine;
                if (line != null)
                {
                    line.WidthPerTick = vm.WidthPerTick;
                    line.ViewHeight = vm.ParameterControlHeight;
                    // Every UILine built in this control has at least one breakpoint, which the
                    // [0] and Count - 1 indexing relies on.
                    Canvas.SetLeft(line, line.BreakPoints[0].Time * line.WidthPerTick);
                    Canvas.SetTop(line, 0);
                    line.Width = (line.BreakPoints[line.BreakPoints.Count - 1].Time - line.BreakPoints[0].Time) * line.WidthPerTick;
                    for (int j = 0; j < line.BreakPoints.Count; ++j)
                    {
                        line.BreakPoints[j].ViewHeight = vm.ParameterControlHeight;
                    }
                    line.InvalidateVisual();
                }
            }
            this._drawnCanvasHeight = vm.ParameterControlHeight;
        }
        /// <summary>
        /// Refreshes the thumb previews for the current WidthPerTick and height and drops any
        /// vertical stretch. Canvas positions are not changed here.
        /// </summary>
        private void RedrawThumbnailCanvas(MusicalEditorViewModel vm)
        {
            this._scaleTransform.ScaleY = 1;

            foreach (object obj in this.xCanvasThumbBreakPoint.Children)
            {
                UIControl thumbBreakPoint = obj as UIControl;
                if (thumbBreakPoint != null)
                {
                    thumbBreakPoint.WidthPerTick = vm.WidthPerTick;
                    thumbBreakPoint.ViewHeight = vm.ParameterControlHeight;
                    thumbBreakPoint.InvalidateVisual();
                }
            }
            foreach (object obj in this.xCanvasThumbLine.Children)
            {
                UIControl thumbLine = obj as UIControl;
                if (thumbLine != null)
                {
                    thumbLine.WidthPerTick = vm.WidthPerTick;
                    thumbLine.ViewHeight = vm.ParameterControlHeight;
                    thumbLine.InvalidateVisual();
                }
            }
        }
        /// <summary>
        /// Bars are always recoloured. A breakpoint is touched only when its IsSelected differs
        /// from its controller's Selected, so unchanged visuals are not invalidated.
        /// </summary>
        private void RedrawSelectChangedControlParameters()
        {
            if (this.ControlParameterType == ControlParameterTypeEnum.Velocity || this.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                foreach (UIControl ctrl in this.xCanvasBreakPoint.VirtualChildren)
                {
                    UIBar bar = ctrl as UIBar;
                    if (bar != null)
                    {
                        bar.Background = bar.IsSelected ? bar.Note.GetSelectedFillBrush() : bar.Note.GetUnselectedFillBrush();
                        bar.InvalidateVisual();
                    }
                }
                return;
            }
            else
            {
                foreach (UIControl ctrl in this.xCanvasBreakPoint.VirtualChildren)
                {
                    UIBreakPoint bp = ctrl as UIBreakPoint;
                    if (bp != null && bp.IsSelected != bp.Controller.Selected)
                    {
                        bp.IsSelected = bp.Controller.Selected;
                        bp.Background = bp.IsSelected ? this._brushControlParameterSelectedFill : this._brushControlParameterFill;
                        bp.InvalidateVisual();
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the lane's objects for the given type, but only when the active part belongs to
        /// the active track. In any other case it returns before clearing, so the old objects
        /// remain. Bar types create one UIBar per note whose absolute tick lies inside the part.
        /// Curve types create a breakpoint for each controller and then the connecting lines.
        /// </summary>
        private void CreateControlParameterObject(MusicalEditorViewModel vm, ControlParameterTypeEnum type)
        {
            #region 取得コントローラー範囲取得初期化
            WIVSMMidiPart part = vm?.ActivePart;
 
            if (part?.Parent == null) { return; }
            if (vm?.ActiveTrack == null) { return; }

            if (!part.Parent.Equals(vm.ActiveTrack)) { return; }

            ClearControlParameterObject();
            #endregion

            if (type == ControlParameterTypeEnum.Velocity || type == ControlParameterTypeEnum.Mouth)
            {
                #region コントローラー範囲
                double start = part.AbsPosition.Tick;
                double end = part.AbsEnd.Tick;
                #endregion

                #region アクティブパートのバーを描く処理(ベロシティ時)
                ulong numNotes = part.NumNotes;
                for (ulong index = 0; index < numNotes; ++index)
                {
                    // 取得開始
                    WIVSMNote note = part.GetNote(index);
                    if (note != null && start <= note.AbsPosition.Tick && note.AbsPosition.Tick < end)
                    {
                        int opening = 0;
                        if (type == ControlParameterTypeEnum.Velocity)
                        {
                            opening = note.NoteVelocity;
                        }
                        else
                        {
                            opening = note.GetNoteExpression().Opening;
                        }
                        // Notes without a track are skipped. IsLast compares against the part's
                        // last note index, so it is only set if that note itself passes the range
                        // filter.
                        WIVSMTrack track = note.Parent.Parent;
                        if (track == null) { continue; }

                        UIBar bar = new UIBar()
                        {
                            Note = note, Time = part.AbsPosition.Tick + note.RelPosition.Tick, Value = opening, ToolTip = $"{opening}", Minimum = 0, Maximum = 127, IsLast = index == (numNotes - 1) ? true : false,
                            Background = track.GetUnselectedFillBrush(),
                            WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                        };
                        Canvas.SetLeft(bar, bar.Time * vm.WidthPerTick);
                        Canvas.SetTop(bar, 0);

                        this.xCanvasBreakPoint.AddElement(bar);
                    }
                }
                #endregion
            }
            else
            {
                #region アクティブパートのカーブを描く処理(ベロシティ以外の時)
                VSMControllerType type2 = Common.CtrlParamTypeToVSMControllerType(type);
                // A cast of -1 marks a parameter type with no controller mapping. In that case
                // nothing is built after the clear.
                if (type2 != (VSMControllerType)(-1))
                {
                    // A part with no controllers is shown as one flat default-value line, from the
                    // tick at view x = 0 to SongEnd, split into _maxLineLength chunks. For
                    // example, 0..45000 becomes pieces covering 0..20000, 20000..40000 and
                    // 40000..45000, plus a zero-length first piece caused by the extra point at
                    // the head's own tick.
                    if (part.GetNumController(type2) == 0)
                    {
                        // ユニフォーム
                        UIBreakPoint head = new UIBreakPoint() { Time = vm.CalcViewPositionToTick(0, true), Value = part.GetDefaultControllerValue(type2) };
                        UIBreakPoint tail = new UIBreakPoint() { Time = vm.SongEnd.Tick, Value = part.GetDefaultControllerValue(type2) };

                        UILine curLine = new UILine()
                        {
                            Minimum = part.GetMinControllerValue(type2), Maximum = part.GetMaxControllerValue(type2),
                            PenLine = this._penBreakPointLine,
                            WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                        };
                        curLine.BreakPoints.Add(head);

                        int time;
                        if (_maxLineLength < tail.Time - head.Time)
                        {
                            for (time = head.Time; time < tail.Time; time += _maxLineLength)
                            {
                                UIBreakPoint point = new UIBreakPoint() { Time = time, Value = part.GetDefaultControllerValue(type2) };
                                curLine.BreakPoints.Add(point);

                                curLine.Width = curLine.GetLineLength() * vm.WidthPerTick;
                                curLine.Height = 0;
                                Canvas.SetLeft(curLine, curLine.BreakPoints[0].Time * vm.WidthPerTick);
                                Canvas.SetTop(curLine, 0);

                                this.xCanvasLine.AddElement(curLine);

                                curLine = new UILine()
                                {
                                    Minimum = part.GetMinControllerValue(type2), Maximum = part.GetMaxControllerValue(type2),
                                    PenLine = this._penBreakPointLine,
                                    WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                                };
                                curLine.BreakPoints.Add(point);
                            }
                        }
                        curLine.BreakPoints.Add(tail);

                        curLine.Width = curLine.GetLineLength() * vm.WidthPerTick;
                        curLine.Height = 0;
                        Canvas.SetLeft(curLine, curLine.BreakPoints[0].Time * vm.WidthPerTick);
                        Canvas.SetTop(curLine, 0);

                        this.xCanvasLine.AddElement(curLine);
                        return;
                    }

                    // tail
                    WIVSMMidiController tailController = part.GetController(type2, part.GetNumController(type2) - 1);

                    #region ブレーキポイント追加
                    // ブレイクポイント追加
                    ulong controllerPos = 0;
                    // Walks controllers by index until it reaches the one that Equals
                    // tailController or GetController returns null.
                    WIVSMMidiController controller = part.GetController(type2, controllerPos);
                    while (controller != null)
                    {
                        UIBreakPoint bp = new UIBreakPoint()
                        {
                            Controller = controller, IsSelected = controller.Selected, Time = part.AbsPosition.Tick + controller.RelPosition.Tick, Value = controller.Value, ToolTip = $"{controller.Value}",
                            Minimum = controller.GetMinValue(), Maximum = controller.GetMaxValue(), IsLast = controller.Equals(tailController),
                            Background = controller.Selected == true ? this._brushControlParameterSelectedFill : this._brushControlParameterFill,
                            WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                        };
                        Canvas.SetLeft(bp, bp.Time * vm.WidthPerTick);
                        Canvas.SetTop(bp, 0);

                        this.xCanvasBreakPoint.AddElement(bp);

                        if (controller.Equals(tailController))
                        {
                            controller = null;
                        }
                        else
                        {
                            ++controllerPos;
                            controller = part.GetController(type2, controllerPos);
                        }
                    }
                    #endregion

                    #region ライン追加
                    // ライン追加
                    this.CreateLineObject(vm, type2);
                    #endregion
                }
                #endregion
            }
        }
        /// <summary>
        /// Routes a single changed object to the bar or breakpoint updater according to its
        /// reported type. Other types are ignored, as are objects when the active part does not
        /// belong to the active track.
        /// </summary>
        private void UpdateBreakPointObject(MusicalEditorViewModel vm, VSMNotifyType notifyType, object obj, Type objType)
        {
            WIVSMMidiPart part = vm?.ActivePart;
            if (part?.Parent == null) { return; }
            if (vm?.ActiveTrack == null || obj == null) { return; }

            if (!part.Parent.Equals(vm.ActiveTrack)) { return; }

            if (objType == typeof(WIVSMNote))
            {
                WIVSMNote note = obj as WIVSMNote;
                if (note != null)
                {
                    UpdateBarObject(vm, note, notifyType);
                }
            }
            else if (objType == typeof(WIVSMMidiController))
            {
                WIVSMMidiController controller = obj as WIVSMMidiController;
                if (controller != null)
                {
                    UpdateBreakPointObject(vm, controller, notifyType);
                }
            }
        }
        /// <summary>
        /// Applies one note notification to the bar lanes. An insert adds a bar if the note lies
        /// inside the part. Other notifications find the note's bar: a move updates its Time and
        /// removes it if it leaves the part, and a value change refreshes its value and tooltip.
        /// The list is then re-sorted by Time. Curve types match neither case and are left
        /// unchanged.
        /// </summary>
        private void UpdateBarObject(MusicalEditorViewModel vm, WIVSMNote note, VSMNotifyType notifyType)
        {
            if (vm?.ActivePart == null || note == null) { return; }

            int start = vm.ActivePart.AbsPosition.Tick;
            int end = vm.ActivePart.AbsEnd.Tick;

            switch (this.ControlParameterType)
            {
                case ControlParameterTypeEnum.Velocity:
                    if (notifyType == VSMNotifyType.DidInsert)
                    {
                        if (start <= note.AbsPosition.Tick && note.AbsPosition.Tick < end)
                        {
                            WIVSMTrack track = note.Parent.Parent;

                            UIBar newBar = new UIBar()
                            {
                                Note = note, Time = start + note.RelPosition.Tick, Value = note.NoteVelocity, ToolTip = $"{note.NoteVelocity}", Minimum = 0, Maximum = 127, IsLast = note.Next == null ? true : false,
                                Background = track == null ? null : track.GetUnselectedFillBrush(),
                                WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                            };
                            Canvas.SetLeft(newBar, newBar.Time * vm.WidthPerTick);
                            Canvas.SetTop(newBar, 0);

                            this.xCanvasBreakPoint.AddElement(newBar);
                        }
                    }
                    else
                    {
                        foreach (UIControl virtualControl in this.xCanvasBreakPoint.VirtualChildren)
                        {
                            UIBar bar = virtualControl as UIBar;
                            if (bar != null && note.Equals(bar.Note))
                            {
                                switch (notifyType)
                                {
                                    case VSMNotifyType.DidUpdatePos:
                                        bar.Time = note.AbsPosition.Tick;
                                        if (!(start <= bar.Time && bar.Time < end))
                                        {
                                            this.xCanvasBreakPoint.RemoveElement(bar);
                                        }
                                        break;
                                    case VSMNotifyType.DidUpdateNoteVelocity:
                                        bar.Value = note.NoteVelocity;
                                        bar.ToolTip = $"{note.NoteVelocity}";
                                        break;
                                }
                                break;
                            }
                        }
                    }
                    // AddElement and moves can break time order, so the list is re-sorted after
                    // every change.
                    this.xCanvasBreakPoint.VirtualChildren.Sort((UIControl a, UIControl b) => a.Time - b.Time);
                    break;
                case ControlParameterTypeEnum.Mouth:
                    if (notifyType == VSMNotifyType.DidInsert)
                    {
                        if (start <= note.AbsPosition.Tick && note.AbsPosition.Tick < end)
                        {
                            WIVSMTrack track = note?.Parent?.Parent;

                            UIBar newBar = new UIBar()
                            {
                                Note = note, Time = start + note.RelPosition.Tick, Value = note.GetNoteExpression().Opening, ToolTip = $"{note.GetNoteExpression().Opening}", Minimum = 0, Maximum = 127, IsLast = note.Next == null ? true : false,
                                Background = track == null ? null : track.GetUnselectedFillBrush(),
                                WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                            };
                            Canvas.SetLeft(newBar, newBar.Time * vm.WidthPerTick);
                            Canvas.SetTop(newBar, 0);

                            this.xCanvasBreakPoint.AddElement(newBar);
                        }
                    }
                    else
                    {
                        foreach (UIControl virtualControl in this.xCanvasBreakPoint.VirtualChildren)
                        {
                            UIBar bar = virtualControl as UIBar;
                            if (bar != null && note.Equals(bar.Note))
                            {
                                switch (notifyType)
                                {
                                    case VSMNotifyType.DidUpdatePos:
                                        bar.Time = note.AbsPosition.Tick;
                                        if (!(start <= bar.Time && bar.Time < end))
                                        {
                                            this.xCanvasBreakPoint.RemoveElement(bar);
                                        }
                                        break;
                                    case VSMNotifyType.DidUpdateNoteExpression:
                                        bar.Value = note.GetNoteExpression().Opening;
                                        bar.ToolTip = $"{note.GetNoteExpression().Opening}";
                                        break;
                                }
                                break;
                            }
                        }
                    }
                    this.xCanvasBreakPoint.VirtualChildren.Sort((UIControl a, UIControl b) => a.Time - b.Time);
                    break;
            }
        }
        /// <summary>
        /// Copies each note's velocity into its bar, invalidating only the bars whose value
        /// actually changed.
        /// </summary>
        private void UpdateVelocityObject(MusicalEditorViewModel vm)
        {
            if (vm?.ActivePart == null) { return; }
            if (this.ControlParameterType != ControlParameterTypeEnum.Velocity) { return; }

            for (int i = 0; i < xCanvasBreakPoint.VirtualChildren.Count; ++i)
            {
                UIBar bar = xCanvasBreakPoint.VirtualChildren[i] as UIBar;

                if (bar != null)
                {
                    if (bar.Value != bar.Note.NoteVelocity)
                    {
                        bar.Value = bar.Note.NoteVelocity;
                        bar.ToolTip = $"{bar.Note.NoteVelocity}";
                        bar.InvalidateVisual();
                    }
                }
            }
        }
        /// <summary>
        /// Same in-place sync as UpdateVelocityObject, but using each note's expression opening.
        /// </summary>
        private void UpdateMouthObject(MusicalEditorViewModel vm)
        {
            if (vm?.ActivePart == null) { return; }
            if (this.ControlParameterType != ControlParameterTypeEnum.Mouth) { return; }

            for (int i = 0; i < xCanvasBreakPoint.VirtualChildren.Count; ++i)
            {
                UIBar bar = xCanvasBreakPoint.VirtualChildren[i] as UIBar;

                if (bar != null)
                {
                    if (bar.Value != bar.Note.GetNoteExpression().Opening)
                    {
                        bar.Value = bar.Note.GetNoteExpression().Opening;
                        bar.ToolTip = $"{bar.Note.GetNoteExpression().Opening}";
                        bar.InvalidateVisual();
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds all curve lines from the breakpoint list. The list must hold at least one
        /// UIBreakPoint and be sorted by Time; the callers sort it first. A walk stops early at any
        /// child that is not a breakpoint.
        /// </summary>
        private void CreateLineObject(MusicalEditorViewModel vm, VSMControllerType vsmType)
        {
            if (vm?.ActivePart == null) { return; }

            this.xCanvasLine.ClearElement();

            UILine curLine = new UILine()
            {
                Minimum = vm.ActivePart.GetMinControllerValue(vsmType), Maximum = vm.ActivePart.GetMaxControllerValue(vsmType),
                PenLine = this._penBreakPointLine,
                WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
            };

            int index = 0;
            UIBreakPoint tailBreakPoint = this.xCanvasBreakPoint.VirtualChildren[this.xCanvasBreakPoint.VirtualChildren.Count - 1] as UIBreakPoint;
            UIBreakPoint prevBreakPoint = null;
            UIBreakPoint curBreakPoint = this.xCanvasBreakPoint.VirtualChildren[index] as UIBreakPoint;
            while (curBreakPoint != null)
            {
                // 先頭のブレイクポイントが0Tickより後ろにある場合, 開始位置からの区間を追加する
                if (prevBreakPoint == null && 0 < curBreakPoint.Time)
                {
                    // The lead-in point sits at the tick under view x = 0 and uses the part's
                    // default value, not the first breakpoint's, so the curve before the first
                    // breakpoint shows the default.
                    curLine.BreakPoints.Add(new UIBreakPoint() { Time = vm.CalcViewPositionToTick(0, true), Value = vm.ActivePart.GetDefaultControllerValue(vsmType) });
                }

                curLine.BreakPoints.Add(curBreakPoint);
                // When adding a breakpoint makes the piece reach the limit, it is moved to the
                // next piece. That piece starts from a copy of the old tail, and gaps longer than
                // the limit are filled with points holding that tail's value, so the long stretch
                // stays flat and only the last piece ramps.
                if (_maxLineLength <= curLine.GetLineLength())
                {
                    curLine.BreakPoints.Remove(curBreakPoint);

                    curLine.Width = curLine.GetLineLength() * vm.WidthPerTick;
                    curLine.Height = 0;
                    Canvas.SetLeft(curLine, curLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
                    Canvas.SetTop(curLine, 0);

                    this.xCanvasLine.AddElement(curLine);

                    UIBreakPoint newHeadBreakPoint = new UIBreakPoint() { Time = curLine.GetTailBreakPoint().Time, Value = curLine.GetTailBreakPoint().Value };
                    curLine = new UILine()
                    {
                        Minimum = vm.ActivePart.GetMinControllerValue(vsmType), Maximum = vm.ActivePart.GetMaxControllerValue(vsmType),
                        PenLine = this._penBreakPointLine,
                        WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                    };
                    curLine.BreakPoints.Add(newHeadBreakPoint);

                    if (_maxLineLength < curBreakPoint.Time - curLine.GetHeadBreakPoint().Time)
                    {
                        for (int tick = curLine.GetHeadBreakPoint().Time + _maxLineLength; tick < curBreakPoint.Time; tick += _maxLineLength)
                        {
                            UIBreakPoint insertedBreakPoint = new UIBreakPoint() { Time = tick, Value = newHeadBreakPoint.Value };
                            curLine.BreakPoints.Add(insertedBreakPoint);

                            curLine.Width = curLine.GetLineLength() * vm.WidthPerTick;
                            curLine.Height = 0;
                            Canvas.SetLeft(curLine, curLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
                            Canvas.SetTop(curLine, 0);

                            this.xCanvasLine.AddElement(curLine);

                            curLine = new UILine()
                            {
                                Minimum = vm.ActivePart.GetMinControllerValue(vsmType), Maximum = vm.ActivePart.GetMaxControllerValue(vsmType),
                                PenLine = this._penBreakPointLine,
                                WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                            };
                            curLine.BreakPoints.Add(insertedBreakPoint);
                        }
                    }
                    curLine.BreakPoints.Add(curBreakPoint);
                }
                prevBreakPoint = curBreakPoint;
                if (curBreakPoint.Equals(tailBreakPoint))
                {
                    curBreakPoint = null;
                }
                else
                {
                    ++index;
                    curBreakPoint = this.xCanvasBreakPoint.VirtualChildren[index] as UIBreakPoint;
                }

                // 最後のブレイクポイントの後, 終端位置までを追加する
                if (curBreakPoint == null)
                {
                    // The curve is extended flat to SongEnd at the last breakpoint's value. This
                    // extension is split the same way when it runs past the limit.
                    UIBreakPoint tail = new UIBreakPoint() { Time = vm.SongEnd.Tick, Value = prevBreakPoint.Value };
                    curLine.BreakPoints.Add(tail);
                    if (_maxLineLength < curLine.GetLineLength())
                    {
                        curLine.BreakPoints.Remove(tail);

                        curLine.Width = curLine.GetLineLength() * vm.WidthPerTick;
                        curLine.Height = 0;
                        Canvas.SetLeft(curLine, curLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
                        Canvas.SetTop(curLine, 0);

                        this.xCanvasLine.AddElement(curLine);

                        UIBreakPoint newHeadBreakPoint = new UIBreakPoint() { Time = curLine.GetTailBreakPoint().Time, Value = curLine.GetTailBreakPoint().Value };
                        curLine = new UILine()
                        {
                            Minimum = vm.ActivePart.GetMinControllerValue(vsmType), Maximum = vm.ActivePart.GetMaxControllerValue(vsmType),
                            PenLine = this._penBreakPointLine,
                            WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                        };
                        curLine.BreakPoints.Add(newHeadBreakPoint);

                        if (_maxLineLength < tail.Time - curLine.GetHeadBreakPoint().Time)
                        {
                            for (int tick = curLine.GetHeadBreakPoint().Time + _maxLineLength; tick < tail.Time; tick += _maxLineLength)
                            {
                                UIBreakPoint insertedBreakPoint = new UIBreakPoint() { Time = tick, Value = newHeadBreakPoint.Value };
                                curLine.BreakPoints.Add(insertedBreakPoint);

                                curLine.Width = curLine.GetLineLength() * vm.WidthPerTick;
                                curLine.Height = 0;
                                Canvas.SetLeft(curLine, curLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
                                Canvas.SetTop(curLine, 0);

                                this.xCanvasLine.AddElement(curLine);

                                curLine = new UILine()
                                {
                                    Minimum = vm.ActivePart.GetMinControllerValue(vsmType), Maximum = vm.ActivePart.GetMaxControllerValue(vsmType),
                                    PenLine = this._penBreakPointLine,
                                    WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                                };
                                curLine.BreakPoints.Add(insertedBreakPoint);
                            }
                        }
                        curLine.BreakPoints.Add(tail);
                    }
                }
            }

            // The final piece is sorted and sized from its earliest point so that its left edge
            // and width match.
            if (0 != curLine.BreakPoints.Count)
            {
                curLine.BreakPoints.Sort((UIBreakPoint a, UIBreakPoint b) => a.Time - b.Time);

                curLine.Width = curLine.GetLineLength() * vm.WidthPerTick;
                curLine.Height = 0;
                Canvas.SetLeft(curLine, curLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
                Canvas.SetTop(curLine, 0);

                this.xCanvasLine.AddElement(curLine);
            }
        }
        /// <summary>
        /// Applies one controller notification to a curve lane. Controllers of another type are
        /// ignored. A value change updates the matching breakpoint's value and tooltip. A move
        /// updates its Time, then re-sorts and rebuilds lines. An insert adds a new breakpoint,
        /// with IsLast compared against the part's last controller, then re-sorts and rebuilds
        /// lines.
        /// </summary>
        private void UpdateBreakPointObject(MusicalEditorViewModel vm, WIVSMMidiController controller, VSMNotifyType notifyType)
        {
            VSMControllerType type = Common.CtrlParamTypeToVSMControllerType(this.ControlParameterType);
            if (type != (VSMControllerType)(-1))
            {
                if (type != controller.Type) { return; }

                switch (notifyType)
                {
                    case VSMNotifyType.DidRemove:
                        break;
                    case VSMNotifyType.DidUpdateValue:
                        for (int i = 0; i < this.xCanvasBreakPoint.VirtualChildren.Count; ++i)
                        {
                            UIBreakPoint bp = this.xCanvasBreakPoint.VirtualChildren[i] as UIBreakPoint;
                            if (bp != null)
                            {
                                if (controller.Equals(bp.Controller))
                                {
                                    bp.Value = controller.Value; bp.ToolTip = $"{controller.Value}";
                                }
                            }
                        }
                        break;
                    case VSMNotifyType.DidUpdatePos:
                        for (int i = 0; i < this.xCanvasBreakPoint.VirtualChildren.Count; ++i)
                        {
                            UIBreakPoint bp = this.xCanvasBreakPoint.VirtualChildren[i] as UIBreakPoint;
                            if (bp != null)
                            {
                                if (controller.Equals(bp.Controller))
                                {
                                    bp.Time = vm.ActivePart.AbsPosition.Tick + controller.RelPosition.Tick;
                                }
                            }
                        }
                        this.xCanvasBreakPoint.VirtualChildren.Sort((UIControl a, UIControl b) => (a.Time - b.Time));
                        this.CreateLineObject(vm, type);
                        break;
                    case VSMNotifyType.DidInsert:
                        WIVSMMidiPart part = controller.Parent;
                        ulong numController = part.GetNumController(type);
                        WIVSMMidiController tail = numController > 0 ? part.GetController(type, numController - 1) : null;

                        UIBreakPoint bp2 = new UIBreakPoint()
                        {
                            Controller = controller, IsSelected = controller.Selected, Time = vm.ActivePart.AbsPosition.Tick + controller.RelPosition.Tick, Value = controller.Value, ToolTip = $"{controller.Value}",
                            Minimum = controller.GetMinValue(), Maximum = controller.GetMaxValue(), IsLast = controller.Equals(tail),
                            Background = controller.Selected == true ? this._brushControlParameterSelectedFill : this._brushControlParameterFill,
                            WidthPerTick = vm.WidthPerTick, ViewHeight = vm.ParameterControlHeight
                        };
                        Canvas.SetLeft(bp2, bp2.Time * vm.WidthPerTick);
                        Canvas.SetTop(bp2, 0);

                        // The new breakpoint is appended straight to VirtualChildren. The
                        // following sort and CreateLineObject put it in time order and join it
                        // into the curve.
                        this.xCanvasBreakPoint.VirtualChildren.Add(bp2);
                        this.xCanvasBreakPoint.VirtualChildren.Sort((UIControl a, UIControl b) => a.Time - b.Time);
                        this.CreateLineObject(vm, type);
                        break;
                }
            }
        }
    }
}
