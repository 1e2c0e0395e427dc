/*
 * Draws and edits a tempo track in WPF: one breakpoint element per tempo event, polyline segments
 * joining them, a tiled global-tempo baseline, a song-position marker and drag thumbnails, each on
 * its own canvas layer. The view model raises UpdateViewEvent, and UpdateView routes each
 * notification to a full rebuild (DrawTrackCanvas), an in-place refresh (RedrawTrackCanvas) or an
 * incremental insert or removal. Every change to the breakpoint set is followed by re-sorting the
 * breakpoints and regenerating the line objects from them. Brushes and pens are frozen in the
 * Loaded handler, so drawing depends on that handler having run. The public drag, pencil and
 * rectangle methods keep state between calls (snap list, DragPoints, PrevDragPoint, thumbnail
 * children), so a Prepare or Begin call must come before its Update calls, and End clears the
 * state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Windows.Interactivity;
using System.Linq;

using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
  public partial class TempoTrackView: TrackViewBase
  {
    //
    // Private members
    // 
    private ScaleTransform _scaleTransformGuide = new ScaleTransform(1.0, 1.0);
    /// <summary>
    /// Shared by all five track canvases. ScaleX follows the horizontal zoom. ScaleY stretches the
    /// existing drawing while the track height changes, and is reset to 1.0 whenever the canvases
    /// are drawn again at the real height.
    /// </summary>
    private ScaleTransform _scaleTransformTrack = new ScaleTransform(1.0, 1.0);
    /// <summary>
    /// Moves the song-position path sideways; X is the song position in ticks times WidthPerTick.
    /// </summary>
    private TranslateTransform _songPosTranslate = new TranslateTransform(0.0, 0.0);
    private Path _pathSongPos = new Path();
    /// <summary>
    /// Reused margin for the drag rectangle; only Left and Top carry a value, Right and Bottom stay
    /// 0.
    /// </summary>
    private Thickness _thickness;
    
    //
    // constant Property
    // 
    const double _tempoBreakPointRadius = 2.5;

    //
    // constant Field
    // 
    private const int _maxLineLength = 20000;

    //
    // Private Field
    // 
    private double _drawnActualHeight;
    /// <summary>
    /// Restarted on each track-height change, so the real redraw happens only once, 300 ms after
    /// the last change.
    /// </summary>
    private DispatcherTimer _delayDrawingTimer;
    /// <summary>
    /// All brushes and pens below stay null until the Loaded handler assigns and freezes them.
    /// </summary>
    private Brush _brushTempoBreakPoint;
    private Brush _brushTempoBreakPointSelected;
    private Pen _penTempoLine;
    private Brush _brushBreakPointThumb;
    private Pen _penBreakPointThumb;
    private Brush _brushPencilToolThumbnail;
    private Pen _penPencilToolThumbnail;
    private Brush _brushGlobalTempoMode;
    private Pen _penGlobalTempoLine;
    
    //
    // Dependency Properties
    // 
    public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty = TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(TempoTrackView), new PropertyMetadata(1.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
      {
        // Both transforms get the same ScaleX, so the guide layer and the track layers stay
        // aligned at any zoom.
        var trackView = d as TempoTrackView;
        var newValue = (double)e.NewValue;
        trackView._scaleTransformGuide.ScaleX = newValue;
        trackView._scaleTransformTrack.ScaleX = newValue;
      }));
    /// <summary>
    /// Only a setter is provided; the zoom takes effect through the property-changed callback
    /// above.
    /// </summary>
    public double ViewCanvasHorizontalZoom
    {
      set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
    }

    /// <summary>
    /// AddOwner reuses the header view's registered property, so both views use one property;
    /// UpdateTrackHeight writes it here.
    /// </summary>
    public static readonly DependencyProperty TrackHeightProperty = TempoHeaderView.TrackHeightProperty.AddOwner(typeof(TempoTrackView));
    private double TrackHeight
    {
      get { return (double)GetValue(TrackHeightProperty); }
      set { SetValue(TrackHeightProperty, value); }
    }

    public static readonly DependencyProperty EditModeProperty = TrackView.EditModeProperty.AddOwner(typeof(TempoTrackView), new PropertyMetadata(EditMode.Idle, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
      {
        (d as TempoTrackView).EditModePropertyChanged(e);
      }));
    public EditMode EditMode
    {
      get { return (EditMode)GetValue(EditModeProperty); }
      set { SetValue(EditModeProperty, value); }
    }

    /// <summary>
    /// The default of -1 ticks is used until a song position is supplied.
    /// </summary>
    public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(typeof(TempoTrackView), new PropertyMetadata((VSMAbsTick)(-1), (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
      {
        (d as TempoTrackView).SongPositionPropertyChanged(e);
      }));
    public VSMAbsTick SongPosition
    {
      private get { return (VSMAbsTick)GetValue(SongPositionProperty); }
      set { SetValue(SongPositionProperty, value); }
    }

    //
    // Public Prooperty
    // 
    public List<Point> DragPoints { get; set; } = new List<Point>();
    /// <summary>
    /// (-1, -1) is the sentinel for no earlier pencil point in the current stroke.
    /// </summary>
    public Point PrevDragPoint { get; set; } = new Point(-1, -1);
    /// <summary>
    /// Filled by PrepareDragTempo and read by UpdateTempoDrag; the set keeps the tick positions
    /// ascending and drops duplicates where the two grids coincide.
    /// </summary>
    private SortedSet<int> _tempoSnapPositionList = new SortedSet<int>();


    //
    // Constructors
    //
    public TempoTrackView()
    {
      InitializeComponent();

      // The guide canvas has its own transform, so ScaleY changes on the track layers never
      // stretch the song-position line.
      xGuideCanvas.RenderTransform = _scaleTransformGuide;
      xTempObjectCanvas.RenderTransform = _scaleTransformTrack;
      xThumbnailCanvas.RenderTransform = _scaleTransformTrack;
      xBreakPointCanvas.RenderTransform = _scaleTransformTrack;
      xLineCanvas.RenderTransform = _scaleTransformTrack;
      xGlobalTempoCanvas.RenderTransform = _scaleTransformTrack;

      _delayDrawingTimer = new DispatcherTimer(DispatcherPriority.Normal);
      _delayDrawingTimer.Interval = TimeSpan.FromMilliseconds(300);
      _delayDrawingTimer.Tick += OnDelayDrawingTimerTick;

      // Binds the context menu's placement rectangle one-way to this view's
      // ContextMenuPlacementRectangle property.
      var binding = new System.Windows.Data.Binding("ContextMenuPlacementRectangle");
      binding.Source = this;
      binding.Mode = System.Windows.Data.BindingMode.OneWay;
      System.Windows.Data.BindingOperations.SetBinding(this.xContextMenu, ContextMenu.PlacementRectangleProperty, binding);

      // Setup that needs the DataContext and resources waits for Loaded.
      this.Loaded += OnTempoTrackViewLoaded;
    }

    //
    // Delay Drawing Methods
    // 
    private void OnDelayDrawingTimerTick(object sender, EventArgs args)
    {
      // Stopping first makes each Start produce exactly one redraw.
      _delayDrawingTimer.Stop();

      var vm = this.DataContext as TrackEditorViewModel;
      if (vm == null) { return; }

      // Redrawing at the real height resets ScaleY to 1.0, replacing the temporary stretch.
      RedrawTrackCanvas(vm);
      vm.UpdateViewport();
    }

    //
    // Public Methods
    // 
    public UITempoBreakPoint FindUITempoBreakPoint(Point pt)
    {
      var vm = this.DataContext as TrackEditorViewModel;
      if (vm == null) { return null; }

      var children = this.xBreakPointCanvas?.VirtualChildren;
      if (children == null) { return null; }

      for (var i = 0; i < children.Count; i++)
      {
        var uiBreakPoint = children[i] as UITempoBreakPoint;
        if (uiBreakPoint?.IsHit(vm, pt, this.TrackHeight) == true)
        {
          return uiBreakPoint;
        }
      }

      return null;
    }
    /// <summary>
    /// Converts the rectangle's X and Width to ticks before testing, so breakpoints are compared in
    /// tick space horizontally; returns an empty list rather than null when nothing is found.
    /// </summary>
    public List<UITempoBreakPoint> FindUITempoBreakPoints(Rect rc)
    {
      var ret = new List<UITempoBreakPoint>();

      var vm = this.DataContext as TrackEditorViewModel;
      if (vm == null) { return ret; }

      rc.X = vm.CalcViewPositionToTick(rc.X, true);
      rc.Width = vm.CalcViewPositionToTick(rc.Width, true);

      var children = this.xBreakPointCanvas.VirtualChildren;
      if (children == null) { return ret; }

      for (var i = 0; i < children.Count; i++)
      {
        var uiBreakPoint = children[i] as UITempoBreakPoint;
        if (uiBreakPoint?.IsHitInside(vm, rc, this.TrackHeight) == true)
        {
          ret.Add(uiBreakPoint);
        }
      }

      return ret;
    }
    /// <summary>
    /// Builds the snap positions for a drag: the quantize grid from 0 to SongEnd, plus the same
    /// grid shifted to the dragged tempo's position, both down to 0 and up to SongEnd. With
    /// TickPerQuantize 480, a tempo at 500 and SongEnd 1920, the set becomes 0, 20, 480, 500, 960,
    /// 980, 1440, 1460, 1920. The tempo can then land on the grid or keep its offset from it. The
    /// loops rely on TickPerQuantize being positive whenever quantize is on.
    /// </summary>
    public void PrepareDragTempo(Point pt, UITempoBreakPoint targetTempo)
    {
      // Cleared first, so a later drag never snaps to positions left from an earlier one.
      _tempoSnapPositionList.Clear();

      var vm = this.DataContext as TrackEditorViewModel;
      if(vm == null)
      {
        return;
      }

      if (vm.Quantize != QuantizeTypeEnum.Off)
      {
        int pos = 0;
        for (pos = 0; pos <= vm.SongEnd.Tick; pos += vm.TickPerQuantize)
        {
          _tempoSnapPositionList.Add(pos);
        }

        pos=(int)targetTempo.Tempo.RelPosition;
        while (pos >= 0)
        {
          _tempoSnapPositionList.Add(pos);
          pos -= vm.TickPerQuantize;
        }

        pos=(int)targetTempo.Tempo.RelPosition;
        for (; pos <= vm.SongEnd.Tick; pos += vm.TickPerQuantize)
        {
          _tempoSnapPositionList.Add(pos);
        }
      }
    }

    //
    // Event Handler
    //
    private void OnTempoTrackViewLoaded(object sender, RoutedEventArgs args)
    {
      var vm = this.DataContext as TrackEditorViewModel;
      if(vm == null)
      {
        return;
      }
      // 表示している小節にあわせてGridの領域を変更
      this.xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0, 0, 0);

      // Frozen brushes cannot be modified afterwards and are shared by every breakpoint that uses
      // them.
      _brushTempoBreakPoint = FindResource("TempoBreakPointFillBrush") as Brush;
      if (_brushTempoBreakPoint.CanFreeze == true)
      {
        _brushTempoBreakPoint.Freeze();
      }

      _brushTempoBreakPointSelected = FindResource("TempoBreakPointSelectedBrush") as Brush;
      if (_brushTempoBreakPointSelected.CanFreeze == true)
      {
        _brushTempoBreakPointSelected.Freeze();
      }

      // The pen is created from the already frozen brush, so the pen can be frozen too.
      _penTempoLine = new Pen(_brushTempoBreakPoint, 1);
      if (_penTempoLine.CanFreeze == true)
      {
        _penTempoLine.Freeze();
      }

      _brushBreakPointThumb = FindResource("BreakPointThumbBrush") as Brush;
      if (_brushBreakPointThumb.CanFreeze == true)
      {
        _brushBreakPointThumb.Freeze();
      }

      _penBreakPointThumb = new Pen(_brushBreakPointThumb, 1);
      if (_penBreakPointThumb.CanFreeze == true)
      {
        _penBreakPointThumb.Freeze();
      }

      _brushPencilToolThumbnail = FindResource("TempoThumbFillBrush") as Brush;
      if (_brushPencilToolThumbnail.CanFreeze == true)
      {
        _brushPencilToolThumbnail.Freeze();
      }
      _penPencilToolThumbnail = new Pen(_brushPencilToolThumbnail, 1);
      if (_penPencilToolThumbnail.CanFreeze == true)
      {
        _penPencilToolThumbnail.Freeze();
      }

      _brushGlobalTempoMode = FindResource("GlobalTempoBrush") as Brush;
      if (_brushGlobalTempoMode.CanFreeze == true)
      {
        _brushGlobalTempoMode.Freeze();
      }

      _penGlobalTempoLine = new Pen(_brushGlobalTempoMode, 1);
      if (_penGlobalTempoLine.CanFreeze == true)
      {
        _penGlobalTempoLine.Freeze();
      }

      //
      // GuideCanvas
      // 
      _pathSongPos.Data = new LineGeometry();
      _pathSongPos.Style = FindResource("SongPositionStyle") as Style;
      _pathSongPos.RenderTransform = _songPosTranslate;
      _pathSongPos.Name = "SongPos";
      this.xGuideCanvas.Children.Add(_pathSongPos);

      // UpdateView receives notifications only from this point on.
      vm.UpdateViewEvent += UpdateView;

      // Loaded can fire again when the view is re-attached; unhooking prevents a second path and a
      // second event subscription.
      this.Loaded -= OnTempoTrackViewLoaded;
    }
    /// <summary>
    /// The marker's length comes from TrackHeight, so it is rebuilt whenever the size changes.
    /// </summary>
    private void OnTempoTrackViewSizeChanged(object sender, SizeChangedEventArgs args)
    {
      DrawSongPosition();
    }
    /// <summary>
    /// Matches typeFlags against single values, so a value that combines several flags matches no
    /// case and nothing is redrawn.
    /// </summary>
    protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
    {
      if (typeFlags == UpdateViewTypeFlag.None) { return; }
      var vm = this.DataContext as TrackEditorViewModel;
      if (vm == null) { return; }

      switch (typeFlags)
      {
        case UpdateViewTypeFlag.Sequence:
          {
            // A new sequence needs a full rebuild, because all breakpoint elements belong to the
            // old one.
            UpdateTrackHeight(vm);
            DrawTrackCanvas(vm);
            vm.UpdateTempoViewport();
            break;
          }
        case UpdateViewTypeFlag.HorizontalZoomed:
          {
            RedrawTrackCanvas(vm);
            MoveSongPosition(vm);
            vm.UpdateTempoViewport();
            break;
          }
        // If something has been drawn, the drawing is stretched as a quick preview and the real
        // redraw is delayed. Drawn at 100 and resized to 150, ScaleY becomes 1.5 until the timer
        // fires.
        case UpdateViewTypeFlag.TempoTrackHeight:
          {
            UpdateTrackHeight(vm);
            if (0 < _drawnActualHeight)
            {
              _scaleTransformTrack.ScaleY = this.TrackHeight / _drawnActualHeight;

              _delayDrawingTimer.Stop();
              _delayDrawingTimer.Start();
            }
            else
            {
              // Nothing has been drawn at a non-zero height, so a ratio would divide by zero;
              // redraw directly instead.
              RedrawTrackCanvas(vm);
              vm.UpdateTempoViewport();
            }
            break;
          }
        case UpdateViewTypeFlag.TempoSectionInfos:
          {
            DrawTrackCanvas(vm);
            break;
          }
        case UpdateViewTypeFlag.TempoSelection:
          {
            RedrawTrackCanvas(vm);
            vm.UpdateTempoViewport();
            break;
          }
        case UpdateViewTypeFlag.LocalTempoMode:
          {
            RedrawTrackCanvas(vm);
            vm.UpdateTempoViewport();
            break;
          }
        case UpdateViewTypeFlag.TempoTrackUpdate:
          {
            // This case dereferences observer, so TempoTrackUpdate notifications must carry one.
            var objectsType = observer.ObjectsType;
            var type = observer.NotifyType;
            if (objectsType == typeof(WIVSMSequence))
            {
              // Sequence
              switch (type)
              {
                case VSMNotifyType.DidUpdateTempoMode:
                  // The tempo mode decides the brushes and the line pen, so every element is
                  // refreshed.
                  RedrawTrackCanvas(vm);
                  vm.UpdateTempoViewport();
                  break;

                case VSMNotifyType.DidUpdateGlobalTempo:
                  // The global tempo value affects only the baseline, so the other layers are left
                  // alone.
                  RedrawGlobalTempoLine(vm);
                  vm.UpdateTempoViewport();
                  break;
              }
            }
            else if (objectsType == typeof(WIVSMTempo))
            {
              // Tempo
              switch (type)
              {
                case VSMNotifyType.DidInsert:
                  {
                    // Objects that are not tempos become null here, and InsertTempos skips them.
                    var tempos = observer?.Objects?.ConvertAll((Object obj) => { return obj as WIVSMTempo; });
                    InsertTempos(vm, tempos);
                    vm.UpdateTempoViewport();
                    break;
                  }

                case VSMNotifyType.DidRemove:
                  {
                    var tempos = observer?.Objects?.ConvertAll((Object obj) => { return obj as WIVSMTempo; });
                    RemoveTempos(vm, tempos);
                    vm.UpdateTempoViewport();
                    break;
                  }

                case VSMNotifyType.DidUpdatePos:
                case VSMNotifyType.DidUpdateValue:
                  // A moved or changed tempo can change breakpoint order and line shape, so the
                  // track is rebuilt from the sequence.
                  DrawTrackCanvas(vm);
                  vm.UpdateTempoViewport();
                  break;
              }
            }
            break;
          }
      }
    }
    private void UpdateTrackHeight(TrackEditorViewModel vm)
    {
      var sqc = vm?.Sequence;
      // A folded tempo track, or no sequence at all, gives a height of 0.
      this.TrackHeight = (sqc == null) ? 0.0 : ((sqc.IsTempoTrackFolded == true) ? 0.0 : sqc.HeightTempoTrack);
    }
    /// <summary>
    /// Finds the breakpoint element bound to tempo by Equals; returns null for a null tempo or no
    /// match.
    /// </summary>
    private UITempoBreakPoint FindUITempoBreakPoint(WIVSMTempo tempo)
    {
      if (tempo == null) { return null; }

      var children = this.xBreakPointCanvas?.VirtualChildren;
      if (children == null) { return null; }

      for (var i = 0; i < children.Count; i++)
      {
        var uiBreakPoint = children[i] as UITempoBreakPoint;
        if (uiBreakPoint?.Tempo?.Equals(tempo) == true)
        {
          return uiBreakPoint;
        }
      } 
      return null;
    }
    /// <summary>
    /// Full rebuild: clears the breakpoint, line and baseline layers, recreates them from the
    /// sequence, and records the height used so a later height change can compute its stretch
    /// ratio. With no sequence the layers stay empty.
    /// </summary>
    private void DrawTrackCanvas(TrackEditorViewModel vm)
    {
      xBreakPointCanvas.ClearElement();
      xLineCanvas.ClearElement();
      xGlobalTempoCanvas.Children.Clear();

      if (vm?.Sequence == null) { return; }

      CreateGlobalTempoLine(vm);
      InsertTempos(vm, vm.Sequence.Tempos);

      _scaleTransformTrack.ScaleY = 1.0;
      _drawnActualHeight = TrackHeight;
    }
    /// <summary>
    /// Refreshes the existing breakpoint and line elements in place from their tempos and the view
    /// model (value, selection, brush, tick width, height) without creating breakpoints. The
    /// baseline is rebuilt. ScaleY goes back to 1.0 because everything is laid out at the current
    /// height.
    /// </summary>
    private void RedrawTrackCanvas(TrackEditorViewModel vm)
    {
      _scaleTransformTrack.ScaleY = 1.0;

      var children = this.xBreakPointCanvas.VirtualChildren;
      if (children == null) { return; }

      for (var i = 0; i < children.Count; i++)
      {
          if (children[i] is UITempoBreakPoint uiBreakPoint)
          {
              uiBreakPoint.Value = uiBreakPoint.Tempo.Value;
              // The tooltip shows the value divided by 100 with up to two decimals, so 12050 shows
              // as 120.5.
              uiBreakPoint.ToolTip = string.Format("{0:0.##}", (float)uiBreakPoint.Value / 100);
              uiBreakPoint.IsSelected = uiBreakPoint.Tempo.IsSelected;
              uiBreakPoint.Background = vm.LocalTempoMode ? (uiBreakPoint.IsSelected ? _brushTempoBreakPointSelected : _brushTempoBreakPoint) : _brushGlobalTempoMode;
              uiBreakPoint.WidthPerTick = vm.WidthPerTick;
              uiBreakPoint.ViewHeight = this.TrackHeight;
              Canvas.SetLeft(uiBreakPoint, uiBreakPoint.Time * uiBreakPoint.WidthPerTick);
              Canvas.SetTop(uiBreakPoint, 0);
              uiBreakPoint.Background = vm.LocalTempoMode ? (uiBreakPoint.IsSelected ? _brushTempoBreakPointSelected : _brushTempoBreakPoint) : _brushGlobalTempoMode;
              uiBreakPoint.InvalidateVisual();
          }
    }
      // Each line keeps its own breakpoints, including points that are not on the breakpoint
      // canvas. Its Left is the first point's time and its width is the span to the last point:
      // points at 0 and 1920 with WidthPerTick 0.1 give Left 0 and width 192.
      var lines =  this.xLineCanvas.VirtualChildren;
      if (lines == null) { return; }

      for (var i = 0; i < lines.Count; i++)
      {
          if (lines[i] is UITempoLine uiLine)
          {
              uiLine.WidthPerTick = vm.WidthPerTick;
              uiLine.ViewHeight = this.TrackHeight;
              Canvas.SetLeft(uiLine, uiLine.BreakPoints[0].Time * uiLine.WidthPerTick);
              Canvas.SetTop(uiLine, 0);
              uiLine.Width = (uiLine.BreakPoints[uiLine.BreakPoints.Count - 1].Time - uiLine.BreakPoints[0].Time) * uiLine.WidthPerTick;
              // Also reaches the points that CreateLineObject added for the start, the song end
              // and long gaps, so they use the new height too.
              for(var loop = 0; loop < uiLine.BreakPoints.Count; loop++)
                uiLine.BreakPoints[loop].ViewHeight = this.TrackHeight;
              uiLine.PenLine = vm.LocalTempoMode ? _penTempoLine : _penGlobalTempoLine;
              uiLine.InvalidateVisual();
          }
    }
      CreateGlobalTempoLine(vm);
      _drawnActualHeight = TrackHeight;
    }
    /// <summary>
    /// Brings the drag and pencil thumbnails to the current tick width and height and undoes any
    /// stretch.
    /// </summary>
    private void RedrawThumbnailCanvas(TrackEditorViewModel vm)
    {
      _scaleTransformTrack.ScaleY = 1.0;
      foreach (var child in this.xThumbnailCanvas.Children)
      {
        if(child is UIControl uiControl)
        {
          uiControl.WidthPerTick = vm.WidthPerTick;
          uiControl.ViewHeight = this.TrackHeight;
          uiControl.InvalidateVisual();
        }
      }
    }
    /// <summary>
    /// Rebuilds every line from the time-sorted breakpoints. A line is closed when adding a point
    /// would make it reach _maxLineLength ticks, and the next line starts from a copy of its tail
    /// so the segments join. Across longer gaps, filler points every _maxLineLength ticks carry the
    /// last value forward. A default-value point is added before a first breakpoint that lies after
    /// tick 0, and a point at SongEnd with the last value ends the walk.
    /// </summary>
    private void CreateLineObject(TrackEditorViewModel vm, Pen linePen)
    {
      if (vm?.Sequence == null) { return; }

      xLineCanvas.ClearElement();
      // No breakpoints means no lines, and the indexing below needs at least one element.
      if (0 == xBreakPointCanvas.VirtualChildren.Count) { return; }

      // Uses the larger of the current and sequence heights, so lines keep their full drawing
      // height while the track height is 0.
      var sequenceHeight = (this.TrackHeight < vm.Sequence.HeightTempoTrack) ? vm.Sequence.HeightTempoTrack : this.TrackHeight;

      var uiTempoLine = new UITempoLine() { Minimum = WIVSMTempo.MinValue, Maximum = WIVSMTempo.MaxValue, PenLine = linePen, WidthPerTick = vm.WidthPerTick, ViewHeight = sequenceHeight };

      var nextIndex = 0;
      var lastUIBreakPoint = xBreakPointCanvas.VirtualChildren[(xBreakPointCanvas.VirtualChildren.Count - 1)] as UITempoBreakPoint;
      UITempoBreakPoint prevUIBreakPoint = null;
      var uiBreakPoint = xBreakPointCanvas.VirtualChildren[nextIndex] as UITempoBreakPoint;
      while (uiBreakPoint != null)
      {
        if (prevUIBreakPoint == null)
        {
          if (0 < uiBreakPoint.Time)
          {
            // The first tempo lies after tick 0, so the line starts at view position 0 with the
            // default tempo value.
            uiTempoLine.BreakPoints.Add(new UITempoBreakPoint() { Time = vm.CalcViewPositionToTick(0, true), Value = WIVSMTempo.DefaultValue });
          }
        }

        uiTempoLine.BreakPoints.Add(uiBreakPoint);
        if (_maxLineLength <= uiTempoLine.GetLineLength())
        {
          uiTempoLine.BreakPoints.Remove(uiBreakPoint);

          uiTempoLine.Width = uiTempoLine.GetLineLength() * vm.WidthPerTick;
          uiTempoLine.Height = 0;

          Canvas.SetLeft(uiTempoLine, uiTempoLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
          Canvas.SetTop(uiTempoLine, 0);
          xLineCanvas.AddElement(uiTempoLine);

          // The new line starts at the old tail's time and value, so no gap appears between the
          // two lines.
          var refBreakPoint = new UITempoBreakPoint() { Time = uiTempoLine.GetTailBreakPoint().Time, Value = uiTempoLine.GetTailBreakPoint().Value };
          uiTempoLine = new UITempoLine() { Minimum = WIVSMTempo.MinValue, Maximum = WIVSMTempo.MaxValue, PenLine = linePen, WidthPerTick = vm.WidthPerTick, ViewHeight = sequenceHeight };
          uiTempoLine.BreakPoints.Add(refBreakPoint);

          if (_maxLineLength < (uiBreakPoint.Time - uiTempoLine.GetHeadBreakPoint().Time))
          {
            for (var time = uiTempoLine.GetHeadBreakPoint().Time + _maxLineLength; time < uiBreakPoint.Time; time += _maxLineLength)
            {
              var maxRefBreakPoint = new UITempoBreakPoint() { Time = time, Value = refBreakPoint.Value };
              uiTempoLine.BreakPoints.Add(maxRefBreakPoint);

              uiTempoLine.Width = uiTempoLine.GetLineLength() * vm.WidthPerTick;
              uiTempoLine.Height = 0;

              Canvas.SetLeft(uiTempoLine, uiTempoLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
              Canvas.SetTop(uiTempoLine, 0);
              xLineCanvas.AddElement(uiTempoLine);

              uiTempoLine = new UITempoLine() { Minimum = WIVSMTempo.MinValue, Maximum = WIVSMTempo.MaxValue, PenLine = linePen, WidthPerTick = vm.WidthPerTick, ViewHeight = sequenceHeight };
              // 折り返し地点を設定
              uiTempoLine.BreakPoints.Add(maxRefBreakPoint);
            }
          }

          uiTempoLine.BreakPoints.Add(uiBreakPoint);
        }

        prevUIBreakPoint = uiBreakPoint;
        // Reaching the last element ends the walk; the identity check is made before the index
        // advances.
        if (uiBreakPoint.Equals(lastUIBreakPoint))
        {
          uiBreakPoint = null;
        }
        else
        {
          nextIndex++;
          uiBreakPoint = xBreakPointCanvas.VirtualChildren[nextIndex] as UITempoBreakPoint;
        }

        if (uiBreakPoint == null)
        {
          // Extends the last value to the song end, splitting the same way when the span is too
          // long.
          var songEndBp = new UITempoBreakPoint() { Time = vm.SongEnd.Tick, Value = prevUIBreakPoint.Value };
          uiTempoLine.BreakPoints.Add(songEndBp);

          if (_maxLineLength < uiTempoLine.GetLineLength())
          {
            uiTempoLine.BreakPoints.Remove(songEndBp);

            uiTempoLine.Width = uiTempoLine.GetLineLength() * vm.WidthPerTick;
            uiTempoLine.Height = 0;

            Canvas.SetLeft(uiTempoLine, uiTempoLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
            Canvas.SetTop(uiTempoLine, 0);
            xLineCanvas.AddElement(uiTempoLine);

            var refBreakPoint = new UITempoBreakPoint() { Time = uiTempoLine.GetTailBreakPoint().Time, Value = uiTempoLine.GetTailBreakPoint().Value };
            uiTempoLine = new UITempoLine() { Minimum = WIVSMTempo.MinValue, Maximum = WIVSMTempo.MaxValue, PenLine = linePen, WidthPerTick = vm.WidthPerTick, ViewHeight = sequenceHeight };
            uiTempoLine.BreakPoints.Add(refBreakPoint);

            if (_maxLineLength < (songEndBp.Time - uiTempoLine.GetHeadBreakPoint().Time))
            {
              for (var time = uiTempoLine.GetHeadBreakPoint().Time + _maxLineLength; time < songEndBp.Time; time += _maxLineLength)
              {
                var maxRefBreakPoint = new UITempoBreakPoint() { Time = time, Value = refBreakPoint.Value };
                uiTempoLine.BreakPoints.Add(maxRefBreakPoint);

                uiTempoLine.Width = uiTempoLine.GetLineLength() * vm.WidthPerTick;
                uiTempoLine.Height = 0;

                Canvas.SetLeft(uiTempoLine, uiTempoLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
                Canvas.SetTop(uiTempoLine, 0);
                xLineCanvas.AddElement(uiTempoLine);

                uiTempoLine = new UITempoLine() { Minimum = WIVSMTempo.MinValue, Maximum = WIVSMTempo.MaxValue, PenLine = linePen, WidthPerTick = vm.WidthPerTick, ViewHeight = sequenceHeight };
                // 折り返し地点を設定
                uiTempoLine.BreakPoints.Add(maxRefBreakPoint);
              }
            }

            uiTempoLine.BreakPoints.Add(songEndBp);
          }
        }
      }

      if (0 != uiTempoLine.BreakPoints.Count)
      {
        // Points are put in time order before the last line is measured and placed.
        uiTempoLine.BreakPoints.Sort((UITempoBreakPoint a, UITempoBreakPoint b) => { return (a.Time - b.Time); });

        uiTempoLine.Width = uiTempoLine.GetLineLength() * vm.WidthPerTick;
        uiTempoLine.Height = 0;

        Canvas.SetLeft(uiTempoLine, uiTempoLine.GetHeadBreakPoint().Time * vm.WidthPerTick);
        Canvas.SetTop(uiTempoLine, 0);
        xLineCanvas.AddElement(uiTempoLine);
      }
    }
    /// <summary>
    /// Tiles the baseline with segments 19999 wide, each with an increasing Time and Left 0, until
    /// the accumulated time reaches SongEnd times WidthPerTick. SongEnd 100000 with WidthPerTick
    /// 0.5 gives an end of 50000 and segments at 0, 19999 and 39998.
    /// </summary>
    private void CreateGlobalTempoLine(TrackEditorViewModel vm)
    {
      xGlobalTempoCanvas.Children.Clear();

      if (vm == null) { return; }
      var time = 0;
      var length = 19999;
      var endTime = vm.SongEnd.Tick * vm.WidthPerTick;
      while (time < endTime)
      {
        var uiBaseLine = new UIBaseLine()
        {
          Time = time,
          Value = vm.GlobalTempoValue,
          Minimum = WIVSMTempo.MinValue,
          Maximum = WIVSMTempo.MaxValue,
          Width = length,
          PenLine = _penTempoLine,
          ViewHeight = (TrackHeight),
          SnapsToDevicePixels=false
        };
        Canvas.SetLeft(uiBaseLine, 0);
        Canvas.SetTop(uiBaseLine, 0);
        xGlobalTempoCanvas.Children.Add(uiBaseLine);
        time += length;
      }
    }
    /// <summary>
    /// Updates the existing baseline segments in place with the current height and global value;
    /// the segment count is not recalculated.
    /// </summary>
    private void RedrawGlobalTempoLine(TrackEditorViewModel vm)
    {
      if (vm == null) { return; }
      foreach (var child in xGlobalTempoCanvas.Children)
      {
        if(child is UIBaseLine uiBaseLine)
        {
          uiBaseLine.ViewHeight = TrackHeight;
          uiBaseLine.Value = vm.GlobalTempoValue;
          uiBaseLine.InvalidateVisual();
        }
    }
    }
    /// <summary>
    /// Creates one breakpoint per non-null tempo, with the position truncated to whole ticks and
    /// Left at ticks times WidthPerTick. The children are then re-sorted by time, because
    /// CreateLineObject and the hit tests depend on that order, and all lines are regenerated.
    /// DrawTrackCanvas uses this for a full load, and UpdateView uses it for incremental inserts.
    /// </summary>
    private void InsertTempos(TrackEditorViewModel vm, List<WIVSMTempo> tempos)
    {
      if (vm == null || tempos == null) { return; }

      for (var i = 0; i < tempos.Count; i++)
      {
        var tempo = tempos[i];
        if (tempo == null) { continue; }

        var uiBreakPoint = new UITempoBreakPoint()
        {
          Tempo = tempo,
          IsSelected = tempo.IsSelected,
          Time = (int)tempo.RelPosition,
          Value = tempo.Value,
          ToolTip = string.Format("{0:0.##}", (float)tempo.Value / 100),
          Minimum = WIVSMTempo.MinValue,
          Maximum = WIVSMTempo.MaxValue,
          Background = vm.LocalTempoMode ? (tempo.IsSelected ? _brushTempoBreakPointSelected : _brushTempoBreakPoint) : _brushGlobalTempoMode,
          ViewHeight = ((this.TrackHeight < vm.Sequence.HeightTempoTrack) ? (vm.Sequence.HeightTempoTrack) : (this.TrackHeight)),
          SnapsToDevicePixels=false
        };
        Canvas.SetLeft(uiBreakPoint, uiBreakPoint.Time * vm.WidthPerTick);
        Canvas.SetTop(uiBreakPoint, 0);
        xBreakPointCanvas.AddElement(uiBreakPoint);
      }
      xBreakPointCanvas.VirtualChildren.Sort((UIControl a, UIControl b) => { return (a.Time - b.Time); });

      CreateLineObject(vm, vm.LocalTempoMode ? _penTempoLine : _penGlobalTempoLine);
    }
    /// <summary>
    /// Removes the elements bound to the given tempos, re-sorts the remaining breakpoints and
    /// regenerates all lines from them.
    /// </summary>
    private void RemoveTempos(TrackEditorViewModel vm, List<WIVSMTempo> tempos)
    {
      if (vm == null || tempos == null) { return; }

      for (var i = 0; i < tempos.Count; i++)
      {
        var tempo = tempos[i];
        if (tempo == null) { continue; }

        var uiBreakPoint = this.FindUITempoBreakPoint(tempo);
        if(uiBreakPoint == null) { return; }

        xBreakPointCanvas.RemoveElement(uiBreakPoint);
      }
      xBreakPointCanvas.VirtualChildren.Sort((UIControl a, UIControl b) => { return (a.Time - b.Time); });

      CreateLineObject(vm, vm.LocalTempoMode ? _penTempoLine : _penGlobalTempoLine);
    }
    private void EditModePropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      ChangeEditMode((EditMode)args.NewValue);
    }
    /// <summary>
    /// Replaces the attached interaction behaviors with the set for the new mode; Idle leaves none,
    /// and a mode without a case keeps the current set.
    /// </summary>
    private void ChangeEditMode(EditMode mode)
    {
      var behaviors = Interaction.GetBehaviors(this);
      switch (mode)
      {
        case EditMode.Idle:
          {
            behaviors.Clear();
            break;
          }

        case EditMode.Arrow:
          {
            behaviors.Clear();
            behaviors.Add(new TempoTrackViewArrowIdleBehavior());
            behaviors.Add(new TempoTrackViewArrowDragWaitBehavior());
            behaviors.Add(new TempoTrackViewRectangleSelectBehavior());
            behaviors.Add(new TempoTrackViewTempoMoveWaitBehavior());
            behaviors.Add(new TempoTrackViewTempoMoveBehavior());
            behaviors.Add(new TempoTrackViewSongPositionJumpBehavior());
            break;
          }

        case EditMode.Pencil:
          {
            behaviors.Clear();
            behaviors.Add(new TempoTrackViewPencilIdleBehavior());
            behaviors.Add(new TempoTrackViewTempoInsertWaitBehavior());
            behaviors.Add(new TempoTrackViewTempoInsertBehavior());
            break;
          }
        case EditMode.Scissors:
          {
            behaviors.Clear();
            behaviors.Add(new TempoTrackViewScissorsIdleBehavior());
            break;
          }
      }
    }
    // Song position
    private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      var vm = this.DataContext as TrackEditorViewModel;
      if (vm == null) { return; }

      MoveSongPosition(vm);
    }
    /// <summary>
    /// A vertical line from 0 to TrackHeight; the guide canvas is never scaled vertically, so the
    /// real height is used.
    /// </summary>
    private void DrawSongPosition()
    {
      _pathSongPos.Data = new LineGeometry() { StartPoint = new Point(0, 0), EndPoint = new Point(0, this.TrackHeight) };
    }
    private void MoveSongPosition(TrackEditorViewModel vm)
    {
      if (vm == null) { return; }

      // The tick is truncated to int before scaling: tick 960 with WidthPerTick 0.1 puts the
      // marker at X 96.
      _songPosTranslate.X = (int)this.SongPosition * vm.WidthPerTick;
    }
    /// <summary>
    /// Converts a view point to tick and tempo value in place. Y is inverted because view Y grows
    /// downward. The value range is spread over TrackHeight minus 5 pixels and offset by the
    /// breakpoint radius, so with TrackHeight 105, Y 102.5 maps to MinValue and Y 2.5 maps to
    /// MaxValue. The result is rounded to a multiple of 100 and clamped.
    /// </summary>
    public void ConvertViewPointToTempoValue(ref Point pt)
    {
      var vm = this.DataContext as TrackEditorViewModel;
      if (vm == null) { return; }

      pt.X = vm.CalcViewPositionToTick(pt.X, false);

      // ビューのタテ幅からオフセットを引いて値を算出
      var _trackHeight = TrackHeight - 5;
      // Tempo units per pixel of usable height.
      var pan = ((WIVSMTempo.MaxValue) - (WIVSMTempo.MinValue)) / _trackHeight;
      pt.Y = (int)Math.Round((TrackHeight - pt.Y - _tempoBreakPointRadius) * pan + WIVSMTempo.MinValue, MidpointRounding.AwayFromZero);

      // 100の倍数値にする
      pt.Y = (int)(Math.Round(pt.Y / 100, MidpointRounding.AwayFromZero)) * 100;

      // Min,Max値の範囲に
      pt.Y = Math.Max(WIVSMTempo.MinValue, Math.Min(WIVSMTempo.MaxValue, pt.Y));
    }
    /// <summary>
    /// Removes every tempo whose position lies in the inclusive range [start, end]. Walking from
    /// the last index down keeps the indexes of unvisited tempos unchanged as earlier ones are
    /// removed. Unless isAllDelete is set, tempos shown on the thumbnail canvas are kept. The first
    /// failed removal returns false, and removals already made stay in place.
    /// </summary>
    public bool RemoveTempo(int start, int end, bool isAllDelete)
    {
      var seq = (this.DataContext as TrackEditorViewModel)?.Sequence;
      if (seq == null) { return false; }

      WIVSMTempo delTempo = null;
      for (var num = seq.NumTempos; 0 < num; num--)
      {
        delTempo = seq.GetTempo(num - 1);
        if (delTempo == null) { continue; }

        // 始点から終点範囲内であるか
        if (start <= delTempo.RelPosition && delTempo.RelPosition <= end)
        {
          if (isAllDelete)
          {
            if (seq.RemoveTempo(delTempo) == false)
            {
              return false;
            }
          }
          else
          {
            // ドラッグ開始地点のデータのみ削除禁止
            var isThruOverlap = false;
            for (var loop = 0; loop < this.xThumbnailCanvas.Children.Count; loop++)
            {
              if ((this.xThumbnailCanvas.Children[loop] as UIThumbTempoBreakPoint)?.Tempo?.Equals(delTempo) == true)
              {
                isThruOverlap = true;
                break; ;
              }
            }
            if (isThruOverlap == false)
            {
              if (seq.RemoveTempo(delTempo) == false)
              {
                return false;
              }
            }
          }
        }
      }

      return true;
    }
    /// <summary>
    /// Adds one pencil point to the stroke and rebuilds the preview. Points recorded between the
    /// previous and the new X are dropped first, so sweeping back over a range replaces it. Going
    /// from X 100 to 300 drops points with 100 &lt; X &lt;= 300; going from 300 to 100 drops points
    /// with 100 &lt;= X &lt; 300; repeating an X drops points at that X.
    /// </summary>
    public void UpdateDragPencilThumbnail(Point ptInsert)
    {
      var vm = this.DataContext as TrackEditorViewModel;
      if (vm == null) { return; }

      this.ConvertViewPointToTempoValue(ref ptInsert);

      // New Point - Insert
      if (-1 != PrevDragPoint.X)
      {
        if (-1 != PrevDragPoint.Y && 0 != DragPoints.Count)
        {
          for (var c = DragPoints.Count - 1; 0 <= c; c--)
          {
            if (PrevDragPoint.X < ptInsert.X)
            {
              if (PrevDragPoint.X < DragPoints[c].X)
              {
                if ((DragPoints[c].X <= ptInsert.X))
                {
                  DragPoints.RemoveAt(c);
                }
              }
            }
            else if (ptInsert.X < PrevDragPoint.X)
            {
              if (ptInsert.X <= DragPoints[c].X)
              {
                if ((DragPoints[c].X < PrevDragPoint.X))
                {
                  DragPoints.RemoveAt(c);
                }
              }
            }
            else if (PrevDragPoint.X == ptInsert.X)
            {
              if (ptInsert.X == DragPoints[c].X)
              {
                DragPoints.RemoveAt(c);
              }
            }
          }
        }
      }

      DragPoints.Add(ptInsert);
      // The stroke is kept in X order, so the preview lines connect neighbouring points.
      DragPoints.Sort(new Comparison<Point>((Point a, Point b) => { return (int)(a.X - b.X); }));

      PrevDragPoint = ptInsert;

      var minValue = WIVSMTempo.MinValue;
      var maxValue = WIVSMTempo.MaxValue;

      xThumbnailCanvas.Children.Clear();
      UIThumbTempoBreakPoint prevUiBreakPoint = null;
      UIThumbTempoBreakPoint uiBreakPoint = null;
      UIThumbTempoLine uiLine = null;
      foreach (var pt in DragPoints)
      {
        uiBreakPoint = new UIThumbTempoBreakPoint() { Time = (int)pt.X, Value = (int)pt.Y, ToolTip = string.Format("{0}", pt.Y), Minimum = minValue, Maximum = maxValue, Background = _brushPencilToolThumbnail, WidthPerTick = vm.WidthPerTick, ViewHeight = this.TrackHeight };
        // A point with the same value as the one before gets no visible breakpoint, but it still
        // ends the preview line, so a flat run draws as one level line.
        if (null == prevUiBreakPoint) { xThumbnailCanvas.Children.Add(uiBreakPoint); }
        else if (prevUiBreakPoint.Value != uiBreakPoint.Value)
        {
          xThumbnailCanvas.Children.Add(uiBreakPoint);
        }

        if (null != prevUiBreakPoint)
        {
          uiLine = new UIThumbTempoLine() { BreakPointPrev = prevUiBreakPoint, BreakPointNext = uiBreakPoint, PenLine = _penPencilToolThumbnail, WidthPerTick = vm.WidthPerTick, ViewHeight = this.TrackHeight };
          xThumbnailCanvas.Children.Add(uiLine);
        }

        prevUiBreakPoint = uiBreakPoint;
      }
      // Applies the current tick width and height to every preview element and resets ScaleY.
      RedrawThumbnailCanvas(vm);
    }
    /// <summary>
    /// Snapshots each selected tempo as a thumbnail with its original time and value, joined by
    /// lines in sequence order. UpdateTempoDrag offsets from these originals, and the earliest
    /// selected tempo becomes child 0.
    /// </summary>
    public void BeginTempoDrag()
    {
      var vm = this.DataContext as TrackEditorViewModel;
      if (vm?.Sequence == null) { return; }

      xThumbnailCanvas.Children.Clear();
      UIThumbTempoBreakPoint firstUiBp = null;
      UIThumbTempoBreakPoint prevUiBp = null;
      var nCount = vm.Sequence.NumTempos;
      for (ulong i = 0; i < nCount; i++)
      {
        var refTempo = vm.Sequence.GetTempo(i);
        if (refTempo.IsSelected)
        {
          firstUiBp = new UIThumbTempoBreakPoint() { Tempo = refTempo, Time = (int)refTempo.RelPosition, OriginalTime = (int)refTempo.RelPosition, Value = refTempo.Value, OriginalValue = refTempo.Value, Minimum = WIVSMTempo.MinValue, Maximum = WIVSMTempo.MaxValue, Background = _brushBreakPointThumb, WidthPerTick = vm.WidthPerTick, ViewHeight = this.TrackHeight };
          this.xThumbnailCanvas.Children.Add(firstUiBp);

          if (null != prevUiBp)
          {
            var uiLine = new UIThumbTempoLine() { BreakPointPrev = prevUiBp, BreakPointNext = firstUiBp, PenLine = _penBreakPointThumb, WidthPerTick = vm.WidthPerTick, ViewHeight = this.TrackHeight };
            this.xThumbnailCanvas.Children.Add(uiLine);
          }

          prevUiBp = firstUiBp;
        }
      }
    }
    /// <summary>
    /// Moves every thumbnail by the same offset: time from the pointer X, snapped when quantize is
    /// on and measured against the dragged tempo's stored position, and value from the vertical
    /// pointer movement in steps of 100. Requires BeginTempoDrag first, and PrepareDragTempo when
    /// quantize is on.
    /// </summary>
    public void UpdateTempoDrag(Point pt, Point ptStart, UITempoBreakPoint targetBp)
    {
      var vm = this.DataContext as TrackEditorViewModel;
      if (vm == null) { return; }

      var minValue = WIVSMTempo.MinValue;
      var maxValue = WIVSMTempo.MaxValue;
      var prevPosition = (int)targetBp.Tempo.RelPosition;

      // A pointer left of the track start is treated as tick 0.
      var copyBeginPosition = vm.CalcViewPositionToTick(pt.X, true);
      if (copyBeginPosition < 0)
          copyBeginPosition = 0;

      if (vm.Quantize != QuantizeTypeEnum.Off)
      {
        int prevGridPos = 0;
        int nextGridPos = 0;;
        foreach (int pos in _tempoSnapPositionList)
        {
          if (pos <= copyBeginPosition)
          {
            prevGridPos = pos;
          }
          if(pos>copyBeginPosition)
          {
            nextGridPos = pos;
            break;
          }
        }
        // Snaps to the nearer grid position: shifting by half the gap to the next grid point and
        // then taking the grid point at or below rounds to the nearest one. With grid positions 0
        // and 480 and a raw position of 300, 300 + 240 = 540 is clamped to 480, so the result is
        // 480. With a raw position of 200, 200 + 240 = 440 floors to 0.
        // When no grid position lies above the raw position, nextGridPos takes the last grid
        // position, so the clamp below pulls the position to it.
        if (nextGridPos < prevGridPos)
        {
          nextGridPos = prevGridPos;
        }
        copyBeginPosition += (nextGridPos-prevGridPos)/2;
        if (copyBeginPosition > nextGridPos)
        {
          copyBeginPosition = nextGridPos;
        }

        foreach (int pos in _tempoSnapPositionList)
        {
          if (pos <= copyBeginPosition)
          {
            prevGridPos = pos;
          }
          if (pos > copyBeginPosition)
          {
            break;
          }
        }
        copyBeginPosition = prevGridPos;
      }

      // 端点の値
      var ptStart_Value_Temp = maxValue - minValue - (int)((ptStart.Y / TrackHeight) * (maxValue - minValue)) - maxValue;

      // Only the difference of the two values is used, so the constant terms cancel; what remains
      // is the share of the track height moved, times the value range, with the sign flipped so
      // that dragging upward raises the tempo.
      var pt_Value_Temp = maxValue - minValue - (int)((pt.Y / TrackHeight) * (maxValue - minValue)) - maxValue;

      var diffPosition = copyBeginPosition - prevPosition; // 差分時間
      // Rounded to steps of 100 with midpoint away from zero: a raw difference of 1250 gives 1300.
      var diffValue = (int)Math.Round((double)(pt_Value_Temp - ptStart_Value_Temp) / 100, MidpointRounding.AwayFromZero) * 100;

      // The earliest selected thumbnail limits a leftward drag: with it at 200 and an offset of
      // -500, the offset becomes -200, so it stops at tick 0.
      var thumbControl = xThumbnailCanvas.Children[0] as UIThumbTempoBreakPoint;
      if (thumbControl.Tempo.RelPosition + diffPosition < 0)
      {
        //  マイナス値防止
        diffPosition -= (int)thumbControl.Tempo.RelPosition + diffPosition;
      }
      if ((diffPosition != 0 || diffValue != 0))
      {
        foreach (var child in this.xThumbnailCanvas.Children)
        {
          if (child is UIThumbTempoBreakPoint)
          {
            // 差分適用
            var uiThumbBreakPoint = child as UIThumbTempoBreakPoint;
            if (null != uiThumbBreakPoint)
            {
              // Offsets are applied to the original time and value, not to the current ones, so
              // repeated updates do not add up.
              uiThumbBreakPoint.Time = uiThumbBreakPoint.OriginalTime + diffPosition;
              uiThumbBreakPoint.Value = uiThumbBreakPoint.OriginalValue + diffValue;
              uiThumbBreakPoint.Value = Math.Max(minValue, Math.Min(maxValue, uiThumbBreakPoint.Value));
              uiThumbBreakPoint.InvalidateVisual();
            }
          }
          else if (child is UIThumbTempoLine)
          {
            (child as UIThumbTempoLine)?.InvalidateVisual();
          }
        }
      }
    }
    /// <summary>
    /// Drops the drag or pencil preview and the recorded stroke points.
    /// </summary>
    public void EndTempoDrag()
    {
      xThumbnailCanvas.Children.Clear();
      DragPoints.Clear();
    }
    /// <summary>
    /// Shows a zero-size selection rectangle whose top-left corner is at pt.
    /// </summary>
    public void BeginRectangleSelection(Point pt)
    {
      _thickness.Left = pt.X; _thickness.Top = pt.Y; _thickness.Right = 0; _thickness.Bottom = 0;
      xDragRectangle.Margin = _thickness; xDragRectangle.Width = 0; xDragRectangle.Height = 0;
      xDragRectangle.Visibility = Visibility.Visible;
    }
    /// <summary>
    /// Keeps the rectangle's top-left corner at the smaller X and Y of the two points, with the
    /// absolute differences as its size: start (50, 80) and pointer (20, 100) give Left 20, Top 80,
    /// width 30 and height 20. Nothing changes unless BeginRectangleSelection has made it visible.
    /// </summary>
    public void UpdateRectangleSelection(Point pt, Point ptStart)
    {
      if (Visibility.Visible == this.xDragRectangle.Visibility)
      {
        if (0 <= (pt.X - ptStart.X))
        {
          if (0 <= (pt.Y - ptStart.Y))
          {
            // 第１象限
            _thickness.Left = ptStart.X; _thickness.Top = ptStart.Y; _thickness.Right = 0; _thickness.Bottom = 0;
            this.xDragRectangle.Margin = _thickness; this.xDragRectangle.Width = (pt.X - ptStart.X); this.xDragRectangle.Height = (pt.Y - ptStart.Y);
          }
          else
          {
            // 第２象限
            _thickness.Left = ptStart.X; _thickness.Top = pt.Y; _thickness.Right = 0; _thickness.Bottom = 0;
            this.xDragRectangle.Margin = _thickness; this.xDragRectangle.Width = (pt.X - ptStart.X); this.xDragRectangle.Height = (ptStart.Y - pt.Y);
          }
        }
        else
        {
          if (0 <= (pt.Y - ptStart.Y))
          {
            // 第３象限
            _thickness.Left = pt.X; _thickness.Top = ptStart.Y; _thickness.Right = 0; _thickness.Bottom = 0;
            this.xDragRectangle.Margin = _thickness; this.xDragRectangle.Width = (ptStart.X - pt.X); this.xDragRectangle.Height = (pt.Y - ptStart.Y);
          }
          else
          {
            // 第４象限
            _thickness.Left = pt.X; _thickness.Top = pt.Y; _thickness.Right = 0; _thickness.Bottom = 0;
            this.xDragRectangle.Margin = _thickness; this.xDragRectangle.Width = Math.Abs(ptStart.X - pt.X); this.xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
          }
        }
      }
    }
    /// <summary>
    /// Hides the rectangle and sets its size to 0.
    /// </summary>
    public void EndRectangleSelection()
    {
      this.xDragRectangle.Width = 0; this.xDragRectangle.Height = 0;
      this.xDragRectangle.Visibility = Visibility.Hidden;
    }
  }
}
