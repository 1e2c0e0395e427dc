/*
 * Draws a VOCALOID5 editor track that shows the sequence's time signatures as a strip of labelled
 * markers, and lets the user edit them through swappable mouse behaviors. It does nothing until
 * the Loaded handler finds a TrackEditorViewModel as DataContext. That handler caches the drawing
 * resources, adds the song-position line and the hidden inline editor, and subscribes UpdateView
 * to the view model's update event. From then on each update flag redraws some subset of the
 * time-signature canvas, the song-position line and the track height. The editable-overlay,
 * drag-preview and rectangle-selection members are public entry points for the behaviors installed
 * by EditModePropertyChanged; they only touch this view's canvases and overlay elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VSM;
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// TimeSigTrackView.xaml の相互作用ロジック
    /// </summary>
    public partial class TimeSigTrackView : TrackViewBase
    {
        #region DependencyProperties

        /// <summary>
        /// Dependency Property ViewCanvasHorizontalZoomProperty
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(TimeSigTrackView),
            new PropertyMetadata(1.0d, (d, e) => (d as TimeSigTrackView)._scaleTransform.ScaleX = (double)e.NewValue));

        /// <summary>
        /// Dependency Property ViewCanvasHorizontalZoomPropert
        /// </summary>
        public double ViewCanvasHorizontalZoom
        {
            set
            {
                // Setter only; reading the zoom back goes through GetValue on the dependency
                // property.
                this.SetValue(TimeSigTrackView.ViewCanvasHorizontalZoomProperty, value);
            }
        }

        #region EditModeProperty

        /// <summary>
        /// Dependency Property Edit Mode Property
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = TrackView.EditModeProperty.AddOwner(typeof(TimeSigTrackView),
            new PropertyMetadata(EditMode.Idle, (d, e) => (d as TimeSigTrackView).EditModePropertyChanged(e)));

        /// <summary>
        /// Dependency Property Edit Mode Property
        /// </summary>
        public EditMode EditMode
        {
            // Uses the same property as TrackView, so binding both views to one source keeps their
            // edit modes in step.
            get { return (EditMode)this.GetValue(TimeSigTrackView.EditModeProperty); }
            set { this.SetValue(TimeSigTrackView.EditModeProperty, value); }
        }

        #endregion

        #region SongPositionProperty

        /// <summary>
        /// Dependency Property SongPositionProperty
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(typeof(TimeSigTrackView),
            new PropertyMetadata((VSMAbsTick)(-1), (d, e) => (d as TimeSigTrackView).SongPositionPropertyChanged(e)));

        /// <summary>
        /// Dependency Property SongPositionProperty
        /// </summary>
        public VSMAbsTick SongPosition
        {
            // Getter is private: only MoveSongPosition reads the position, and it converts it to
            // pixels.
            private get { return (VSMAbsTick)GetValue(TimeSigTrackView.SongPositionProperty); }
            set { SetValue(TimeSigTrackView.SongPositionProperty, value); }
        }

        #endregion

        #region EditableTimeSigProperty

        /// <summary>
        /// A plain write-only CLR property: nothing is stored, and each assignment immediately
        /// shows or hides the inline editor through EditableTimeSigPropertyChanged.
        /// </summary>
        public EditableTimeSigArgs EditableTimeSig
        {
            set { this.EditableTimeSigPropertyChanged(value); }
        }

        #endregion

        #region DragTimeSigsProperty

        /// <summary>
        /// Write-only like EditableTimeSig: each assignment rebuilds the drag preview at once.
        /// </summary>
        public DragTimeSigsArgs DragTimeSigs
        {
            set { this.DragTimeSigsPropertyChanged(value); }
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Font size for the time-signature labels; the FormattedText built for each marker uses
        /// the literal 10 instead.
        /// </summary>
        private const double _fontSize = 10.0;

        /// <summary>
        /// Shared by the guide canvas and the time-signature canvas; only the zoom callback changes
        /// ScaleX, and ScaleY stays 1.
        /// </summary>
        private readonly ScaleTransform _scaleTransform = new ScaleTransform(1, 1);

        /// <summary>
        /// Moves the song-position line horizontally, so a position change only sets X and leaves
        /// the line geometry as it is.
        /// </summary>
        private readonly TranslateTransform _songPosTranslate = new TranslateTransform(0, 0);
        private readonly Path _pathSongPos = new Path();

        /// <summary>
        /// Created once in the Loaded handler and then shown, moved and hidden in place; it is null
        /// before Loaded has run.
        /// </summary>
        private UIEditableTimeSig _uiEditableTimeSig;

        /// <summary>
        /// Reused margin for the selection rectangle; the rectangle is placed by its Left and Top
        /// margin, and Right and Bottom are kept at zero.
        /// </summary>
        private Thickness _thickness;

        /// <summary>
        /// Frozen after loading when possible, so one instance can be shared by every marker.
        /// </summary>
        private Pen _timesigEdgeLinePen;

        private Brush _timesigNormalBackgroundBrush;
        private Brush _timesigSelectedBackgroundBrush;

        private Brush _timesigNormalForegroundBrush;
        private Brush _timesigSelectedForegroundBrush;

        #endregion

        #region Properties

        /// <summary>
        /// Returns ViewportHeight only when the DataContext is a TrackEditorViewModel with a
        /// Sequence whose time-signature track is not folded; a missing view model or sequence
        /// counts as folded (the ?? true), giving 0.
        /// </summary>
        private double TrackHeight
        {
            get
            {
                if (!((this.DataContext as TrackEditorViewModel)?.Sequence?.IsTimeSigTrackFolded ?? true))
                {
                    return ViewportHeight;
                }
                else
                {
                    return 0;
                }
            }
        }

        #endregion

        #region Ctor

        public TimeSigTrackView()
        {
            InitializeComponent();

            // Both canvases share one transform, so horizontal zoom scales markers and guides
            // identically.
            xGuideCanvas.RenderTransform = _scaleTransform;
            xTimeSigCanvas.RenderTransform = _scaleTransform;

            // One-way binding from this view's ContextMenuPlacementRectangle to the context menu's
            // PlacementRectangle, so the menu opens where this view says.
            Binding binding = new Binding("ContextMenuPlacementRectangle");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(xContextMenu,
                ContextMenu.PlacementRectangleProperty, binding);

            // Drawing resources and view-model hooks are set up on Loaded because FindResource and
            // DataContext are only usable once the element is in the tree.
            this.Loaded += this.OnTimeSigViewLoaded;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts a canvas X coordinate into the bar containing it; returns 0 without a view
        /// model or sequence.
        /// </summary>
        public int PointToBar(Point pt)
        {
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return 0;
            }
            if (vm.Sequence == null)
            {
                return 0;
            }

            // Truncates to whole ticks and clamps into [0, SongEnd]; e.g. X = 300 at 0.5 px per
            // tick gives tick 600, and negative X gives tick 0.
            var tick = (int)(pt.X / vm.WidthPerTick);
            tick = Math.Max(0, Math.Min(vm.SongEnd.Tick, tick));
            return vm.Sequence.GetMostRecentBarFromTick(new VSMAbsTick(tick));
        }

        /// <summary>
        /// Returns the topmost UITimeSig under the point, or null if none is hit.
        /// </summary>
        public UITimeSig FindUITimeSig(Point pt)
        {
            UITimeSig timesigHit = null;

            // Setup a callback to receive the hit test result enumeration
            VisualTreeHelper.HitTest(xTimeSigCanvas, d =>
            {
                // The canvas itself is never reported, but its children are still tested.
                if (d.GetType() == typeof(Canvas))
                {
                    return HitTestFilterBehavior.ContinueSkipSelf;
                }
                if (d.GetType() == typeof(UITimeSig))
                {
                    // A marker is tested as a whole; its inner visuals are not visited, so
                    // VisualHit is the UITimeSig itself.
                    return HitTestFilterBehavior.ContinueSkipChildren;
                }
                // Any other visual and its subtree are ignored, so only markers can reach the
                // result callback.
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }, result =>
            {
                timesigHit = result.VisualHit as UITimeSig;
                if (timesigHit != null)
                {
                    // Hit testing runs top to bottom, so stopping at the first marker picks the
                    // one drawn last.
                    return HitTestResultBehavior.Stop;
                }
                else
                {
                    return HitTestResultBehavior.Continue;
                }
            }, new PointHitTestParameters(pt));

            return timesigHit;
        }

        /// <summary>
        /// Collects every marker intersecting the rectangle, for rectangle selection; the list is
        /// empty, never null, when nothing intersects.
        /// </summary>
        public List<UITimeSig> FindUITimeSigs(Rect rc)
        {
            List<UITimeSig> hitTimeSigs = new List<UITimeSig>();

            // Setup a callback to receive the hit test result enumeration
            VisualTreeHelper.HitTest(
                xTimeSigCanvas,
                d => d.GetType() == typeof(UITimeSig) ? HitTestFilterBehavior.ContinueSkipChildren : HitTestFilterBehavior.ContinueSkipSelf,
                result =>
                {
                    if (result.VisualHit is UITimeSig timeSigHit)
                    {
                        hitTimeSigs.Add(timeSigHit);
                    }
                    return HitTestResultBehavior.Continue;
                },
                new GeometryHitTestParameters(new RectangleGeometry(rc)));

            return hitTimeSigs;
        }

        #endregion


        #region Event Handler

        /// <summary>
        /// If the DataContext is not yet the view model, the handler returns while still subscribed
        /// and so runs again on the next Loaded.
        /// </summary>
        private void OnTimeSigViewLoaded(object sender, RoutedEventArgs args)
        {
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            // Shifts the canvas grid right by the view model's left margin, so tick 0 lines up
            // with ViewLeftMargin pixels from the left edge.
            this.xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0, 0, 0);

            // Draw resrouce
            _timesigEdgeLinePen = new Pen(this.FindResource("TimeSigEdgeLineBrush") as Brush, 1);
            if (_timesigEdgeLinePen.CanFreeze)
            {
                // Frozen pens cannot be changed, which lets every UITimeSig share this instance.
                _timesigEdgeLinePen.Freeze();
            }
            _timesigNormalBackgroundBrush = this.FindResource("TimeSigNormalBackgroundBrush") as Brush;
            _timesigSelectedBackgroundBrush = this.FindResource("TimeSigSelectedBackgroundBrush") as Brush;
            _timesigNormalForegroundBrush = this.FindResource("TimeSigNormalForegroundBrush") as Brush;
            _timesigSelectedForegroundBrush = this.FindResource("TimeSigSelectedForegroundBrush") as Brush;

            // Song position
            _pathSongPos.Data = new LineGeometry();
            _pathSongPos.Style = this.FindResource("SongPositionStyle") as Style;
            _pathSongPos.RenderTransform = _songPosTranslate;
            _pathSongPos.Name = "SongPos";
            // Added once; later updates only change its Data or the translate transform.
            this.xGuideCanvas.Children.Add(_pathSongPos);

            // Editable TimeSig
            _uiEditableTimeSig = new UIEditableTimeSig
            {
                TimeSig = null,
                Background = _timesigSelectedBackgroundBrush,
                Foreground = new SolidColorBrush(Colors.Black),
                FontSize = _fontSize,
                Visibility = Visibility.Hidden
            };
            // Added to the guide canvas, not the time-signature canvas, so DrawTimeSigCanvas's
            // Clear does not remove it.
            this.xGuideCanvas.Children.Add(_uiEditableTimeSig);

            // Routes the view model's add command to its AddTimeSig handler.
            vm.AddTimeSigCommand.Set(vm.AddTimeSig);
            // From here on, the view model's update notifications reach UpdateView; nothing is
            // drawn before this subscription.
            vm.UpdateViewEvent += new UpdateViewEventHandler(this.UpdateView);
            // Unsubscribes so a later re-load does not add the line, the editor and the event
            // handler a second time.
            this.Loaded -= this.OnTimeSigViewLoaded;
        }

        private void OnTimeSigTrackViewSizeChanged(object sender, SizeChangedEventArgs args)
        {
            // Rebuilds the line geometry so its length follows the current TrackHeight.
            this.DrawSongPosition();
        }
        
        #endregion

        #region Update View
        /// <summary>
        /// Flags are matched by exact value, so each call performs one case; a value combining
        /// several flags matches no case and draws nothing.
        /// </summary>
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.nothing)
            {
                return;
            }

            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.Sequence:
                    // Height is reapplied first because the markers and the song-position line
                    // read TrackHeight.
                    this.Height = this.TrackHeight;
                    this.DrawTimeSigCanvas(vm);
                    this.DrawSongPosition();
                    break;

                case UpdateViewTypeFlag.HorizontalZoomed:
                    this.DrawTimeSigCanvas(vm);
                    // Only the translate is recomputed, since the pixel position depends on
                    // WidthPerTick.
                    this.MoveSongPosition(vm);
                    break;

                case UpdateViewTypeFlag.TimeSigSectionInfos:
                    this.DrawTimeSigCanvas(vm);
                    break;

                case UpdateViewTypeFlag.TimeSigTrackHeight:
                    this.Height = this.TrackHeight;
                    // When folded (height 0) the line keeps its previous geometry; it is rebuilt
                    // once the track is unfolded.
                    if (this.TrackHeight > 0)
                    {
                        this.DrawSongPosition();
                    }
                    break;

                case UpdateViewTypeFlag.TimeSigInserted:
                    this.DrawTimeSigCanvas(vm);
                    break;

                case UpdateViewTypeFlag.TimeSigRemoved:
                    this.DrawTimeSigCanvas(vm);
                    break;

                case UpdateViewTypeFlag.TimeSigBeginEdit:
                    // The addition argument must carry the time signature to edit; anything else
                    // is ignored.
                    if (!(addition is WIVSMTimeSig timeSig))
                    {
                        break;
                    }
                    this.EditableTimeSig = new EditableTimeSigArgs(true, timeSig);
                    break;

                case UpdateViewTypeFlag.TimeSigUpdated:
                    // Here observer must be non-null; other object types and other notify types
                    // leave the canvas as it is.
                    if (observer.ObjectsType == typeof(WIVSMTimeSig))
                    {
                        switch (observer.NotifyType)
                        {
                            case VSMNotifyType.DidInsert:
                            case VSMNotifyType.DidRemove:
                            case VSMNotifyType.DidUpdatePos:
                            case VSMNotifyType.DidUpdateValue:
                                break;
                            default:
                                return;
                        }
                        this.DrawTimeSigCanvas(vm);
                    }
                    break;
            }
        }
        #endregion

        #region Kernel
        /// <summary>
        /// Rebuilds the marker canvas from scratch: every child is removed and one UITimeSig is
        /// created per sequence time signature, in sequence order.
        /// </summary>
        private void DrawTimeSigCanvas(TrackEditorViewModel vm)
        {
            if (vm?.Sequence == null)
            {
                return;
            }

            this.xTimeSigCanvas.Children.Clear();

            foreach (var ts in vm.Sequence.TimeSigs)
            {
                // Label text is "numerator/denominator", e.g. 3/4.
                var strText = string.Format("{0}/{1}", ts.Numer, ts.Denom);
                var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
                var formattedText = new FormattedText(strText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 10, Brushes.Black);

                var ui = new UITimeSig
                {
                    TimeSig = ts,
                    Background = ts.IsSelected ? this._timesigSelectedBackgroundBrush : this._timesigNormalBackgroundBrush,
                    Foreground = ts.IsSelected ? this._timesigSelectedForegroundBrush : this._timesigNormalForegroundBrush,
                    EdgeLinePen = this._timesigEdgeLinePen,
                    FormattedTimeSig = formattedText,
                    Height = this.TrackHeight,
                    FontSize = _fontSize,
                    SnapsToDevicePixels = false
                };

                // The marker's left edge is the start tick of its bar times the pixel width per
                // tick; e.g. bar start tick 1920 at 0.1 px per tick puts it at x = 192.
                Canvas.SetLeft(ui, vm.Sequence.GetTickFromBar(ts.PosBar).Tick * vm.WidthPerTick);
                Canvas.SetTop(ui, 0.0d);

                this.xTimeSigCanvas.Children.Add(ui);
            }
        }

        #region EditModePropertyChanged

        /// <summary>
        /// Swaps the whole behavior set for the new mode; every listed case clears first, so
        /// behaviors from the previous mode do not stay attached.
        /// </summary>
        private void EditModePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            EditMode em = (EditMode)args.NewValue;
            BehaviorCollection bc = Interaction.GetBehaviors(this);

            switch (em)
            {
                case EditMode.Idle:
                    bc.Clear();
                    break;

                case EditMode.Arrow:
                    bc.Clear();
                    bc.Add(new TimeSigTrackViewArrowIdleBehavior());
                    bc.Add(new TimeSigTrackViewIsDoubleClickBehavior());
                    bc.Add(new TimeSigTrackViewArrowDragWaitBehavior());
                    bc.Add(new TimeSigTrackViewRectangleSelectBehavior());
                    bc.Add(new TimeSigTrackViewTimeSigDragWaitBehavior());
                    bc.Add(new TimeSigTrackViewTimeSigsDragBehavior());
                    bc.Add(new TimeSigTrackViewSongPositionJumpBehavior());
                    break;

                case EditMode.Pencil:
                    bc.Clear();
                    bc.Add(new TimeSigTrackViewPencilIdleBehavior());
                    bc.Add(new TimeSigTrackViewIsDoubleClickBehavior());
                    bc.Add(new TimeSigTrackViewTimeSigWriteBehavior());
                    bc.Add(new TimeSigTrackViewTimeSigDragWaitBehavior());
                    bc.Add(new TimeSigTrackViewTimeSigsDragBehavior());
                    break;

                case EditMode.Scissors:
                    bc.Clear();
                    bc.Add(new TimeSigTrackViewScissorsIdleBehavior());
                    break;

                // Unlisted modes leave the current behaviors attached.
                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Linear search of the marker canvas by Equals on the time signature; returns null for
        /// null input or when no marker matches.
        /// </summary>
        private UITimeSig FindUITimeSig(WIVSMTimeSig timeSig)
        {
            if (timeSig == null)
            {
                return null;
            }

            foreach (var ui in this.xTimeSigCanvas.Children)
            {
                if (ui is UITimeSig uiTimeSig && uiTimeSig.TimeSig?.Equals(timeSig) == true)
                {
                    return uiTimeSig;
                }
            }

            return null;
        }

        #region SongPositionPropertyChanged

        /// <summary>
        /// Only the line's translate moves; its geometry stays as it is.
        /// </summary>
        private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return;
            }
            this.MoveSongPosition(vm);
        }

        private void DrawSongPosition()
        {
            // A vertical line from the top to TrackHeight in local coordinates; its horizontal
            // place comes from _songPosTranslate.
            _pathSongPos.Data = new LineGeometry
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, TrackHeight)
            };
        }

        private void MoveSongPosition(TrackEditorViewModel vm)
        {
            if (vm == null)
            {
                return;
            }
            // Tick times pixels per tick, e.g. tick 960 at 0.1 px per tick gives X = 96; the cast
            // takes the tick's integer value.
            _songPosTranslate.X = (int)this.SongPosition * vm.WidthPerTick;
        }

        #endregion

        #region EditableTimeSigPropertyChanged

        /// <summary>
        /// Shows the inline editor over a time signature when IsShow is set and TimeSig is
        /// non-null; any other argument hides it.
        /// </summary>
        private void EditableTimeSigPropertyChanged(EditableTimeSigArgs args)
        {
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }
            if (vm.Sequence == null)
            {
                return;
            }

            if (args.IsShow && args.TimeSig != null)
            {
                _uiEditableTimeSig.TimeSig = args.TimeSig;
                // Fixed 40-pixel width; the height follows the track.
                _uiEditableTimeSig.Width = 40.0;
                _uiEditableTimeSig.Height = this.TrackHeight;
                _uiEditableTimeSig.Text = string.Format("{0}/{1}", args.TimeSig.Numer, args.TimeSig.Denom);

                // Placed at the same x as that time signature's marker, so the editor covers it.
                double left = vm.Sequence.GetTickFromBar(args.TimeSig.PosBar).Tick * vm.WidthPerTick;
                Canvas.SetTop(_uiEditableTimeSig, 0.0);
                Canvas.SetLeft(_uiEditableTimeSig, left);
                _uiEditableTimeSig.Visibility = Visibility.Visible;
                // Focus is queued on the dispatcher rather than called directly, so it is
                // requested after the current UI work has handled the visibility change.
                this.Dispatcher.BeginInvoke(new Action(() => _uiEditableTimeSig.Focus()));
            }
            else
            {
                // Hiding leaves the previous TimeSig assigned to the editor.
                _uiEditableTimeSig.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region DragTimeSigsPropertyChanged

        /// <summary>
        /// Draws half-transparent copies of the dragged time signatures at their shifted bars on
        /// the drag canvas.
        /// </summary>
        private void DragTimeSigsPropertyChanged(DragTimeSigsArgs args)
        {
            // Clearing comes first so the Idle state, and an early return, both remove any earlier
            // preview.
            this.xDragCanvas.Children.Clear();

            if (args.State == DragTimeSigsState.Idle)
            {
                return;
            }

            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }
            if (vm.Sequence == null)
            {
                return;
            }

            for (int i = 0; i < args.TimeSigs.Count; ++i)
            {
                TimeSig ts = args.TimeSigs[i];
                // Changes the PosBar of the caller's TimeSig items; e.g. PosBar 4 with PosBarDiff
                // 2 becomes 6, and passing the same arguments again shifts them again.
                ts.PosBar += args.PosBarDiff;

                var strText = string.Format("{0}/{1}", ts.VSMTimeSig.Numer, ts.VSMTimeSig.Denom);
                var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
                var formattedText = new FormattedText(strText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 10, Brushes.Black);

                var ui = new UITimeSig
                {
                    TimeSig = ts.VSMTimeSig,
                    Background = this._timesigNormalBackgroundBrush,
                    Foreground = this._timesigNormalForegroundBrush,
                    EdgeLinePen = this._timesigEdgeLinePen,
                    FormattedTimeSig = formattedText,
                    Height = this.TrackHeight,
                    FontSize = _fontSize,
                    Opacity = 0.5,
                    SnapsToDevicePixels = false
                };

                Canvas.SetLeft(ui, vm.Sequence.GetTickFromBar(ts.PosBar).Tick * vm.WidthPerTick);
                Canvas.SetTop(ui, 0.0d);

                this.xDragCanvas.Children.Add(ui);
            }
        }

        #endregion

        #region SelectRectangle

        /// <summary>
        /// Starts a zero-size selection rectangle anchored at the point and makes it visible;
        /// UpdateRectangleSelection does nothing until this has run.
        /// </summary>
        public void BeginRectangleSelection(Point pt)
        {
            _thickness.Left = pt.X;
            _thickness.Top = pt.Y;
            _thickness.Right = 0.0f;
            _thickness.Bottom = 0.0f;
            this.xDragRectangle.Margin = _thickness;
            this.xDragRectangle.Width = 0.0f;
            this.xDragRectangle.Height = 0.0f;

            this.xDragRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Resizes the rectangle so it spans ptStart to pt in any drag direction, always with its
        /// top-left corner at the smaller X and Y and a non-negative size.
        /// </summary>
        public void UpdateRectangleSelection(Point pt, Point ptStart)
        {
            if (this.xDragRectangle.Visibility == Visibility.Visible)
            {
                // Dragging right and down: the anchor stays the top-left corner.
                if (0.0f <= (pt.X - ptStart.X) && 0.0f <= (pt.Y - ptStart.Y))
                {
                    _thickness.Left = ptStart.X;
                    _thickness.Top = ptStart.Y;
                    _thickness.Right = 0.0f;
                    _thickness.Bottom = 0.0f;
                    this.xDragRectangle.Margin = _thickness;
                    this.xDragRectangle.Width = pt.X - ptStart.X;
                    this.xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if ((pt.X - ptStart.X) < 0.0f && 0.0f <= (pt.Y - ptStart.Y))
                {
                    // Dragging left: the corner moves to pt.X; e.g. start (50,20), pt (30,40)
                    // gives left 30, top 20, width 20, height 20.
                    _thickness.Left = pt.X;
                    _thickness.Top = ptStart.Y;
                    _thickness.Right = 0.0f;
                    _thickness.Bottom = 0.0f;
                    this.xDragRectangle.Margin = _thickness;
                    this.xDragRectangle.Width = ptStart.X - pt.X;
                    this.xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if (0.0f <= (pt.X - ptStart.X) && (pt.Y - ptStart.Y) < 0.0f)
                {
                    // Dragging up: the top moves to pt.Y while the left stays at the anchor.
                    _thickness.Left = ptStart.X;
                    _thickness.Top = pt.Y;
                    _thickness.Right = 0.0f;
                    _thickness.Bottom = 0.0f;
                    this.xDragRectangle.Margin = _thickness;
                    this.xDragRectangle.Width = pt.X - ptStart.X;
                    this.xDragRectangle.Height = ptStart.Y - pt.Y;
                }
                else
                {
                    // Dragging left and up: pt itself is the top-left corner.
                    _thickness.Left = pt.X;
                    _thickness.Top = pt.Y;
                    _thickness.Right = 0.0f;
                    _thickness.Bottom = 0.0f;
                    this.xDragRectangle.Margin = _thickness;
                    this.xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
                    this.xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
                }
            }
        }

        /// <summary>
        /// Collapses and hides the rectangle; later updates are ignored until the next
        /// BeginRectangleSelection.
        /// </summary>
        public void EndRectangleSelection()
        {
            this.xDragRectangle.Width = 0.0f;
            this.xDragRectangle.Height = 0.0f;
            this.xDragRectangle.Visibility = Visibility.Hidden;
        }

        #endregion

        #endregion
    }
}
