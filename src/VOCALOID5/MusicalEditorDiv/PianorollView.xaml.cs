/*
 * Drives the piano-roll editing surface. It rebuilds layered canvases from the
 * MusicalEditorViewModel: key rows, measure and quantize lines, notes, background notes of other
 * selected parts, pitch curves, rendered waveforms and phoneme blocks. It also offers hit tests
 * and drag-feedback helpers that the mode-specific behaviors call during mouse gestures. Redraws
 * come from the view model's UpdateViewEvent, whose flag picks the layers UpdateView rebuilds, and
 * from RendererCompleted for the active part. Drags follow a Prepare/Update order: PrepareDragNote
 * or PrepareResizeNote fills the snap tick lists and finds the shortest selected note before the
 * Update*Thumbnail methods read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Shapes;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// PianorollView.xaml の相互作用ロジック
    /// </summary>
    public partial class PianorollView : ViewBase
    {
        /// <summary>
        /// Shares the view model's zoom property so its value reaches this view, and the callback
        /// writes it into the ScaleTransform shared by all layer canvases. A new value of exactly
        /// 1.0 is not written here; the ResetZoom case of UpdateView is where the shared scale is
        /// set back to 1.0.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty = MusicalEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(PianorollView),
            new PropertyMetadata(1.0,
            (d, e) =>
            {
                double zoom = (double)e.NewValue;
                if (1.0 != zoom)
                {
                    PianorollView _this = d as PianorollView;
                    _this._scaleTransform.ScaleX = zoom;
                }
            }));
        /// <summary>
        /// Vertical counterpart of the horizontal zoom property: it writes ScaleY under the same
        /// rule, so a new value of 1.0 is not applied by this callback.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasVerticalZoomProperty = MusicalEditorViewModel.ViewCanvasVerticalZoomProperty.AddOwner(typeof(PianorollView),
            new PropertyMetadata(1.0,
            (d, e) =>
            {
                double zoom = (double)e.NewValue;
                if (1.0 != zoom)
                {
                    PianorollView _this = d as PianorollView;
                    _this._scaleTransform.ScaleY = zoom;
                }
            }));
        /// <summary>
        /// The four offset and viewport-size properties exist to keep ContextMenuPlacementRectangle
        /// equal to the visible area. Each callback takes the changed coordinate from e.NewValue
        /// and reads the other three from their current values. Example: HorizontalOffset 300,
        /// VerticalOffset 50 and a viewport of 800 by 400 give Rect(300, 50, 800, 400).
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(PianorollView),
            new PropertyMetadata(0.0,
            (d, e) =>
            {
                PianorollView _this = d as PianorollView;

                _this.ContextMenuPlacementRectangle = new Rect((double)e.NewValue, _this.VerticalOffset, _this.ViewportWidth, _this.ViewportHeight);
            }));
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(PianorollView),
            new PropertyMetadata(0.0,
            (d, e) =>
            {
                PianorollView _this = d as PianorollView;

                _this.ContextMenuPlacementRectangle = new Rect(_this.HorizontalOffset, (double)e.NewValue, _this.ViewportWidth, _this.ViewportHeight);
            }));
        public static readonly DependencyProperty ViewportWidthProperty = DependencyProperty.Register("ViewportWidth", typeof(double), typeof(PianorollView),
            new PropertyMetadata(0.0,
            (d, e) =>
            {
                PianorollView _this = d as PianorollView;

                _this.ContextMenuPlacementRectangle = new Rect(_this.HorizontalOffset, _this.VerticalOffset, (double)e.NewValue, _this.ViewportHeight);
            }));
        public static readonly DependencyProperty ViewportHeightProperty = DependencyProperty.Register("ViewportHeight", typeof(double), typeof(PianorollView),
            new PropertyMetadata(0.0,
            (d, e) =>
            {
                PianorollView _this = d as PianorollView;

                _this.ContextMenuPlacementRectangle = new Rect(_this.HorizontalOffset, _this.VerticalOffset, _this.ViewportWidth, (double)e.NewValue);
            }));

        /// <summary>
        /// Has no CLR getter; the value is read only by the one-way binding set up in the
        /// constructor, which copies it into the context menu's PlacementRectangle.
        /// </summary>
        public static readonly DependencyProperty ContextMenuPlacementRectangleProperty = DependencyProperty.Register("ContextMenuPlacementRectangle", typeof(Rect), typeof(PianorollView));
        /// <summary>
        /// Write-only wrapper; setting it goes through the dependency property, so the zoom
        /// callback above runs and updates the shared ScaleTransform.
        /// </summary>
        public double ViewCanvasHorizontalZoom
        {
            set
            {
                this.SetValue(ViewCanvasHorizontalZoomProperty, value);
            }
        }
        public double ViewCanvasVerticalZoom
        {
            set
            {
                this.SetValue(ViewCanvasVerticalZoomProperty, value);
            }
        }
        public double HorizontalOffset
        {
            get => (double)GetValue(HorizontalOffsetProperty);
            set => SetValue(HorizontalOffsetProperty, value);
        }
        public double VerticalOffset
        {
            get => (double)GetValue(VerticalOffsetProperty);
            set => SetValue(VerticalOffsetProperty, value);
        }
        public double ViewportWidth
        {
            get => (double)GetValue(ViewportWidthProperty);
            set => SetValue(ViewportWidthProperty, value);
        }
        public double ViewportHeight
        {
            get => (double)GetValue(ViewportHeightProperty);
            set => SetValue(ViewportHeightProperty, value);
        }
        public Rect ContextMenuPlacementRectangle
        {
            set
            {
                this.SetValue(ContextMenuPlacementRectangleProperty, value);
            }
        }
        public EditModeME EditMode
        {
            get => (EditModeME)GetValue(EditModeProperty);
            set => SetValue(EditModeProperty, value);
        }
        /// <summary>
        /// A mode change swaps the interaction behaviors attached to this view through
        /// EditModePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode", typeof(EditModeME), typeof(PianorollView),
            new PropertyMetadata(EditModeME.Idle, (d, e) =>
            {
                (d as PianorollView).EditModePropertyChanged(e);
            }));
        public VSMAbsTick SongPosition
        {
            private get => (VSMAbsTick)GetValue(SongPositionProperty);
            set => SetValue(SongPositionProperty, value);
        }
        /// <summary>
        /// Shares MainViewModel's song position property with a default of -1 ticks; each change
        /// moves the playback guide line through MoveSongPosition.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(typeof(PianorollView),
            new PropertyMetadata((VSMAbsTick)(-1), (d, e) =>
            {
                (d as PianorollView).SongPositionPropertyChanged(e);
            }));

        /// <summary>
        /// Key number of the last guide sound played during a drag; UpdateDragObjectThumbnail
        /// compares against it, so a sound plays only when the dragged note moves onto another key.
        /// </summary>
        public int LastGuideSoundNumber { get; set; }

        // 描画のデフォルトサイズ
        private const double _minWidthToDisplayUIMeasure = 30.0;
        /// <summary>
        /// _minWidthToDisplayUIMeasure is the pixel width a bar, or a run of skipped narrow bars,
        /// must reach before the next measure element is drawn; quantize lines appear only when one
        /// quantize step is at least _minWidthToDisplayUIGrid pixels wide.
        /// </summary>
        private const double _minWidthToDisplayUIGrid = 7.0;
        /// <summary>
        /// Used as the lyric font size and as the divisor that narrows every note: a note w pixels
        /// long is drawn min(w / 10, 1) pixels narrower, so 40 px becomes 39 px and 5 px becomes
        /// 4.5 px.
        /// </summary>
        private const double _fontSizeLyric = 10;

        // ノートのドラッグ時の最短移動距離
        private const double _rangeNearFindNote = 5.0;
        /// <summary>
        /// Pixel tolerances for edge detection; FindObject uses _rangeNearFindNote, so a pointer
        /// less than 5 px from a note's left or right edge counts as an edge hit.
        /// </summary>
        private const double _rangeNearFindEmotionNote = 5.0;

        /// <summary>
        /// Shortest selected note, found by PrepareResizeNote. Both resize updates measure the
        /// MusicalEditorViewModel.MinNoteTick limit against it. It is null until PrepareResizeNote
        /// has run, and also when no note is selected.
        /// </summary>
        private UINote _noteResizeMinLengthNote;

        /// <summary>
        /// Lyric font range: the derived size is capped at _noteFontSizeMax, and lyrics and
        /// phonemes are shown only when it is strictly greater than _noteFontSizeMin.
        /// </summary>
        private double _noteFontSizeMin = 6.0;
        private double _noteFontSizeMax = 10.0;
        /// <summary>
        /// One instance is assigned to every layer canvas in the constructor, so a single ScaleX or
        /// ScaleY change zooms all layers together.
        /// </summary>
        private ScaleTransform _scaleTransform = new ScaleTransform(1.0, 1.0);
        /// <summary>
        /// Moves the guide line sideways; the line's geometry always stays at x = 0, and only this
        /// translation follows the song position.
        /// </summary>
        private TranslateTransform _songPosTranslate = new TranslateTransform(0.0, 0.0);
        private Path _pathSongPos = new Path();
        /// <summary>
        /// Ticks a dragged note's start may snap to, rebuilt by PrepareDragNote. The sorted set
        /// keeps them ascending and drops duplicates, which CalcNotePositionOffset relies on when
        /// it scans for the pair of snap points around the pointer.
        /// </summary>
        private SortedSet<int> _noteSnapPositionList = new SortedSet<int>();
        /// <summary>
        /// Snap ticks for a resize, built in ascending order by PrepareResizeNote; the left resize
        /// scans it forward and the right resize scans it backward.
        /// </summary>
        private List<int> _noteResizeSnapPositionList = new List<int>();
        /// <summary>
        /// _thickness, _pt, _pt1, _pt2, _abs1 and _abs2 are scratch values shared by many methods.
        /// InsertNoteRectangle rewrites only Left and Right of _thickness, so it depends on the Top
        /// that BeginInsertNoteRectangle left there; any call that writes _thickness between the
        /// two moves the preview to another row.
        /// </summary>
        private Thickness _thickness;
        private Point _pt;
        private Point _pt1;
        private Point _pt2;
        private VSMAbsTick _abs1;
        private VSMAbsTick _abs2;
        /// <summary>
        /// Brushes, pens and styles are resolved from resources once in OnPianorollViewLoaded and
        /// frozen when possible, so they are null until the view has loaded.
        /// </summary>
        private Brush _brushBackground;
        private Pen _beatLinePen;
        private Pen _measureLinePen;
        private Brush _brushNoteFrame;
        private Brush _brushNoteFill;
        private Brush _brushLyricFontWhenLetterMode;
        private Brush _brushLyricFontWhenPhoneticSymbolMode;
        private Brush _brushPhonemeFontWhenLetterMode;
        private Brush _brushPhonemeFontWhenPhoneticSymbolMode;
        private Brush _brushPitchCurve;
        private Brush _brushEmotionNoteFrame;
        private Brush _brushEmotionNoteFill;
        private Brush _brushRenderedWave;
        private Pen _penNoteFrame;
        private Pen _penPitchCurve;
        private Pen _penEmotionNoteFrame;
        private Pen _penRenderedWave;
        private Style _styleHolizontalLine;
        private Style _styleMeasureLine;
        private Style _styleGridLine;
        private Style _styleEmotionPitchCurve;
        private Style _styleEmotionRenderedWave;
        private Point[] _points = new Point[3];

        /// <summary>
        ///  Constructor.
        /// </summary>
        public PianorollView() : base()
        {
            // InitializeComponent must run first because it creates the named canvases used below.
            InitializeComponent();

            // Each layer that draws in song coordinates gets the shared transform; a new layer
            // canvas needs the same assignment to zoom with the others.
            xCanvasTempObject.RenderTransform = _scaleTransform;
            xCanvasThumbnail.RenderTransform = _scaleTransform;
            xCanvasOutsideActivePart.RenderTransform = _scaleTransform;
            xCanvasGuide.RenderTransform = _scaleTransform;
            xCanvasEmotionPhoneme.RenderTransform = _scaleTransform;
            xCanvasPitchCurve.RenderTransform = _scaleTransform;
            xCanvasEmotionRenderedWave.RenderTransform = _scaleTransform;
            xCanvasNote.RenderTransform = _scaleTransform;
            xCanvasBackgroundNote.RenderTransform = _scaleTransform;
            xCanvasBase.RenderTransform = _scaleTransform;

            // Binds the context menu's placement rectangle to this view's
            // ContextMenuPlacementRectangle, so the menu is placed against the visible area that
            // the offset and viewport callbacks maintain.
            Binding binding = new Binding("ContextMenuPlacementRectangle");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(xContextMenu, ContextMenu.PlacementRectangleProperty, binding);

            // Resource lookup and the view model subscriptions wait for Loaded, where resources
            // and the DataContext are read.
            this.Loaded += OnPianorollViewLoaded;
        }
        
        private void OnPianorollViewLoaded(object sender, RoutedEventArgs args)
        {
            // Prepares the song-position guide line once; DrawGuideCanvas later replaces its
            // geometry and adds it to the guide canvas, and _songPosTranslate moves it.
            _pathSongPos.Data = new LineGeometry();
            _pathSongPos.Style = this.FindResource("SongPositionStyle") as Style;
            _pathSongPos.RenderTransform = _songPosTranslate;
            _pathSongPos.Name = "SongPos";

            // Each brush is frozen when it can be, which makes it immutable and lets every note
            // element share it.
            _brushBackground = this.FindResource("PianorollBackgroundBrush") as Brush;
            if (_brushBackground.CanFreeze) { _brushBackground.Freeze(); }
            _brushNoteFrame = this.FindResource("NoteEmotionFrameBrush") as Brush;
            if (_brushNoteFrame.CanFreeze) { _brushNoteFrame.Freeze(); }
            _brushNoteFill = this.FindResource("NoteEmotionFillBrush") as Brush;
            if (_brushNoteFill.CanFreeze) { _brushNoteFill.Freeze(); }
            _brushLyricFontWhenLetterMode = this.FindResource("LyricWhenLetterModeBrush") as Brush;
            if (_brushLyricFontWhenLetterMode.CanFreeze) { _brushLyricFontWhenLetterMode.Freeze(); }
            _brushLyricFontWhenPhoneticSymbolMode = this.FindResource("LyricWhenPhoneticSymbolModeBrush") as Brush;
            if (_brushLyricFontWhenPhoneticSymbolMode.CanFreeze) { _brushLyricFontWhenPhoneticSymbolMode.Freeze(); }
            _brushPhonemeFontWhenLetterMode = this.FindResource("PhonemeWhenLetterModeBrush") as Brush;
            if (_brushPhonemeFontWhenLetterMode.CanFreeze) { _brushPhonemeFontWhenLetterMode.Freeze(); }
            _brushPhonemeFontWhenPhoneticSymbolMode = this.FindResource("PhonemeWhenPhoneticSymbolModeBrush") as Brush;
            if (_brushPhonemeFontWhenPhoneticSymbolMode.CanFreeze) { _brushPhonemeFontWhenPhoneticSymbolMode.Freeze(); }
            _brushPitchCurve = this.FindResource("PianorollPitchCurveBrush") as Brush;
            if (_brushPitchCurve.CanFreeze) { _brushPitchCurve.Freeze(); }
            _brushEmotionNoteFrame = this.FindResource("NoteEmotionFrameBrush") as Brush;
            if (_brushEmotionNoteFrame.CanFreeze) { _brushEmotionNoteFrame.Freeze(); }
            _brushEmotionNoteFill = this.FindResource("NoteEmotionFillBrush") as Brush;
            if (_brushEmotionNoteFill.CanFreeze) { _brushEmotionNoteFill.Freeze(); }
            _brushRenderedWave = this.FindResource("PianorollEmotionRenderedWaveBrush") as Brush;
            if (_brushRenderedWave.CanFreeze) { _brushRenderedWave.Freeze(); }
            _measureLinePen = new Pen(this.FindResource("MeasureLineBrush") as Brush, 1.0);
            if (_measureLinePen.CanFreeze) { _measureLinePen.Freeze(); }
            _beatLinePen = new Pen(this.FindResource("BeatLineBrush") as Brush, 1.0);
            if (_beatLinePen.CanFreeze) { _beatLinePen.Freeze(); }

            // The note and emotion frame pens are dashed 7 on and 7 off at half-pixel width, built
            // on the already frozen brushes and frozen themselves.
            _penNoteFrame = new Pen(_brushNoteFrame, 0.5);
            _penNoteFrame.DashStyle = new DashStyle(new double[] { 7.0, 7.0 }, 0.0);
            if (_penNoteFrame.CanFreeze) { _penNoteFrame.Freeze(); }
            _penPitchCurve = new Pen(_brushPitchCurve, 1.0);
            if (_penPitchCurve.CanFreeze) { _penPitchCurve.Freeze(); }
            _penEmotionNoteFrame = new Pen(_brushEmotionNoteFrame, 0.5);
            _penEmotionNoteFrame.DashStyle = new DashStyle(new double[] { 7.0, 7.0 }, 0.0);
            if (_penEmotionNoteFrame.CanFreeze) { _penEmotionNoteFrame.Freeze(); }
            _penRenderedWave = new Pen(_brushRenderedWave, 1.0);
            if (_penRenderedWave.CanFreeze) { _penRenderedWave.Freeze(); }

            _styleHolizontalLine = this.FindResource("PianorollHorizontalLineStyle") as Style;
            _styleMeasureLine = this.FindResource("MeasureLineStyle") as Style;
            _styleGridLine = this.FindResource("QuantizeGridLineStyle") as Style;
            _styleEmotionPitchCurve = this.FindResource("PianorollPitchCurveLineStyle") as Style;
            _styleEmotionRenderedWave = this.FindResource("PianorollEmotionRenderedWaveStyle") as Style;

            // Detaches itself, so the resource setup and the view model subscriptions run only
            // once even if the view is loaded again.
            Loaded -= OnPianorollViewLoaded;

            // The subscriptions tie this view to the DataContext present at first load; a
            // DataContext assigned later is not subscribed by the shown code.
            MusicalEditorViewModel vm = Convenient.CastWithNullCheck<MusicalEditorViewModel>(DataContext, "ViewModelが正しく設定されていない");
            vm.RendererCompleted += OnRendererCompleted;
            vm.UpdateViewEvent += UpdateView;
        }

        /// <summary>
        /// A size change only rebuilds the guide line geometry so its height follows the guide
        /// canvas; other layers are redrawn through UpdateView.
        /// </summary>
        private void OnPianorollViewSizeChanged(object sender, SizeChangedEventArgs args)
        {
            RedrawGuideCanvas();
        }
        
        /// <summary>
        /// Runs when rendering finishes for a part. Only the active part's rendered layers
        /// (waveform, pitch curve and phonemes) are rebuilt, because they are built from rendered
        /// score data; completion for any other part is ignored.
        /// </summary>
        public void OnRendererCompleted(RendererObserverCompleteEventArgs args)
        {
            MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
            if (vm?.ActivePart == null) { return; }

            if (args.MidiPart.Equals(vm.ActivePart))
            {
                DrawEmotionRenderdWaveCanvas(vm);
                DrawPitchCurveCanvas(vm);
                DrawEmotionPhonemeCanvas(vm);

                vm.UpdateViewport();
            }
        }

        /// <summary>
        /// Each time the menu opens, the check state of the first ThreeStateMenuItem in it is set
        /// from the view model's phonetic-symbol protection state; the break leaves any later
        /// ThreeStateMenuItem untouched.
        /// </summary>
        private void xContextMenu_Opened(object sender, RoutedEventArgs args)
        {
            ContextMenu context = sender as ContextMenu;
            if (null == context) { return; }

            MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
            if (null == vm) { return; }

            for (int i = 0; i < context.Items.Count; i++)
            {
                ThreeStateMenuItem item = context.Items[i] as ThreeStateMenuItem;
                if (null != item)
                {
                    item.CheckBoxState = vm.GetPhoneticSymbolProtectState();
                    break;
                }
            }
        }

        /// <summary>
        /// Kinds of object a pointer can hit. Note and Lyric come from FindObject; the remaining
        /// members name emotion parameters, which the emotion controller methods group by the
        /// feedback control they show.
        /// </summary>
        public enum HitObjectTypeEnum
        {
            None,
            Note,
            Lyric,
            PitchControl,
            Velocity,
            HmmWeightDuration,
            AttackHmmWeight,
            AttackDvqmSpeed,
            AttackDvqmTopFactor,
            ReleaseHmmWeight,
            ReleaseDvqmSpeed,
            ReleaseDvqmTopFactor,
            VibratoLength,
            Vibrato,
        }

        /// <summary>
        /// Kind of pad an emotion drag uses: none, the two-direction pad or the all-direction pad.
        /// </summary>
        public enum EmotionPadTypeEnum
        {
            None,
            Two,
            All,
        }

        /// <summary>
        /// Result of FindObject: the hit note, whether its body or its lyric was hit, and whether
        /// the pointer is near its left or right edge.
        /// </summary>
        public struct FindObjectArgs
        {
            public UINote TargetNote;
            public HitObjectTypeEnum HitObjectType;
            public bool IsEdgeLeft;
            public bool IsEdgeRight;

            public FindObjectArgs(UINote uiNote, HitObjectTypeEnum type, bool isEdgeLeft, bool isEdgeRight)
            {
                TargetNote = uiNote;
                HitObjectType = type;
                IsEdgeLeft = isEdgeLeft;
                IsEdgeRight = isEdgeRight;
            }
        }

        /// <summary>
        /// Result of an emotion hit test. LeftPos and RightPos bound the hit region in view pixels;
        /// FindEmotionObject starts from None with NaN bounds.
        /// </summary>
        public struct FindEmotionObjectArgs
        {
            public UIEmotionNote TargetNote;
            public HitObjectTypeEnum HitObjectType;
            public double LeftPos;
            public double RightPos;
            public bool CanResize;

            public FindEmotionObjectArgs(UIEmotionNote uiEmotionNote, HitObjectTypeEnum type, double leftPos, double rightPos, bool canResize)
            {
                TargetNote = uiEmotionNote;
                HitObjectType = type;
                LeftPos = leftPos;
                RightPos = rightPos;
                CanResize = canResize;
            }
        }

        /// <summary>
        /// Values captured when an emotion drag starts: the start coordinates, the bounds the
        /// pointer is clamped to, the pad type, and the logical values the pads start from.
        /// </summary>
        public struct EmotionDragArgs
        {
            public double StartPos;
            public double StartY;
            public bool AutoScroll;
            public double MinX;
            public double MaxX;
            public double MinY;
            public double MaxY;
            public EmotionPadTypeEnum PadType;
            public double LogicalX;
            public double LogicalY;

            public EmotionDragArgs(double startPos, double startY, bool autoScroll, double minX, double maxX, double minY, double maxY, EmotionPadTypeEnum padType, double logicalX, double logicalY)
            {
                StartPos = startPos;
                StartY = startY;
                AutoScroll = autoScroll;
                MinX = minX;
                MaxX = maxX;
                MinY = minY;
                MaxY = maxY;
                PadType = padType;
                LogicalX = logicalX;
                LogicalY = logicalY;
            }
        }

        /// <summary>
        /// Hit-tests in two passes over the note canvas, first against note bodies and then against
        /// lyrics, so a body hit always wins over a lyric hit. Both passes walk the children from
        /// last to first, so the element added last wins where elements overlap. Without a
        /// MusicalEditorViewModel the None result is returned.
        /// </summary>
        public FindObjectArgs FindObject(Point pt, bool isCheckEdge = false)
        {
            FindObjectArgs findArgs = new FindObjectArgs(null, HitObjectTypeEnum.None, false, false);

            MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
            if (null == vm) { return findArgs; }

            for (int i = xCanvasNote.Children.Count - 1; 0 <= i; i--)
            {
                UINote uiNote = xCanvasNote.Children[i] as UINote;
                if (null != uiNote?.Note)
                {
                    if (uiNote.IsHitNote(vm, pt, this.ActualHeight))
                    {
                        findArgs.TargetNote = uiNote;
                        findArgs.HitObjectType = HitObjectTypeEnum.Note;
                        break;
                    }
                }
            }
            if (null == findArgs.TargetNote)
            {
                for (int i = xCanvasNote.Children.Count - 1; 0 <= i; i--)
                {
                    UINote uiNote = xCanvasNote.Children[i] as UINote;
                    if (null != uiNote?.Note)
                    {
                        if (uiNote.IsHitLyric(vm, pt, this.ActualHeight))
                        {
                            findArgs.TargetNote = uiNote;
                            findArgs.HitObjectType = HitObjectTypeEnum.Lyric;
                            break;
                        }
                    }
                }
            }

            // 右端・左端の判定
            if (null != findArgs.TargetNote && findArgs.HitObjectType == HitObjectTypeEnum.Note)
            {
                if (isCheckEdge)
                {
                    // The difference between the note's screen origin and this view's screen
                    // origin gives the note's left edge inside this view; it is multiplied by
                    // App.DpiScaleFactor.X before being compared with pt.X.
                    _pt1.X = 0.0;
                    _pt1.Y = 0.0;
                    _pt2.X = 0.0;
                    _pt2.Y = 0.0;
                    Point noteScreenPos = (Point)(findArgs.TargetNote.PointToScreen(_pt1) - PointToScreen(_pt2));
                    double noteScreenPosX = noteScreenPos.X * App.DpiScaleFactor.X;

                    // Left and right are tested independently, so a note narrower than twice the
                    // tolerance can report both edges: for a note 8 px wide, a pointer 4 px in
                    // from the left is within 5 px of both edges.
                    if (Math.Abs(pt.X - noteScreenPosX) < _rangeNearFindNote)
                    {
                        findArgs.IsEdgeLeft = true;
                    }
                    if (Math.Abs(pt.X - (noteScreenPosX + findArgs.TargetNote.ActualWidth)) < _rangeNearFindNote)
                    {
                        findArgs.IsEdgeRight = true;
                    }
                }
            }

            return findArgs;
        }

        /// <summary>
        /// Scans emotion notes from first to last and stops at the first whose IsHit returns a
        /// note. Each IsHit result overwrites findArgs, so when nothing hits, the caller gets the
        /// last IsHit result; with no emotion notes on the canvas it gets the None args with NaN
        /// bounds.
        /// </summary>
        public FindEmotionObjectArgs FindEmotionObject(Point pt)
        {
            FindEmotionObjectArgs findArgs = new FindEmotionObjectArgs(null, HitObjectTypeEnum.None, double.NaN, double.NaN, false);

            for (int index = 0; index < xCanvasNote.Children.Count; index++)
            {
                UIEmotionNote uiEmotionNote = xCanvasNote.Children[index] as UIEmotionNote;
                if (null != uiEmotionNote?.Note)
                {
                    findArgs = uiEmotionNote.IsHit(pt);
                    if (null != findArgs.TargetNote)
                    {
                        break;
                    }
                }
            }

            return findArgs;
        }

        /// <summary>
        /// Starts a zero-size selection rectangle at pt; UpdateRectangleSelection grows it and
        /// EndRectangleSelection hides it again.
        /// </summary>
        public void BeginRectangleSelection(Point pt)
        {
            _thickness.Left = pt.X;
            _thickness.Top = pt.Y;
            _thickness.Right = 0.0;
            _thickness.Bottom = 0.0;

            xDragRectangle.Margin = _thickness;
            xDragRectangle.Width = 0.0;
            xDragRectangle.Height = 0.0;
            xDragRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps the rectangle's margin at its top-left corner with a positive size, whichever way
        /// the pointer moved from ptStart. Example: ptStart (100, 50) and pt (60, 80) take the
        /// second branch, giving left 60, top 50, width 40 and height 30. Nothing happens unless
        /// BeginRectangleSelection made the rectangle visible.
        /// </summary>
        public void UpdateRectangleSelection(Point pt, Point ptStart)
        {
            if (xDragRectangle.Visibility == Visibility.Visible)
            {
                if ((0.0 <= pt.X - ptStart.X) && (0.0 <= pt.Y - ptStart.Y))
                {
                    _thickness.Left = ptStart.X;
                    _thickness.Top = ptStart.Y;
                    _thickness.Right = 0.0;
                    _thickness.Bottom = 0.0;

                    xDragRectangle.Margin = _thickness;
                    xDragRectangle.Width = pt.X - ptStart.X;
                    xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if ((pt.X - ptStart.X < 0.0) && (0.0 <= pt.Y - ptStart.Y))
                {
                    _thickness.Left = pt.X;
                    _thickness.Top = ptStart.Y;
                    _thickness.Right = 0.0;
                    _thickness.Bottom = 0.0;

                    xDragRectangle.Margin = _thickness;
                    xDragRectangle.Width = ptStart.X - pt.X;
                    xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if ((0.0 <= pt.X - ptStart.X) && (pt.Y - ptStart.Y < 0.0))
                {
                    _thickness.Left = ptStart.X;
                    _thickness.Top = pt.Y;
                    _thickness.Right = 0.0;
                    _thickness.Bottom = 0.0;

                    xDragRectangle.Margin = _thickness;
                    xDragRectangle.Width = pt.X - ptStart.X;
                    xDragRectangle.Height = ptStart.Y - pt.Y;
                }
                else
                {
                    _thickness.Left = pt.X;
                    _thickness.Top = pt.Y;
                    _thickness.Right = 0.0;
                    _thickness.Bottom = 0.0;

                    xDragRectangle.Margin = _thickness;
                    xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
                    xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
                }
            }
        }

        public void EndRectangleSelection()
        {
            xDragRectangle.Width = 0.0;
            xDragRectangle.Height = 0.0;
            xDragRectangle.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the insert-note preview one quantize step wide on the key row under pt, starting
        /// at startTick and filled with the track's overlay brush.
        /// </summary>
        public void BeginInsertNoteRectangle(WIVSMTrack track, Point pt, int startTick)
        {
            MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
            if (null == vm) { return; }

            int num = vm.GetNoteNumber(this.ActualHeight, pt);
            _thickness.Left = vm.CalcTickToViewPosition(startTick);
            // Rows are counted up from the bottom: row num spans one key height starting at
            // ActualHeight - OneKeyHeight * (num + 1). Example: ActualHeight 1000, OneKeyHeight 10
            // and num 5 give top 940.
            _thickness.Top = this.ActualHeight - vm.OneKeyHeight * (num + 1);
            _thickness.Right = 0.0;
            _thickness.Bottom = _thickness.Top + vm.OneKeyHeight;

            xInsertNoteRectangle.Fill = track.GetOverlayFillBrush();
            xInsertNoteRectangle.Margin = _thickness;
            xInsertNoteRectangle.Width = vm.WidthPerQuantize;
            xInsertNoteRectangle.Height = vm.OneKeyHeight;
            xInsertNoteRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Extends the preview while dragging; only the horizontal margins are rewritten, so the
        /// row's Top still comes from BeginInsertNoteRectangle.
        /// </summary>
        public void InsertNoteRectangle(Point pt, int startTick)
        {
            if (xInsertNoteRectangle.Visibility == Visibility.Visible)
            {
                MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
                if (null == vm) { return; }

                _thickness.Left = vm.CalcTickToViewPosition(startTick);
                _thickness.Right = 0.0;
                xInsertNoteRectangle.Margin = _thickness;

                if (_thickness.Left <= pt.X)
                {
                    // The width runs from the note start to one quantize step past the pointer's
                    // tick, so the preview always covers the cell under the pointer, and it is
                    // kept at 1 px or more. Example: left 100, pointer tick mapping to 160 px,
                    // WidthPerQuantize 20 gives width 80. Dragging left of the start resets the
                    // width to one step rather than extending backwards.
                    double width = (vm.CalcViewPositionToTick(pt.X, false) * vm.WidthPerTick) - _thickness.Left + vm.WidthPerQuantize;
                    if (width < 1) { width = 1; }
                    xInsertNoteRectangle.Width = width;
                }
                else
                {
                    xInsertNoteRectangle.Width = vm.WidthPerQuantize;
                }
            }
        }

        public void EndInsertNoteRectangle()
        {
            xInsertNoteRectangle.Width = 0.0;
            xInsertNoteRectangle.Height = 0.0;
            xInsertNoteRectangle.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds the tick set that CalcNotePositionOffset snaps a dragged note's start to, and
        /// must run before the drag updates. With quantize off the set stays empty. Otherwise it
        /// holds the plain quantize grid from tick 0, a grid aligned to the dragged note's own
        /// start, and the start and end of each unselected note in the active part. Those starts
        /// and ends are also added shifted back by the dragged note's duration, so the dragged
        /// note's end can land on them.
        /// </summary>
        public void PrepareDragNote(Point pt, UINote targetNote)
        {
            _noteSnapPositionList.Clear();

            TrackEditorViewModel trackEditorVM = ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
            MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
            if (null == trackEditorVM || null == vm) { return; }

            if (vm.Quantize != QuantizeTypeEnum.Off)
            {
                // Example with TickPerQuantize 120 and the dragged note starting at 130: this loop
                // adds 0, 120, 240 and so on, and the next two add 130 and 10, then 250, 370 and
                // so on up to the song end.
                for (int tick = 0; tick <= trackEditorVM.SongEnd.Tick; tick += vm.TickPerQuantize)
                {
                    _noteSnapPositionList.Add(tick);
                }

                for (int tick = targetNote.Note.AbsPosition.Tick; 0 <= tick; tick -= vm.TickPerQuantize)
                {
                    _noteSnapPositionList.Add(tick);
                }
                for (int tick = targetNote.Note.AbsPosition.Tick + vm.TickPerQuantize; tick <= trackEditorVM.SongEnd.Tick; tick += vm.TickPerQuantize)
                {
                    _noteSnapPositionList.Add(tick);
                }

                // Example: an unselected note spanning 480 to 960 and a dragged note 240 ticks
                // long add 480, 960, 240 and 720; a start at 240 or 720 puts the dragged note's
                // end on 480 or 960.
                WIVSMMidiPart part = vm.ActivePart;
                if (0 < part.NumNotes)
                {
                    for (WIVSMNote note = part.GetNote(0); null != note; note = note.Next)
                    {
                        if (!note.IsSelected)
                        {
                            _noteSnapPositionList.Add(note.AbsPosition.Tick);
                            _noteSnapPositionList.Add(note.AbsEnd.Tick);

                            _noteSnapPositionList.Add(note.AbsPosition.Tick - targetNote.Note.Duration.Tick);
                            _noteSnapPositionList.Add(note.AbsEnd.Tick - targetNote.Note.Duration.Tick);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prepares a left or right resize. With quantize on, it fills the snap list with the plain
        /// grid from 0, up to the target's end minus MinNoteTick for a left resize or up to the
        /// song end for a right resize. It then records the shortest selected note among the note
        /// canvas's virtual children. A right resize that cannot find the track editor view model
        /// returns before that search.
        /// </summary>
        public void PrepareResizeNote(bool isLeft, Point pt, UINote targetNote)
        {
            _noteResizeSnapPositionList.Clear();

            MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
            if (null == vm) { return; }

            if (vm.Quantize != QuantizeTypeEnum.Off)
            {
                if (isLeft)
                {
                    int end = targetNote.Note.AbsEnd.Tick - MusicalEditorViewModel.MinNoteTick;
                    for (int tick = 0; tick <= end; tick += vm.TickPerQuantize)
                    {
                        _noteResizeSnapPositionList.Add(tick);
                    }
                }
                else
                {
                    TrackEditorViewModel trackEditorVM = ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                    if (null == trackEditorVM) { return; }

                    for (int tick = 0; tick <= trackEditorVM.SongEnd.Tick; tick += vm.TickPerQuantize)
                    {
                        _noteResizeSnapPositionList.Add(tick);
                    }
                }
            }

            _noteResizeMinLengthNote = null;
            foreach (UIControl control in xCanvasNote.VirtualChildren)
            {
                UINote uiNote = control as UINote;
                if (null != uiNote?.Note && uiNote.Note.IsSelected)
                {
                    if (null == _noteResizeMinLengthNote)
                    {
                        _noteResizeMinLengthNote = uiNote;
                    }
                    else if (uiNote.Length < _noteResizeMinLengthNote.Length)
                    {
                        _noteResizeMinLengthNote = uiNote;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a drag from ptStart to pt into a tick offset and a key offset for the dragged
        /// notes. The target's start is moved by the pointer's horizontal travel, converted to a
        /// tick and clamped at 0 and at the song end. The result is then snapped through
        /// _noteSnapPositionList unless quantize is off. Both ref values stay unchanged if the
        /// track editor view model cannot be found.
        /// </summary>
        public void CalcNotePositionOffset(MusicalEditorViewModel vm, Point pt, Point ptStart, UINote targetNote, ref int offsetX, ref int offsetY)
        {
            TrackEditorViewModel trackEditorVM = ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
            if (null == trackEditorVM) { return; }

            pt.X = vm.CalcTickToViewPosition(targetNote.Note.AbsPosition.Tick) + (pt.X - ptStart.X);
            int newTick = vm.CalcViewPositionToTick(pt.X, true);
            if (newTick < 0) { newTick = 0; } // 始まり位置をチェック

            int newTickSnap = 0;
            if (trackEditorVM.SongEnd.Tick < newTick)
            {
                // 終わり位置をチェック
                newTickSnap = trackEditorVM.SongEnd.Tick;
            }
            else if (vm.Quantize == QuantizeTypeEnum.Off)
            {
                newTickSnap = newTick;
            }
            else
            {
                int tickMin = 0;
                int tickMax = 0;
                // The snap set is sorted. tickMin ends as the last snap point at or before
                // newTick, and tickMax as the first after it, or tickMin when none exists.
                foreach (int tick in _noteSnapPositionList)
                {
                    if (tick <= newTick)
                    {
                        tickMin = tick;
                    }
                    if (newTick < tick)
                    {
                        tickMax = tick;
                        break;
                    }
                }
                // When no snap point lies after newTick, tickMax is still 0; raising it to tickMin
                // makes the half-gap zero, so newTick snaps down to tickMin.
                if (tickMax < tickMin) { tickMax = tickMin; }
                // Adding half the gap and then taking the last snap at or below rounds to the
                // nearer snap, with ties going up. Example: snaps 0, 120, 240 and newTick 70 give
                // tickMin 0 and tickMax 120; newTick becomes 130, is held to 120 and snaps to 120.
                // A newTick of 50 becomes 110 and snaps to 0.
                newTick += (tickMax - tickMin) / 2;
                if (tickMax < newTick) { newTick = tickMax; }

                foreach (int tick in _noteSnapPositionList)
                {
                    if (tick <= newTick)
                    {
                        newTickSnap = tick;
                    }
                    if (newTick < tick)
                    {
                        break;
                    }
                }
            }

            // The offset is relative to the target note; the check below uses the thumbnail at
            // index 0 of xCanvasThumbnail to keep that thumbnail from moving before tick 0.
            offsetX = newTickSnap - targetNote.Note.AbsPosition.Tick;

            // 始まり位置をチェック
            UIThumbNote uiThumbNote = xCanvasThumbnail.Children[0] as UIThumbNote;
            if (uiThumbNote.Note.AbsPosition.Tick + offsetX < 0)
            {
                // Example: that thumbnail at tick 60 and offsetX -100 give 60 - 100 = -40, so
                // offsetX becomes -60 and the thumbnail stops at tick 0.
                offsetX -= uiThumbNote.Note.AbsPosition.Tick + offsetX;
            }

            // ドラッグしたオブジェクトのピッチを補正
            int numOld = vm.GetNoteNumber((this.ActualHeight), ptStart);
            int num = vm.GetNoteNumber((this.ActualHeight), pt);
            offsetY = (num - numOld);
        }

        /// <summary>
        /// Applies the offsets from CalcNotePositionOffset to every drag thumbnail, measured from
        /// each thumbnail's original time and key, so repeated updates do not add up. Keys are held
        /// between 0 and 127.
        /// </summary>
        public void UpdateDragObjectThumbnail(Point pt, Point ptStart, UINote targetNote)
        {
            MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
            if (null == vm) { return; }

            int offsetX = 0;
            int offsetY = 0;
            CalcNotePositionOffset(vm, pt, ptStart, targetNote, ref offsetX, ref offsetY);

            // ガイド音を出す
            int num = targetNote.Note.NoteNumber + offsetY;
            // A guide sound plays only when the dragged note's resulting key differs from the last
            // one played, not on every mouse move.
            if (LastGuideSoundNumber != num)
            {
                App.AudioEngine?.NoteGuideAudio(vm.ActivePart, num, targetNote.Note.Phonemes);
                LastGuideSoundNumber = num;
            }

            foreach (object control in xCanvasThumbnail.Children)
            {
                UIThumbNote uiThumbNote = control as UIThumbNote;
                if (null != uiThumbNote)
                {
                    // 移動を適用
                    uiThumbNote.Time = uiThumbNote.OriginalTime + offsetX;

                    // ピッチの移動を適用
                    if (offsetY == 0)
                    {
                        uiThumbNote.Number = uiThumbNote.OriginalNumber;
                    }
                    else
                    {
                        uiThumbNote.Number = uiThumbNote.OriginalNumber + offsetY;
                        if (uiThumbNote.Number < 0)
                        {
                            uiThumbNote.Number = 0;
                        }
                        else if (127 < uiThumbNote.Number)
                        {
                            uiThumbNote.Number = 127;
                        }
                    }

                    // 描画を更新
                    uiThumbNote.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Moves the left edge of every thumbnail by one tick offset, so each start moves while its
        /// end stays fixed. The offset is limited so the shortest selected note from
        /// PrepareResizeNote stays at least MinNoteTick long.
        /// </summary>
        public void UpdateResizeLeftObjectThumbnail(Point pt, Point ptStart, UINote targetNote)
        {
            MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
            if (null == vm) { return; }

            int newTick = vm.CalcViewPositionToTick(pt.X, true);
            if (newTick < 0) { newTick = 0; } // 始まり位置をチェック

            int newTickSnap = 0;
            if (vm.Quantize == QuantizeTypeEnum.Off)
            {
                // Example, taking MinNoteTick as 30: shortest note 240 ticks, target start 0 and
                // pointer tick 230 give length 10, which is below the minimum, so newTickSnap =
                // 230 + 10 - 30 = 210 and the shortest note keeps exactly 30 ticks.
                int length = _noteResizeMinLengthNote.Length - (newTick - targetNote.Note.AbsPosition.Tick);
                if (length < MusicalEditorViewModel.MinNoteTick)
                {
                    // 最短キーの長さの位置で止まるようにさせる
                    newTickSnap = newTick + length - MusicalEditorViewModel.MinNoteTick;
                }
                else
                {
                    newTickSnap = newTick;
                }
            }
            else
            {
                // Walks the ascending snap list and keeps the last tick at or below the pointer.
                // It stops early at the first tick that would leave the shortest note shorter than
                // MinNoteTick; newTickSnap stays 0 if no tick qualifies.
                foreach (int tick in _noteResizeSnapPositionList)
                {
                    if (_noteResizeMinLengthNote.Length - (tick - targetNote.Note.AbsPosition.Tick) < MusicalEditorViewModel.MinNoteTick)
                    {
                        break;
                    }

                    if (tick <= newTick)
                    {
                        newTickSnap = tick;
                    }
                    if (newTick < tick)
                    {
                        break;
                    }
                }
            }

            int offsetX = newTickSnap - targetNote.Note.AbsPosition.Tick;

            // 始まり位置をチェック
            UIThumbNote targetThumbnail = xCanvasThumbnail.Children[0] as UIThumbNote;
            // Same guard as in CalcNotePositionOffset: the thumbnail at index 0 is kept from
            // starting before tick 0.
            if (targetThumbnail.Note.AbsPosition.Tick + offsetX < 0)
            {
                offsetX -= targetThumbnail.Note.AbsPosition.Tick + offsetX;
            }

            foreach (object control in xCanvasThumbnail.Children)
            {
                UIThumbNote uiThumbNote = control as UIThumbNote;
                if (null != uiThumbNote)
                {
                    uiThumbNote.Time = uiThumbNote.OriginalTime + offsetX;
                    uiThumbNote.Length = uiThumbNote.OriginalLength - offsetX;

                    uiThumbNote.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Moves the right end of every thumbnail by one tick offset measured from the target's
        /// end, while starts stay fixed; the shortest selected note is kept at least MinNoteTick
        /// long.
        /// </summary>
        public void UpdateResizeRightObjectThumbnail(Point pt, Point ptStart, UINote targetNote)
        {
            MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
            if (null == vm) { return; }

            int newTick = vm.CalcViewPositionToTick(pt.X, true);
            if (newTick < 0) { newTick = 0; } // 終わり位置をチェック

            int newTickSnap = 0;
            if (vm.Quantize == QuantizeTypeEnum.Off)
            {
                // Example, taking MinNoteTick as 30: shortest note 240, target end 480 and pointer
                // tick 230 give length -10, so newTickSnap = 230 - (-10 - 30) = 270; the offset of
                // -210 leaves the shortest note at 30 ticks.
                int length = _noteResizeMinLengthNote.Length + (newTick - targetNote.Note.AbsEnd.Tick);
                if (length < MusicalEditorViewModel.MinNoteTick)
                {
                    // 最短キーの長さの位置で止まるようにさせる
                    newTickSnap = newTick - (length - MusicalEditorViewModel.MinNoteTick);
                }
                else
                {
                    newTickSnap = newTick;
                }
            }
            else
            {
                // Scans the ascending list from its end. Each tick that still keeps the shortest
                // note long enough becomes the candidate, and the scan stops at the first one at
                // or below the pointer. When every tick at or below the pointer is too short, the
                // result is the smallest tick above it that still fits.
                for (int index = _noteResizeSnapPositionList.Count - 1; 0 <= index; index--)
                {
                    int tick = _noteResizeSnapPositionList[index];
                    if (_noteResizeMinLengthNote.Length + (tick - targetNote.Note.AbsEnd.Tick) < MusicalEditorViewModel.MinNoteTick)
                    {
                        break;
                    }

                    newTickSnap = tick;
                    if (tick <= newTick)
                    {
                        break;
                    }
                }
            }

            int offsetX = newTickSnap - targetNote.Note.AbsEnd.Tick;
            foreach (object control in xCanvasThumbnail.Children)
            {
                UIThumbNote uiThumbNote = control as UIThumbNote;
                if (null != uiThumbNote)
                {
                    uiThumbNote.Length = uiThumbNote.OriginalLength + offsetX;
                    uiThumbNote.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Shows the divide marker at the pointer's tick on the key row under the pointer. The
        /// marker appears only when a note is hit and the tick lies strictly inside that note;
        /// otherwise it is collapsed. Example: for a note spanning 480 to 960, tick 480 collapses
        /// the marker and tick 600 shows it at 600 * WidthPerTick.
        /// </summary>
        public void UpdateSplitObjectThumbnail(Point pt, WIVSMNote targetNote, bool hitNote)
        {
            if (null == targetNote)
            {
                xDivideNoteRectangle.Visibility = Visibility.Collapsed;
                return;
            }

            if (hitNote)
            {
                MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
                if (null == vm) { return; }

                xDivideNoteRectangle.Height = vm.OneKeyHeight;

                // ドロップ位置を見てノートを分割する
                double newTick = vm.CalcViewPositionToTick(pt.X, false);
                if (targetNote.AbsPosition.Tick < newTick && newTick < targetNote.AbsEnd.Tick)
                {
                    newTick *= vm.WidthPerTick;

                    int number = vm.GetNoteNumber(this.ActualHeight, pt);
                    // The marker's top is truncated to whole pixels, unlike the other rectangles,
                    // which keep fractional margins.
                    int top = (int)(this.ActualHeight - (vm.OneKeyHeight * (number + 1)));

                    _thickness.Left = newTick;
                    _thickness.Top = top;
                    _thickness.Right = 0.0;
                    _thickness.Bottom = 0.0;
                    xDivideNoteRectangle.Margin = _thickness;
                    xDivideNoteRectangle.Visibility = Visibility.Visible;
                }
                else
                {
                    xDivideNoteRectangle.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                xDivideNoteRectangle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Outlines the hit emotion note's columns over the full note-canvas height, from LeftPos
        /// to RightPos; on a None result it hides and zeroes the outline if it was shown.
        /// </summary>
        public void UpdateEmotionHitRectangle(FindEmotionObjectArgs args)
        {
            if (args.HitObjectType != HitObjectTypeEnum.None)
            {
                if (xEmotionHitRectangle.Visibility != Visibility.Visible)
                {
                    xEmotionHitRectangle.Visibility = Visibility.Visible;
                }
                _thickness.Left = args.LeftPos;
                _thickness.Top = 0.0;
                _thickness.Right = 0.0;
                _thickness.Bottom = 0.0;

                xEmotionHitRectangle.Margin = _thickness;
                xEmotionHitRectangle.Width = args.RightPos - args.LeftPos;
                xEmotionHitRectangle.Height = xCanvasNote.ActualHeight;
            }
            else
            {
                if (xEmotionHitRectangle.Visibility == Visibility.Visible)
                {
                    xEmotionHitRectangle.Visibility = Visibility.Hidden;
                    _thickness.Left = 0.0;
                    _thickness.Top = 0.0;
                    _thickness.Right = 0.0;
                    _thickness.Bottom = 0.0;

                    xEmotionHitRectangle.Margin = _thickness;
                    xEmotionHitRectangle.Width = 0.0;
                    xEmotionHitRectangle.Height = 0.0;
                }
            }
        }

        /// <summary>
        /// The same hide step as the None branch above; EditModePropertyChanged calls it when the
        /// mode changes.
        /// </summary>
        public void HideEmotionHitRectangle()
        {
            if (xEmotionHitRectangle.Visibility == Visibility.Visible)
            {
                xEmotionHitRectangle.Visibility = Visibility.Hidden;
                _thickness.Left = 0.0;
                _thickness.Top = 0.0;
                _thickness.Right = 0.0;
                _thickness.Bottom = 0.0;

                xEmotionHitRectangle.Margin = _thickness;
                xEmotionHitRectangle.Width = 0.0;
                xEmotionHitRectangle.Height = 0.0;
            }
        }

        /// <summary>
        /// Shows the drag feedback for an emotion parameter, starting at pt. Velocity,
        /// HmmWeightDuration, AttackDvqmSpeed, ReleaseDvqmSpeed and VibratoLength use the resize
        /// rectangle. The attack and release weight and top-factor types use the two-direction pad,
        /// Vibrato uses the all-direction pad, and other types show nothing.
        /// </summary>
        public void BeginEmotionController(HitObjectTypeEnum type, Point pt, EmotionDragArgs dragArgs)
        {
            _thickness.Left = pt.X;
            _thickness.Top = pt.Y;
            _thickness.Right = 0.0;
            _thickness.Bottom = 0.0;

            switch (type)
            {
                case HitObjectTypeEnum.Velocity:
                case HitObjectTypeEnum.HmmWeightDuration:
                case HitObjectTypeEnum.AttackDvqmSpeed:
                case HitObjectTypeEnum.ReleaseDvqmSpeed:
                case HitObjectTypeEnum.VibratoLength:
                    xEmotionResizeRectangle.Margin = _thickness;
                    xEmotionResizeRectangle.Visibility = Visibility.Visible;
                    break;

                case HitObjectTypeEnum.AttackHmmWeight:
                case HitObjectTypeEnum.AttackDvqmTopFactor:
                case HitObjectTypeEnum.ReleaseHmmWeight:
                case HitObjectTypeEnum.ReleaseDvqmTopFactor:
                    // The pad first gets its logical range and is placed at pt; _thickness is then
                    // reused with Left 0 and Top at LogicalY to place the controller inside it.
                    xTwoDirectionPad.SetLogicalRange((int)dragArgs.MinY, (int)dragArgs.MaxY);
                    xTwoDirectionPad.SetBeginMargin(_thickness, dragArgs.LogicalY);

                    _thickness.Left = 0.0;
                    _thickness.Top = dragArgs.LogicalY;

                    xTwoDirectionPad.SetBeginControllerMargin(_thickness);
                    xTwoDirectionPad.Visibility = Visibility.Visible;
                    break;

                case HitObjectTypeEnum.Vibrato:
                    // The all-direction pad takes a range on both axes, and its controller starts
                    // at (LogicalX, LogicalY).
                    xAllDirectionPad.SetLogicalRange((int)dragArgs.MinX, (int)dragArgs.MaxX, (int)dragArgs.MinY, (int)dragArgs.MaxY);
                    xAllDirectionPad.SetBeginMargin(_thickness, dragArgs.LogicalX, dragArgs.LogicalY);

                    _thickness.Left = dragArgs.LogicalX;
                    _thickness.Top = dragArgs.LogicalY;

                    xAllDirectionPad.SetBeginControllerMargin(_thickness);
                    xAllDirectionPad.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Velocity, ReleaseDvqmSpeed and VibratoLength move the rectangle's left edge with the
        /// pointer while the right edge stays at RightPos. HmmWeightDuration and AttackDvqmSpeed
        /// move the right edge while the left stays at LeftPos. The moving edge is held between
        /// MinX and MaxX; for example MinX 100, MaxX 300, RightPos 320 and pointer 80 give left 100
        /// and width 220.
        /// </summary>
        public void UpdateEmotionController(HitObjectTypeEnum type, Point pt, FindEmotionObjectArgs findArgs, EmotionDragArgs dragArgs)
        {
            switch (type)
            {
                case HitObjectTypeEnum.Velocity:
                case HitObjectTypeEnum.ReleaseDvqmSpeed:
                case HitObjectTypeEnum.VibratoLength:
                    {
                        double left = pt.X;
                        if (left < dragArgs.MinX)
                        {
                            left = dragArgs.MinX;
                        }
                        if (dragArgs.MaxX < left)
                        {
                            left = dragArgs.MaxX;
                        }
                        _thickness.Left = left;
                        _thickness.Top = 0.0;
                        _thickness.Right = 0.0;
                        _thickness.Bottom = 0.0;
                        xEmotionResizeRectangle.Margin = _thickness;
                        xEmotionResizeRectangle.Width = findArgs.RightPos - left;
                        xEmotionResizeRectangle.Height = ActualHeight;
                        break;
                    }
                case HitObjectTypeEnum.HmmWeightDuration:
                case HitObjectTypeEnum.AttackDvqmSpeed:
                    {
                        double right = pt.X;
                        if (right < (dragArgs.MinX))
                        {
                            right = dragArgs.MinX;
                        }
                        if (dragArgs.MaxX < right)
                        {
                            right = dragArgs.MaxX;
                        }
                        _thickness.Left = findArgs.LeftPos;
                        _thickness.Top = 0.0;
                        _thickness.Right = 0.0;
                        _thickness.Bottom = 0.0;
                        xEmotionResizeRectangle.Margin = _thickness;
                        xEmotionResizeRectangle.Width = right - findArgs.LeftPos;
                        xEmotionResizeRectangle.Height = ActualHeight;
                        break;
                    }
                case HitObjectTypeEnum.AttackHmmWeight:
                case HitObjectTypeEnum.AttackDvqmTopFactor:
                case HitObjectTypeEnum.ReleaseHmmWeight:
                case HitObjectTypeEnum.ReleaseDvqmTopFactor:
                    // Pads move only their controller: the two-direction pad follows pt.Y alone,
                    // and the all-direction pad follows both coordinates.
                    _thickness.Left = 0.0;
                    _thickness.Top = pt.Y;
                    _thickness.Right = 0.0;
                    _thickness.Bottom = 0.0;

                    xTwoDirectionPad.SetDragControllerMargin(_thickness);
                    break;

                case HitObjectTypeEnum.Vibrato:
                    _thickness.Left = pt.X;
                    _thickness.Top = pt.Y;
                    _thickness.Right = 0.0;
                    _thickness.Bottom = 0.0;

                    xAllDirectionPad.SetDragControllerMargin(_thickness);
                    break;
            }
        }

        /// <summary>
        /// Hides whichever feedback BeginEmotionController showed, so the caller must pass the same
        /// type it began with.
        /// </summary>
        public void EndEmotionController(HitObjectTypeEnum type)
        {
            switch (type)
            {
                case HitObjectTypeEnum.Velocity:
                case HitObjectTypeEnum.HmmWeightDuration:
                case HitObjectTypeEnum.AttackDvqmSpeed:
                case HitObjectTypeEnum.ReleaseDvqmSpeed:
                case HitObjectTypeEnum.VibratoLength:
                    {
                        xEmotionResizeRectangle.Width = 0.0;
                        xEmotionResizeRectangle.Height = 0.0;
                        xEmotionResizeRectangle.Visibility = Visibility.Hidden;
                        break;
                    }
                case HitObjectTypeEnum.AttackHmmWeight:
                case HitObjectTypeEnum.AttackDvqmTopFactor:
                case HitObjectTypeEnum.ReleaseHmmWeight:
                case HitObjectTypeEnum.ReleaseDvqmTopFactor:
                    xTwoDirectionPad.Visibility = Visibility.Hidden;
                    break;

                case HitObjectTypeEnum.Vibrato:
                    xAllDirectionPad.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// These three convert a pointer coordinate inside a pad into a logical value by delegating
        /// to the pad controls.
        /// </summary>
        public int CalcTwoDirectionsPadLogicalY(double localY)
        {
            return xTwoDirectionPad.CalcLogicalY(localY);
        }

        public int CalcAllDirectionsPadLogicalX(double localX)
        {
            return xAllDirectionPad.CalcLogicalX(localX);
        }

        public int CalcAllDirectionsPadLogicalY(double localY)
        {
            return xAllDirectionPad.CalcLogicalY(localY);
        }

        /// <summary>
        /// Handler for the view model's UpdateViewEvent. The flag value chooses the layers to
        /// rebuild: Draw* methods clear and recreate elements, while Redraw* methods only
        /// reposition or recolor existing ones. Most cases end with vm.UpdateViewport(). Each case
        /// matches one exact value, and several values are accepted without redrawing anything.
        /// </summary>
        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            int tt = (int)typeFlags;
            // A zero flag carries no request, so nothing is read or drawn.
            if (tt == 0) { return; }

            MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;

            if (vm == null) { return; }

            switch (typeFlags)
            {
                // Full rebuild of every layer, including the guide line, which the other cases do
                // not recreate.
                case UpdateViewTypeFlag.MusicalEditorAll:
                    DrawBaseCanvas(vm);
                    DrawNoteCanvas(vm);
                    DrawEmotionRenderdWaveCanvas(vm);
                    DrawPitchCurveCanvas(vm);
                    DrawEmotionPhonemeCanvas(vm);
                    DrawBackgroundNoteCanvas(vm);

                    UpdateOutsideActivePartLayer(vm);
                    DrawGuideCanvas(vm);
                    vm.UpdateViewport();
                    break;

                // Like the full rebuild, but the guide line is moved instead of recreated, and the
                // minimum horizontal zoom is recomputed for the newly selected track's part.
                case UpdateViewTypeFlag.SelectedTrackChanged:
                    DrawBaseCanvas(vm);
                    DrawNoteCanvas(vm);
                    DrawEmotionRenderdWaveCanvas(vm);
                    DrawPitchCurveCanvas(vm);
                    DrawEmotionPhonemeCanvas(vm);
                    DrawBackgroundNoteCanvas(vm);

                    UpdateOutsideActivePartLayer(vm);
                    MoveSongPosition(vm);
                    vm.UpdateViewport();
                    OptimizeHorizontalZoomIndexMinimum(vm);
                    break;

                // Rebuilds the grid and rendered layers and repositions existing notes and
                // background notes using the view model's current widths, then sets the shared
                // scale back to 1.0 so the canvases are not scaled a second time.
                case UpdateViewTypeFlag.ResetZoom:
                    DrawBaseCanvas(vm);

                    RedrawNoteCanvas(vm);
                    DrawEmotionRenderdWaveCanvas(vm);
                    DrawPitchCurveCanvas(vm);
                    DrawEmotionPhonemeCanvas(vm);
                    RedrawBackgroundNoteCanvas(vm);

                    UpdateOutsideActivePartLayer(vm);
                    MoveSongPosition(vm);
                    vm.UpdateViewport();

                    if (_scaleTransform.ScaleX != 1.0)
                    {
                        _scaleTransform.ScaleX = 1.0;
                    }
                    if (_scaleTransform.ScaleY != 1.0)
                    {
                        _scaleTransform.ScaleY = 1.0;
                    }
                    break;

                // A selection change only recolors note elements.
                case UpdateViewTypeFlag.SelectedNote:
                    RedrawSelectChangedNotes();
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.JumpSongPos:
                    break;

                case UpdateViewTypeFlag.ShowAndHideOnScreenKeyboard:
                    break;

                // A viewport size change rebuilds only the background notes of other selected
                // parts.
                case UpdateViewTypeFlag.ChangeViewportSize:
                    DrawBackgroundNoteCanvas(vm);
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.IntersectedWithPartBorder:
                    break;

                // A new active part needs its notes and rendered layers rebuilt; the grid and
                // background layers are left as they are.
                case UpdateViewTypeFlag.ChangeActivePart:
                    DrawNoteCanvas(vm);
                    DrawEmotionRenderdWaveCanvas(vm);
                    DrawPitchCurveCanvas(vm);
                    DrawEmotionPhonemeCanvas(vm);

                    vm.UpdateViewport();
                    OptimizeHorizontalZoomIndexMinimum(vm);
                    break;

                case UpdateViewTypeFlag.EndRenderer:
                    break;

                case UpdateViewTypeFlag.OctavePanUp:
                    break;

                case UpdateViewTypeFlag.OctavePanDown:
                    break;

                case UpdateViewTypeFlag.KeyDownSpace:
                    break;

                case UpdateViewTypeFlag.SelectedPartChanged:
                    RedrawSelectChangedNotes();
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.SelectedPartVelocityChanged:
                    break;

                case UpdateViewTypeFlag.ScoreRenderingFinished:
                    break;

                case UpdateViewTypeFlag.AddTrack:
                    DrawBaseCanvas(vm);
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.ResetTrack:
                    DrawBaseCanvas(vm);
                    DrawNoteCanvas(vm);
                    DrawEmotionRenderdWaveCanvas(vm);
                    DrawPitchCurveCanvas(vm);
                    DrawEmotionPhonemeCanvas(vm);
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.OpenVocaloid1:
                    RedrawNoteCanvas(vm);
                    RedrawBackgroundNoteCanvas(vm);
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.CreateNote:
                    RedrawSelectChangedNotes();
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.Quantize:
                    DrawBaseCanvas(vm);
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.Undo:
                    DrawBaseCanvas(vm);
                    DrawNoteCanvas(vm);
                    DrawEmotionRenderdWaveCanvas(vm);
                    DrawPitchCurveCanvas(vm);
                    DrawEmotionPhonemeCanvas(vm);
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.Redo:
                    RedrawNoteCanvas(vm);
                    RedrawBackgroundNoteCanvas(vm);
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.EndMouseDrag:
                    RedrawSelectChangedNotes();
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.VelocityOnEachNoteChanged:
                    break;

                case UpdateViewTypeFlag.EndMouseResize:
                    DrawBaseCanvas(vm);
                    vm.UpdateViewport();
                    break;

                case UpdateViewTypeFlag.ChangeNoteNumber:
                    RedrawNoteCanvas(vm);
                    vm.UpdateViewport();
                    break;

                // Model change notifications. Part notifications are handled only when the first
                // object is a part of the active track. Note notifications are handled one by one,
                // and the rendered layers are rebuilt once at the end if any note changed.
                case UpdateViewTypeFlag.PartAdditional:
                    {
                        if (observer.ObjectsType == typeof(WIVSMMidiPart))
                        {
                            if (vm?.ActiveTrack == null) { return; }

                            WIVSMMidiPart part = observer.Objects?[0] as WIVSMMidiPart;
                            if (part == null) { return; }
                            if (!vm.ActiveTrack.Equals(part.Parent)) { return; }

                            switch (observer.NotifyType)
                            {
                                // On insert, only the first part object is examined because of the
                                // break: if it is the active part, its notes and phonemes are
                                // redrawn; otherwise the background notes are.
                                case VSMNotifyType.DidInsert:
                                    if (null == vm.ActivePart) { return; }

                                    foreach (object o in observer.Objects)
                                    {
                                        part = o as WIVSMMidiPart;
                                        if (part != null)
                                        {
                                            if (vm.ActivePart.Equals(part))
                                            {
                                                DrawNoteCanvas(vm);
                                                DrawEmotionPhonemeCanvas(vm);
                                            }
                                            else
                                            {
                                                DrawBackgroundNoteCanvas(vm);
                                            }
                                            break;
                                        }
                                    }

                                    vm.UpdateViewport();
                                    break;

                                // Removal drops the note elements of each removed part from the
                                // note canvas.
                                case VSMNotifyType.DidRemove:
                                    foreach (object o in observer.Objects)
                                    {
                                        part = o as WIVSMMidiPart;
                                        if (part != null)
                                        {
                                            RemoveNotesInPart(vm, part);
                                        }
                                    }
                                    vm.UpdateViewport();
                                    break;

                                case VSMNotifyType.DidUpdatePos:
                                case VSMNotifyType.DidUpdateDuration:
                                    DrawNoteCanvas(vm);
                                    DrawEmotionRenderdWaveCanvas(vm);
                                    DrawPitchCurveCanvas(vm);
                                    DrawEmotionPhonemeCanvas(vm);
                                    DrawBackgroundNoteCanvas(vm);
                                    UpdateOutsideActivePartLayer(vm);
                                    vm.UpdateViewport();
                                    OptimizeHorizontalZoomIndexMinimum(vm);
                                    break;
                            }
                        }
                        else if (observer.ObjectsType == typeof(WIVSMNote))
                        {
                            bool isChanged = false;
                            foreach (object o in observer.Objects)
                            {
                                WIVSMNote note = o as WIVSMNote;
                                if (note != null)
                                {
                                    // A note belongs to the active track when its parent's parent
                                    // equals that track; notes of other tracks are skipped.
                                    var ee = vm?.ActiveTrack?.Equals(note.Parent.Parent);
                                    if (ee ?? false)
                                    {
                                        switch (observer.NotifyType)
                                        {
                                            case VSMNotifyType.DidInsert:
                                                if (null != vm.ActivePart)
                                                {
                                                    double dd = vm.ActivePart.AbsPosition.Tick;
                                                    double de = vm.ActivePart.AbsEnd.Tick;
                                                    // Inserted notes are added only when they start
                                                    // inside the active part, using the same half-open
                                                    // range as InsertNotesToNoteCanvas: at or after the
                                                    // part start and before its end.
                                                    if (dd <= note.AbsPosition.Tick && note.AbsPosition.Tick < de)
                                                    {
                                                        InsertNoteToNoteCanvas(vm, note);
                                                        isChanged = true;
                                                    }
                                                }
                                                break;

                                            case VSMNotifyType.DidRemove:
                                                RemoveNote(vm, note);
                                                isChanged = true;
                                                break;

                                            case VSMNotifyType.DidUpdatePos:
                                            case VSMNotifyType.DidUpdateDuration:
                                            case VSMNotifyType.DidUpdateNoteNumber:
                                            case VSMNotifyType.DidUpdateLyric:
                                            case VSMNotifyType.DidUpdatePhonemes:
                                                // Position, length, key, lyric and phoneme changes
                                                // rebuild the whole note canvas rather than the
                                                // single element.
                                                DrawNoteCanvas(vm);
                                                isChanged = true;
                                                break;
                                        }
                                    }
                                }
                            }

                            if (isChanged)
                            {
                                DrawEmotionRenderdWaveCanvas(vm);
                                DrawPitchCurveCanvas(vm);
                                DrawEmotionPhonemeCanvas(vm);
                                vm.UpdateViewport();
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Replaces the interaction behaviors attached to this view when the edit mode changes.
        /// Each mode clears the list and adds its own behaviors in a fixed order; Idle leaves no
        /// behavior attached. Nothing happens when the mode is unchanged or there is no
        /// MusicalEditorViewModel.
        /// </summary>
        private void EditModePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if ((EditModeME)args.NewValue == (EditModeME)args.OldValue) { return; }
            if (null == this.DataContext as MusicalEditorViewModel) { return; }

            // Any emotion hit outline from the previous mode is hidden first.
            HideEmotionHitRectangle();

            EditModeME newMode = (EditModeME)args.NewValue;
            var behaviors = Interaction.GetBehaviors(this);
            switch (newMode)
            {
                case EditModeME.Idle:
                    behaviors.Clear();
                    break;

                case EditModeME.Arrow:
                    behaviors.Clear();
                    // Arrow and Pencil share most behaviors; Arrow also adds song-position
                    // jumping, and Pencil adds note insertion in its place.
                    behaviors.Add(new PianorollViewArrowIdleBehavior());
                    behaviors.Add(new PianorollViewIsDoubleClickBehavior());
                    behaviors.Add(new PianorollViewNoteRectangleSelectBehavior());
                    behaviors.Add(new PianorollViewNoteMoveWaitBehavior());
                    behaviors.Add(new PianorollViewNoteMoveBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightBehavior());
                    behaviors.Add(new PianorollViewNoteCtrlSelectBehavior());
                    behaviors.Add(new PianorollViewNoteShiftSelectBehavior());
                    behaviors.Add(new PianorollViewNoteSingleSelectBehavior());
                    behaviors.Add(new PianorollViewSongPositionJumpBehavior());
                    break;

                case EditModeME.Pencil:
                    behaviors.Clear();
                    behaviors.Add(new PianorollViewPencilIdleBehavior());
                    behaviors.Add(new PianorollViewIsDoubleClickBehavior());
                    behaviors.Add(new PianorollViewNoteRectangleSelectBehavior());
                    behaviors.Add(new PianorollViewNoteMoveWaitBehavior());
                    behaviors.Add(new PianorollViewNoteMoveBehavior());
                    behaviors.Add(new PianorollViewNoteInsertWaitBehavior());
                    behaviors.Add(new PianorollViewNoteInsertBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightBehavior());
                    behaviors.Add(new PianorollViewNoteCtrlSelectBehavior());
                    behaviors.Add(new PianorollViewNoteShiftSelectBehavior());
                    behaviors.Add(new PianorollViewNoteSingleSelectBehavior());
                    break;

                case EditModeME.Scissors:
                    behaviors.Clear();
                    behaviors.Add(new PianorollViewScissorsIdleBehavior());
                    behaviors.Add(new PianorollViewNoteDivideBehavior());
                    break;

                case EditModeME.Emotion:
                    behaviors.Clear();
                    behaviors.Add(new EmotionIdleBehavior());
                    behaviors.Add(new EmotionEditBehavior());
                    break;
            }

            // Emotion mode draws its own note, wave and phoneme layers, so they are rebuilt when
            // the mode enters or leaves it.
            if (newMode == EditModeME.Emotion || (EditModeME)args.OldValue == EditModeME.Emotion)
            {
                MusicalEditorViewModel vm = (MusicalEditorViewModel)this.DataContext;
                DrawNoteCanvas(vm);
                DrawEmotionRenderdWaveCanvas(vm);
                DrawEmotionPhonemeCanvas(vm);
                vm.UpdateViewport();
            }
        }

        /// <summary>
        /// Rebuilds the background grid. Shaded key rows and row lines go into one frozen
        /// StreamGeometry path, followed by one measure element per drawn bar and then the quantize
        /// lines. Without an active track, a sequence or the track editor view model, the canvas is
        /// left empty with a transparent background.
        /// </summary>
        private void DrawBaseCanvas(MusicalEditorViewModel vm)
        {
            xPanel.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);

            xCanvasBase.ClearElement();

            if (vm?.ActiveTrack == null || vm?.Sequence == null) { return; }

            TrackEditorViewModel trackEditorVM = ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
            if (null == trackEditorVM) { return; }

            xPanel.Background = _brushBackground;

            var myGeometry = new StreamGeometry();
            using (var ctx = myGeometry.Open())
            {
                Rect rect;
                Point[] pts = new Point[3];
                int num = MainViewModel.MinKeyNumber;
                // Rows are laid out from the bottom of the canvas upward, with key numbers rising
                // from MainViewModel.MinKeyNumber. y is reduced before drawing, so the row whose
                // top passes above the canvas is still drawn before the loop ends. Example: height
                // 25 and OneKeyHeight 10 draw rows at y 15, 5 and -5.
                for (double y = this.xCanvasBase.ActualHeight; 0.0 <= y; num++)
                {
                    y -= vm.OneKeyHeight;

                    // 下面塗り
                    if (Common.IsWhiteKey(num) == false)
                    {
                        // Non-white keys get a filled rectangle across the full song width; every
                        // row gets a line along its top edge.
                        rect = new Rect(0.0, y, vm.SongWidth, vm.OneKeyHeight);
                        ctx.BeginFigure(rect.TopLeft, true, true);
                        pts[0] = rect.TopRight;
                        pts[1] = rect.BottomRight;
                        pts[2] = rect.BottomLeft;
                        ctx.PolyLineTo(pts, false, true);
                    }

                    // 横線
                    _pt.X = 0;
                    _pt.Y = y;
                    ctx.BeginFigure(_pt, false, false);
                    _pt.X = vm.SongWidth;
                    _pt.Y = y;
                    ctx.LineTo(_pt, true, true);
                }
            }
            // Freezing makes the finished geometry immutable before it is handed to the path.
            myGeometry.Freeze();
            var path = new System.Windows.Shapes.Path()
            {
                Data = myGeometry,
                Style = _styleHolizontalLine,
            };
            xCanvasBase.Children.Add(path);

            // 小節線、拍線
            Ralleria.VOCALOID.VSM.VSMTimeSigEvent tempTimeSigVal = vm.Sequence.DefaultTimeSigValue;
            // The time signature carries forward from bar to bar: a bar without its own signature
            // uses the last one seen, starting from the sequence default.
            bool bHideBeatLine = false;
            double valBeat = 0.0;
            for (int bar = 0; ; bar++)
            {
                int tick = vm.Sequence.GetTickFromBar(bar).Tick;
                if (trackEditorVM.SongEnd.Tick < tick)
                {
                    break;
                }

                WIVSMTimeSig timeSig = trackEditorVM.GetTimeSigFromPosBar(bar);
                tempTimeSigVal = (timeSig != null ? timeSig.Value : tempTimeSigVal);
                // Bar width scales MeasureWidth by the signature: with MeasureWidth 160, a 3/4 bar
                // is 160 / 4 * 3 = 120 px.
                double width = (vm.MeasureWidth / tempTimeSigVal.Denom) * tempTimeSigVal.Numer;
                // Thinning: a bar narrower than _minWidthToDisplayUIMeasure is drawn with its beat
                // lines hidden. The following bars are then skipped until their widths add up to
                // at least that value; the bar that reaches it is skipped too, and drawing resumes
                // after it. Example: with 10 px bars, bar 0 is drawn, bars 1 and 2 are skipped,
                // and bar 3 is drawn.
                if (bHideBeatLine)
                {
                    valBeat += width;
                    if (_minWidthToDisplayUIMeasure <= valBeat)
                    {
                        bHideBeatLine = false;
                        valBeat = 0.0;
                    }
                }
                else
                {
                    if (width < _minWidthToDisplayUIMeasure)
                    {
                        valBeat = (double)width;
                        bHideBeatLine = true;
                    }

                    double left = (tick * vm.WidthPerTick);
                    double top = 0.0;
                    var uiMeasurePianoroll = new UIMeasurePianoroll()
                    {
                        TimeSigValue = tempTimeSigVal,
                        MeasureLinePen = _measureLinePen,
                        BeatLinePen = _beatLinePen,
                        IsHideBeatLine = bHideBeatLine,
                        Height = xCanvasBase.ActualHeight,
                        Width = width,
                        SnapsToDevicePixels = false,
                    };

                    Canvas.SetLeft(uiMeasurePianoroll, left);
                    Canvas.SetTop(uiMeasurePianoroll, top);
                    Canvas.SetRight(uiMeasurePianoroll, left + width);
                    xCanvasBase.AddElement(uiMeasurePianoroll);
                }
            }

            // クオンタイズ線
            if (vm.Quantize != QuantizeTypeEnum.Off && _minWidthToDisplayUIGrid <= vm.WidthPerQuantize)
            {
                // Grid lines step by WidthPerQuantize from 0. A position equal to nextEmptyPos is
                // skipped, and nextEmptyPos then moves on by one MeasureWidth; the comparison is
                // exact, so it matches only when x lands exactly on that double. The elements take
                // the time signature and beat-line flag left by the last pass of the bar loop.
                double nextEmptyPos = 0.0;
                for (double x = 0.0; x < vm.SongWidth; x += vm.WidthPerQuantize)
                {
                    if (x == nextEmptyPos)
                    {
                        nextEmptyPos += vm.MeasureWidth;
                    }
                    else
                    {
                        double left = x;
                        double top = 0.0;
                        var uiQuantizePianoroll = new UIQuantizePianoroll()
                        {
                            TimeSigValue = tempTimeSigVal,
                            MeasureLinePen = null,
                            BeatLinePen = _beatLinePen,
                            IsHideBeatLine = bHideBeatLine,
                            Height = xCanvasBase.ActualHeight,
                            Width = 0,
                            SnapsToDevicePixels = false,
                        };

                        Canvas.SetLeft(uiQuantizePianoroll, left);
                        Canvas.SetTop(uiQuantizePianoroll, top);
                        Canvas.SetRight(uiQuantizePianoroll, left + 1.0);
                        xCanvasBase.AddElement(uiQuantizePianoroll);
                    }
                }
            }
        }

        /// <summary>
        /// Clears and rebuilds the active part's note elements; in Emotion mode
        /// InsertNotesToNoteCanvas adds emotion notes instead of editable notes.
        /// </summary>
        private void DrawNoteCanvas(MusicalEditorViewModel vm)
        {
            xCanvasNote.ClearElement();

            if (vm?.ActiveTrack == null || vm?.ActivePart == null) { return; }

            InsertNotesToNoteCanvas(vm, vm.ActivePart);
        }

        /// <summary>
        /// Background notes show other selected parts behind the active one; with one selected part
        /// or none, the layer stays empty.
        /// </summary>
        private void DrawBackgroundNoteCanvas(MusicalEditorViewModel vm)
        {
            xCanvasBackgroundNote.ClearElement();

            if (vm?.ActivePart == null || vm?.Sequence == null) { return; }

            List<WIVSMMidiPart> parts = vm.Sequence.SelectedMidiParts;
            if (null == parts) { return; }
            if (parts.Count <= 1) { return; }

            foreach (WIVSMMidiPart part in parts)
            {
                if (!part.Equals(vm.ActivePart))
                {
                    InsertNotesToBackgroundCanvas(vm, part);
                }
            }
        }

        /// <summary>
        /// Shades the song area outside the active part. With no active part, the left layer covers
        /// the whole canvas and the right one is collapsed. Otherwise the left layer spans from 0
        /// to the part start and the right from the part end to the song width, each never below 0
        /// wide. Example: a part from tick 480 to 1920 at 0.25 px per tick in a 1000 px song gives
        /// a 120 px left layer and a right layer from 480 px, 520 px wide.
        /// </summary>
        private void UpdateOutsideActivePartLayer(MusicalEditorViewModel vm)
        {
            if (null == vm?.ActivePart)
            {
                // アクティブパートがない場合は左にだけ灰色を表示する
                if (xOutsideActivePartLeftDarkLayer.Visibility != Visibility.Visible)
                {
                    xOutsideActivePartLeftDarkLayer.Visibility = Visibility.Visible;
                }

                _thickness.Left = 0;
                _thickness.Top = 0;
                _thickness.Right = 0;
                _thickness.Bottom = 0;
                xOutsideActivePartLeftDarkLayer.Margin = _thickness;
                xOutsideActivePartLeftDarkLayer.Width = xCanvasOutsideActivePart.ActualWidth;
                xOutsideActivePartLeftDarkLayer.Height = xCanvasOutsideActivePart.ActualHeight;

                if (xOutsideActivePartRightDarkLayer.Visibility == Visibility.Visible)
                {
                    xOutsideActivePartRightDarkLayer.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // 左側
                double leftLayerWidth = vm.ActivePart.AbsPosition.Tick * vm.WidthPerTick;
                if (xOutsideActivePartLeftDarkLayer.Visibility != Visibility.Visible)
                {
                    xOutsideActivePartLeftDarkLayer.Visibility = Visibility.Visible;
                }
                _thickness.Left = 0;
                _thickness.Top = 0;
                _thickness.Right = 0;
                _thickness.Bottom = 0;
                xOutsideActivePartLeftDarkLayer.Margin = _thickness;
                xOutsideActivePartLeftDarkLayer.Width = (leftLayerWidth < 0) ? 0 : leftLayerWidth;
                xOutsideActivePartLeftDarkLayer.Height = xCanvasOutsideActivePart.ActualHeight;

                // 右側
                double songEndOffset = vm.ActivePart.AbsEnd.Tick * vm.WidthPerTick;
                if (xOutsideActivePartRightDarkLayer.Visibility != Visibility.Visible)
                {
                    xOutsideActivePartRightDarkLayer.Visibility = Visibility.Visible;
                }
                _thickness.Left = vm.ActivePart.AbsEnd.Tick * vm.WidthPerTick;
                _thickness.Top = 0;
                _thickness.Right = 0;
                _thickness.Bottom = 0;
                xOutsideActivePartRightDarkLayer.Margin = _thickness;
                xOutsideActivePartRightDarkLayer.Width = (vm.SongWidth < songEndOffset) ? 0 : vm.SongWidth - songEndOffset;
                xOutsideActivePartRightDarkLayer.Height = xCanvasOutsideActivePart.ActualHeight;
            }
        }

        /// <summary>
        /// Rebuilds the pitch curve from the active part's rendered score; unlike the waveform, it
        /// is drawn in every mode.
        /// </summary>
        private void DrawPitchCurveCanvas(MusicalEditorViewModel vm)
        {
            xCanvasPitchCurve.ClearElement();
            if (vm?.ActivePart == null) { return; }

            InsertPitchCurve(vm, vm?.ActivePart);
        }

        /// <summary>
        /// The rendered waveform is drawn only in Emotion mode; in other modes the layer is only
        /// cleared.
        /// </summary>
        private void DrawEmotionRenderdWaveCanvas(MusicalEditorViewModel vm)
        {
            xCanvasEmotionRenderedWave.ClearElement();
            if (vm?.ActivePart == null) { return; }

            if (vm.EditorMode.Mode != EditModeME.Emotion) { return; }

            InsertEmotionRenderdWave(vm, vm?.ActivePart);
        }

        /// <summary>
        /// Phoneme durations are analyzed for the active part on every call, but phoneme blocks are
        /// placed only in Emotion mode.
        /// </summary>
        private void DrawEmotionPhonemeCanvas(MusicalEditorViewModel vm)
        {
            xCanvasEmotionPhoneme.ClearElement();
            if (vm?.ActivePart == null) { return; }

            vm.AnalyzePhonemeDuration(vm.ActivePart);

            if (vm.EditorMode.Mode == EditModeME.Emotion)
            {
                WIVSMSequence sequence = vm.ActivePart.Sequence;
                foreach (PhonemeDuration phonemeDuration in vm.PhonemeDurationList)
                {
                    InsertEmotionPhonemeToPhonemeCanvas(vm, sequence, vm.ActivePart, phonemeDuration);
                }
            }
        }

        /// <summary>
        /// Repositions and resizes existing note elements for the current key height and tick width
        /// without recreating them. The font size is half the key height times 72 / 96, capped at
        /// _noteFontSizeMax. A key height of 24 gives 12 / 96 * 72 = 9, so lyrics show; a key
        /// height of 16 gives 6, which is not above the minimum, so they hide.
        /// </summary>
        private void RedrawNoteCanvas(MusicalEditorViewModel vm)
        {
            double fontSize = Math.Min(_noteFontSizeMax, (vm.OneKeyHeight / 2) / 96 * 72);
            bool showLyric = (fontSize > _noteFontSizeMin);

            // In Emotion mode the canvas holds UIEmotionNote elements, which get the shared fill
            // and frame. In other modes UINote elements also get lyric visibility, font size,
            // selection color and a new dashed pen in the note's selected color.
            if (vm.EditorMode.Mode == EditModeME.Emotion)
            {
                foreach (UIControl control in xCanvasNote.VirtualChildren)
                {
                    UIEmotionNote uiEmotionNote = control as UIEmotionNote;
                    if (null != uiEmotionNote)
                    {
                        double width = uiEmotionNote.Length * vm.WidthPerTick;

                        double widthAdjust = Math.Min(width / _fontSizeLyric, 1);
                        double left = uiEmotionNote.Time * vm.WidthPerTick;
                        double top = (MainViewModel.MaxKeyNumber - uiEmotionNote.Number) * vm.OneKeyHeight;

                        uiEmotionNote.Width = width - widthAdjust;
                        uiEmotionNote.Height = vm.OneKeyHeight;
                        Canvas.SetLeft(uiEmotionNote, left);
                        Canvas.SetTop(uiEmotionNote, top);
                        Canvas.SetRight(uiEmotionNote, left + width);

                        uiEmotionNote.Background = _brushNoteFill;
                        uiEmotionNote.FramePen = _penNoteFrame;
                    }
                }
            }
            else
            {
                foreach (UIControl control in xCanvasNote.VirtualChildren)
                {
                    UINote uiNote = control as UINote;
                    if (null != uiNote)
                    {
                        double width = uiNote.Length * vm.WidthPerTick;

                        double widthAdjust = Math.Min(width / _fontSizeLyric, 1);
                        double left = uiNote.Time * vm.WidthPerTick;
                        double top = (MainViewModel.MaxKeyNumber - uiNote.Number) * vm.OneKeyHeight;

                        uiNote.Width = width - widthAdjust;
                        uiNote.Height = vm.OneKeyHeight;
                        Canvas.SetLeft(uiNote, left);
                        Canvas.SetTop(uiNote, top);
                        Canvas.SetRight(uiNote, left + width);
                        uiNote.IsVisibleLyrics = showLyric;
                        uiNote.FontSize = fontSize;
                        uiNote.Foreground = (uiNote.Note.IsSelected) ? uiNote.Note.GetSelectedFillBrush() : uiNote.Note.GetUnselectedFillBrush();

                        Pen brokenPen = new Pen(uiNote.Note.GetSelectedFillBrush(), 0.5);
                        brokenPen.DashStyle = new DashStyle(new double[] { 7.0, 7.0 }, 0.0);
                        if (brokenPen.CanFreeze) { brokenPen.Freeze(); }
                        uiNote.BrokenPen = brokenPen;
                    }
                }
            }
        }

        /// <summary>
        /// The same repositioning for emotion phoneme blocks; outside Emotion mode it does nothing.
        /// </summary>
        private void RedrawPhonemeCanvas(MusicalEditorViewModel vm)
        {
            double fontSize = Math.Min(_noteFontSizeMax, (vm.OneKeyHeight / 2) / 96 * 72);
            bool showPhoneme = (fontSize > _noteFontSizeMin);

            if (vm.EditorMode.Mode == EditModeME.Emotion)
            {
                foreach (UIControl control in xCanvasEmotionPhoneme.VirtualChildren)
                {
                    UIEmotionPhoneme uiEmotionPhoneme = control as UIEmotionPhoneme;
                    if (null != uiEmotionPhoneme)
                    {
                        double width = uiEmotionPhoneme.Length * vm.WidthPerTick;
                        double widthAdjust = Math.Min(width / _fontSizeLyric, 1);
                        double left = uiEmotionPhoneme.Time * vm.WidthPerTick;
                        double top = (MainViewModel.MaxKeyNumber - uiEmotionPhoneme.Number) * vm.OneKeyHeight;

                        uiEmotionPhoneme.Width = width - widthAdjust;
                        uiEmotionPhoneme.Height = vm.OneKeyHeight;
                        Canvas.SetLeft(uiEmotionPhoneme, left);
                        Canvas.SetTop(uiEmotionPhoneme, top);
                        Canvas.SetRight(uiEmotionPhoneme, left + width);

                        uiEmotionPhoneme.IsVisiblePhoneme = showPhoneme;
                        uiEmotionPhoneme.FontSize = fontSize;
                    }
                }
            }
        }

        /// <summary>
        /// Repositions background notes, resets their fill to the unselected brush, and requests a
        /// repaint.
        /// </summary>
        private void RedrawBackgroundNoteCanvas(MusicalEditorViewModel vm)
        {
            foreach (UIControl control in xCanvasBackgroundNote.VirtualChildren)
            {
                UIBackgroundNote backNote = control as UIBackgroundNote;
                if (null != backNote)
                {
                    double width = backNote.Length * vm.WidthPerTick;
                    double widthAdjust = Math.Min(width / _fontSizeLyric, 1);
                    double left = backNote.Time * vm.WidthPerTick;
                    double top = (MainViewModel.MaxKeyNumber - backNote.Number) * vm.OneKeyHeight;

                    backNote.Width = width - widthAdjust;
                    backNote.Height = vm.OneKeyHeight;
                    Canvas.SetLeft(backNote, left);
                    Canvas.SetTop(backNote, top);
                    Canvas.SetRight(backNote, left + width);
                    backNote.Background = backNote.Note.GetUnselectedFillBrush();
                    backNote.InvalidateVisual();
                }
            }
        }

        // ノート一つ一つを再描画しないので、表示を更新するのが軽く済む
        private void RedrawSelectChangedNotes()
        {
            foreach (UIControl control in xCanvasNote.VirtualChildren)
            {
                UINote uiNote = control as UINote;
                if (null != uiNote)
                {
                    uiNote.Foreground = (uiNote.Note.IsSelected) ? uiNote.Note.GetSelectedFillBrush() : uiNote.Note.GetUnselectedFillBrush();
                }
            }
        }

        /// <summary>
        /// Adds an element for each note whose start lies in the half-open range from the active
        /// part's start to its end; the bounds come from vm.ActivePart, not from midiPart. Notes
        /// are reached by following Next from note 0.
        /// </summary>
        private void InsertNotesToNoteCanvas(MusicalEditorViewModel vm, WIVSMMidiPart midiPart)
        {
            if (vm?.ActivePart == null) { return; }

            if (null == midiPart || midiPart.NumNotes == 0) { return; }

            double partBegin = vm.ActivePart.AbsPosition.Tick;
            double partEnd = vm.ActivePart.AbsEnd.Tick;
            for (WIVSMNote note = midiPart.GetNote(0); note != null; note = note.Next)
            {
                if (partBegin <= note.AbsPosition.Tick && note.AbsPosition.Tick < partEnd)
                {
                    if (vm.EditorMode.Mode == EditModeME.Emotion)
                    {
                        InsertEmotionNoteToNoteCanvas(vm, note);
                    }
                    else
                    {
                        InsertNoteToNoteCanvas(vm, note);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one editable note element. Its row is counted down from the top as MaxKeyCount -
        /// 1 - (NoteNumber - MinKeyNumber), so MinKeyNumber lands in the bottom row. Trailing NUL,
        /// CR, LF and tab characters are removed from the lyric and phoneme text before display.
        /// </summary>
        private void InsertNoteToNoteCanvas(MusicalEditorViewModel vm, WIVSMNote note)
        {
            double fontSize = Math.Min(_noteFontSizeMax, (vm.OneKeyHeight / 2) / 96 * 72);
            bool showLyric = (fontSize > _noteFontSizeMin);

            int begin = note.AbsPosition.Tick;
            int index = note.NoteNumber - MainViewModel.MinKeyNumber;
            double left = begin * vm.WidthPerTick;
            // Example: key height 10, a note three keys above MinKeyNumber, and MaxKeyCount taken
            // as 128 give top (128 - 1 - 3) * 10 = 1240.
            double top = (MainViewModel.MaxKeyCount - 1 - index) * vm.OneKeyHeight;

            string lyric = note.Lyric;
            char[] trims = new char[] { '\0', '\r', '\n', '\t' };
            lyric = lyric.TrimEnd(trims);
            string phonemes = note.Phonemes;
            phonemes = phonemes.TrimEnd(trims);

            double length = note.Duration.Tick * vm.WidthPerTick;
            double widthMargin = Math.Min(length / _fontSizeLyric, 1);

            NoteFormattedText formattedTextList = new NoteFormattedText(
                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                lyric,
                phonemes,
                _fontSizeLyric,
                fontSize,
                _brushLyricFontWhenLetterMode,
                _brushLyricFontWhenPhoneticSymbolMode,
                _brushPhonemeFontWhenLetterMode,
                _brushPhonemeFontWhenPhoneticSymbolMode);

            // Each note gets its own dashed pen because the pen's color comes from that note's
            // selected fill brush.
            Pen brokenPen = new Pen(note.GetSelectedFillBrush(), 0.5);
            brokenPen.DashStyle = new DashStyle(new double[] { 7.0, 7.0 }, 0.0);
            if (brokenPen.CanFreeze) { brokenPen.Freeze(); }

            var uiNote = new UINote()
            {
                VM = vm,
                Note = note,
                Time = note.AbsPosition.Tick,
                Length = note.Duration.Tick,
                Number = note.NoteNumber,
                Width = length - widthMargin,
                Height = vm.OneKeyHeight,
                Foreground = (note.IsSelected) ? note.GetSelectedFillBrush() : note.GetUnselectedFillBrush(),
                Background = note.GetBackgroundFillBrush(),
                Lyrics = lyric,
                Phoneme = phonemes,
                FormattedTexts = formattedTextList,
                IsVisibleLyrics = showLyric,
                FontSize = fontSize,
                SnapsToDevicePixels = false,
                BrokenPen = brokenPen,
            };

            Canvas.SetLeft(uiNote, left);
            Canvas.SetTop(uiNote, top);
            Canvas.SetRight(uiNote, left + length);
            xCanvasNote.AddElement(uiNote);
        }

        /// <summary>
        /// Emotion-mode note element: placed like InsertNoteToNoteCanvas, with the shared fill and
        /// dashed frame and no text.
        /// </summary>
        private void InsertEmotionNoteToNoteCanvas(MusicalEditorViewModel vm, WIVSMNote note)
        {
            int begin = note.AbsPosition.Tick;
            int index = note.NoteNumber - MainViewModel.MinKeyNumber;
            double left = begin * vm.WidthPerTick;
            double top = (MainViewModel.MaxKeyCount - 1 - index) * vm.OneKeyHeight;

            double length = note.Duration.Tick * vm.WidthPerTick;
            double widthMargin = Math.Min(length / _fontSizeLyric, 1);

            var emotionNote = new UIEmotionNote()
            {
                VM = vm,
                Note = note,
                Time = note.AbsPosition.Tick,
                Length = note.Duration.Tick,
                Number = note.NoteNumber,
                Width = length - widthMargin,
                Height = vm.OneKeyHeight,
                Background = _brushEmotionNoteFill,
                FramePen = _penEmotionNoteFrame,
                SnapsToDevicePixels = false,
            };

            Canvas.SetLeft(emotionNote, left);
            Canvas.SetTop(emotionNote, top);
            Canvas.SetRight(emotionNote, left + length);
            xCanvasNote.AddElement(emotionNote);
        }

        /// <summary>
        /// Places one phoneme block. Its frame range is turned into milliseconds through
        /// NumSampleInFrame and the sampling rate, shifted by the part's start time minus
        /// PresendTime, and converted back into ticks. The row comes from the rendered NotePit at
        /// the middle frame; without rendered data, or when NotePit holds float.MinValue, no block
        /// is drawn.
        /// </summary>
        private void InsertEmotionPhonemeToPhonemeCanvas(MusicalEditorViewModel vm, WIVSMSequence sequence, WIVSMMidiPart midiPart, PhonemeDuration pd)
        {
            double fontSize = Math.Min(_noteFontSizeMax, (vm.OneKeyHeight / 2) / 96 * 72);
            bool showPhoneme = (fontSize > _noteFontSizeMin);

            _abs1.Tick = 0;

            double modroughAdjMsec = sequence.GetMillisecFromTick(_abs1, midiPart.AbsPosition);
            double partOffsetMsec = modroughAdjMsec - sequence.PresendTime;

            double beginMsec = sequence.GetMillisecFromSample(pd.BeginFrame * sequence.NumSampleInFrame, sequence.GetSamplingRate());

            int beginTick = sequence.GetTickFromMillisec(_abs1, partOffsetMsec + beginMsec);
            double left = beginTick * vm.WidthPerTick;

            _abs1.Tick = 0;
            double endMsec = sequence.GetMillisecFromSample(pd.EndFrame * sequence.NumSampleInFrame, sequence.GetSamplingRate());

            int endTick = sequence.GetTickFromMillisec(_abs1, partOffsetMsec + endMsec);

            double width = (endTick - beginTick) * vm.WidthPerTick;

            // Middle frame of the block: frames 100 to 161 read frame 130.
            ulong frame = (ulong)((pd.BeginFrame + pd.EndFrame) / 2);
            VSMRenderedScoreData rsd = midiPart.GetRenderedScore(frame);

            if (null == rsd)
            {
                return;
            }

            if (rsd.NotePit == float.MinValue)
            {
                return;
            }

            // The row is (NotePit + 6900) / 100 truncated toward zero; for example, NotePit -900
            // gives 6000 / 100 = 60.
            int index = (int)((rsd.NotePit + 6900f) / 100f);
            double top = (MainViewModel.MaxKeyCount - 1 - index) * vm.OneKeyHeight;

            Typeface typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);

            var emotionPhoneme = new UIEmotionPhoneme()
            {
                Time = beginTick,
                Length = endTick - beginTick,
                Number = index,
                Width = width,
                Height = vm.OneKeyHeight,
                Phoneme = pd.Phoneme,
                FormattedPhoneme = new FormattedText(pd.Phoneme, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, _brushLyricFontWhenLetterMode),
                FontSize = fontSize,
                SnapsToDevicePixels = false,
                IsVisiblePhoneme = showPhoneme,
            };

            Canvas.SetLeft(emotionPhoneme, left);
            Canvas.SetTop(emotionPhoneme, top);
            Canvas.SetRight(emotionPhoneme, left + width);
            xCanvasEmotionPhoneme.AddElement(emotionPhoneme);
        }

        // バックグラウンドのノートの軽量版
        private void InsertNotesToBackgroundCanvas(MusicalEditorViewModel vm, WIVSMMidiPart midiPart)
        {
            if (null == vm) { return; }

            if (null == midiPart || midiPart.NumNotes == 0) { return; }

            for (WIVSMNote note = midiPart.GetNote(0); note != null; note = note.Next)
            {
                if (midiPart.AbsPosition.Tick <= note.AbsPosition.Tick && note.AbsPosition.Tick <= midiPart.AbsEnd.Tick)
                {
                    InsertNoteToBackgroundCanvas(vm, note);
                }
            }
        }

        private void InsertNoteToBackgroundCanvas(MusicalEditorViewModel vm, WIVSMNote note)
        {
            // begin is 0, so the element's Time and left position come straight from the note's
            // absolute start.
            int begin = 0;
            int end = note.AbsPosition.Tick - begin;
            int index = note.NoteNumber - MainViewModel.MinKeyNumber;
            double left = end * vm.WidthPerTick;
            double top = (MainViewModel.MaxKeyCount - 1 - index) * vm.OneKeyHeight;

            double length = note.Duration.Tick * vm.WidthPerTick;
            double widthMargin = Math.Min(length / _fontSizeLyric, 1);

            var backNote = new UIBackgroundNote()
            {
                Note = note,
                Time = note.AbsPosition.Tick - begin,
                Length = note.Duration.Tick,
                Number = note.NoteNumber,
                Width = length - widthMargin,
                Height = vm.OneKeyHeight,
                Background = note.GetUnselectedFillBrush(),
                SnapsToDevicePixels = false,
            };

            Canvas.SetLeft(backNote, left);
            Canvas.SetTop(backNote, top);
            Canvas.SetRight(backNote, left + length);
            xCanvasBackgroundNote.AddElement(backNote);
        }

        /// <summary>
        /// Builds a part's pitch curve from its rendered score, one point per frame from frame 0 up
        /// to the frame at the part end, stopping at the last rendered frame. Points go into
        /// UIPitchCurve chunks. A new chunk starts after a gap with no pitch value and after every
        /// 0x03E8 points. Each chunk is added with its canvas left and right set to its first and
        /// last X.
        /// </summary>
        private void InsertPitchCurve(MusicalEditorViewModel vm, WIVSMMidiPart midiPart)
        {
            if (vm?.Sequence == null || midiPart == null) { return; }

            WIVSMSequence sequence = vm.Sequence;

            ulong nextRSD = midiPart.NumRenderedScore;
            if (nextRSD == 0) { return; }

            var pitchCurve = new UIPitchCurve() { VM = vm, Part = midiPart, PitchCurvePen = _penPitchCurve };

            // feats.sbの補正前に戻して計算する
            _abs1.Tick = 0;
            _abs2.Tick = midiPart.AbsPosition.Tick;
            // baseMsec is the part's start time less PresendTime; each frame's time is counted
            // from it.
            double baseMsec = sequence.GetMillisecFromTick(_abs1, _abs2) - sequence.PresendTime;

            double endMsec = sequence.GetMillisecFromTick(_abs1, midiPart.AbsEnd);

            long begin = 0;
            // The end frame is the time from baseMsec to the part end, turned into samples and
            // divided by the frame size in samples. A non-positive sample count or frame size
            // gives 0, so only frame 0 is read. Example: 48000 samples at 256 samples per frame
            // give frame 187.
            ulong end = (ulong)(new Func<ulong>(() =>
            {
                long sample = sequence.GetSampleFromMillisec(endMsec - baseMsec, sequence.GetSamplingRate());
                if (sample <= 0 || sequence.NumSampleInFrame <= 0)
                {
                    return 0;
                }
                return (ulong)(sample / sequence.NumSampleInFrame);
            }).Invoke());

            // Iterate through rendered score.
            float pitNoValue = float.MinValue;
            ulong step = 1;

            // com selects which pitch field is drawn; it is set to 2, so VibPit is read and the
            // other cases are not taken.
            int com = 2;

            float pitPrev = pitNoValue;
            for (ulong frame = (ulong)begin; frame <= end; frame += step)
            {
                if (nextRSD <= frame)
                {
                    break;
                }

                VSMRenderedScoreData rsd = midiPart.GetRenderedScore(frame);
                if (null != rsd)
                {
                    float pit = 0.0f;
                    switch (com)
                    {
                        case 0:
                            pit = rsd.ExpPit;
                            break;
                        case 1:
                            pit = rsd.PbPit;
                            break;
                        case 2:
                            pit = rsd.VibPit;
                            break;
                        default:
                            break;
                    }

                    // float.MinValue marks a frame with no pitch; such frames add no point.
                    if (pit != pitNoValue)
                    {
                        // number is the key row, (pit + 6900) / 100 truncated, minus MinKeyNumber.
                        // valY starts at the centre of that row and moves up by temp *
                        // OneKeyHeight / 100, so a temp of 50 lifts the point by half a key.
                        int number = (int)((pit + 6900f) / 100f) - MainViewModel.MinKeyNumber;
                        float valY = (float)((MainViewModel.MaxKeyCount - 1 - number) * vm.OneKeyHeight + (vm.OneKeyHeight / 2.0));

                        // 半音を足して計算することでdoubleに変換可能にしている
                        double temp = (pit + 6900.0) - (number * 100);
                        double valHitRate = vm.OneKeyHeight / 100.0; ;
                        float valR = (float)(temp * valHitRate);
                        valY -= valR;

                        // Calc graph points.
                        double modroughAdjMsec = baseMsec + sequence.GetMillisecFromSample((long)frame * sequence.NumSampleInFrame, sequence.GetSamplingRate());

                        _abs1.Tick = 0;
                        // The frame's time is converted back to a tick counted from tick 0 and
                        // then to pixels with WidthPerTick, the same scale the notes use.
                        int tick = sequence.GetTickFromMillisec(_abs1, modroughAdjMsec);

                        _pt.X = tick * vm.WidthPerTick;
                        _pt.Y = valY;

                        // 前回値がnullならid=0のdrawingElementを作る
                        if (pitPrev == pitNoValue && 0 < pitchCurve.Points.Count)
                        {
                            // 先に描画要素のパスのサイズを決める
                            Canvas.SetLeft(pitchCurve, pitchCurve.Points[0].X);
                            Canvas.SetTop(pitchCurve, 0.0);
                            Canvas.SetRight(pitchCurve, pitchCurve.Points[0].X + (pitchCurve.Points[pitchCurve.Points.Count - 1].X - pitchCurve.Points[0].X));
                            Canvas.SetBottom(pitchCurve, 1.0);

                            xCanvasPitchCurve.AddElement(pitchCurve);
                            pitchCurve = new UIPitchCurve() { VM = vm, Part = midiPart, PitchCurvePen = _penPitchCurve };
                        }
                        pitchCurve.Points.Add(_pt);
                    }
                    // pitPrev holds the previous frame's value, so a gap is detected at the first
                    // valid point after it; frames without rendered data leave it unchanged.
                    pitPrev = pit;

                    // The size check runs for every frame that has rendered data, including frames
                    // without a pitch value.
                    if (0x03E8 <= pitchCurve.Points.Count)
                    {
                        // 連続点の終点をこのpointsの終点と被らせる
                        Point ptLast = pitchCurve.Points[pitchCurve.Points.Count - 1];

                        // 先に描画要素のパスのサイズを決める
                        Canvas.SetLeft(pitchCurve, pitchCurve.Points[0].X);
                        Canvas.SetTop(pitchCurve, 0.0);
                        Canvas.SetRight(pitchCurve, pitchCurve.Points[0].X + (pitchCurve.Points[pitchCurve.Points.Count - 1].X - pitchCurve.Points[0].X));
                        Canvas.SetBottom(pitchCurve, 1.0);

                        xCanvasPitchCurve.AddElement(pitchCurve);
                        pitchCurve = new UIPitchCurve() { VM = vm, Part = midiPart, PitchCurvePen = _penPitchCurve };
                        pitchCurve.Points.Add(ptLast);
                    }
                }
            }

            // The last, partly filled chunk is added after the loop.
            if (0 < pitchCurve.Points.Count)
            {
                // 先に描画要素のパスのサイズを決める
                Canvas.SetLeft(pitchCurve, pitchCurve.Points[0].X);
                Canvas.SetTop(pitchCurve, 0.0);
                Canvas.SetRight(pitchCurve, pitchCurve.Points[0].X + (pitchCurve.Points[pitchCurve.Points.Count - 1].X - pitchCurve.Points[0].X));
                Canvas.SetBottom(pitchCurve, 1.0);

                xCanvasPitchCurve.AddElement(pitchCurve);
            }
        }

        /// <summary>
        /// Draws the part's rendered audio file as vertical bars from the minimum to the maximum
        /// sample, centred on the key row of the rendered note pitch. It walks ticks from the start
        /// of rendered audio to the part end and reads the first channel only. Depending on one
        /// tick's width on screen, it draws several bars per tick or one bar per several ticks. An
        /// unreadable file draws nothing, and a frame with no rendered score data clears the whole
        /// layer and stops.
        /// </summary>
        private void InsertEmotionRenderdWave(MusicalEditorViewModel vm, WIVSMMidiPart midiPart)
        {
            WIVSMSequence sequence = vm?.Sequence;
            if (sequence == null || midiPart == null) { return; }

            WaveReader waveReader = new WaveReader();

            WaveReadError readRslt = waveReader.ReadWave(midiPart.GetRenderedFilePath(), false);
            if (WaveReadError.None != readRslt) { return; }

            var wave = new UIRenderedWave() { Part = midiPart, RenderedWavePen = _penRenderedWave };

            _abs1.Tick = 0;
            _abs2.Tick = midiPart.AbsPosition.Tick;
            // modPartOffsetMsec is the part's start time less PresendTime; sample indices are
            // measured from it.
            double modPartOffsetMsec = sequence.GetMillisecFromTick(_abs1, _abs2) - sequence.PresendTime;

            _abs2.Tick = 0;
            // The first tick drawn is the later of tick 0's time and that offset, converted back
            // to a tick.
            double modRawAdjPrerenderEndMsec = Math.Max(sequence.GetMillisecFromTick(_abs1, _abs2), modPartOffsetMsec);
            int beginTick = sequence.GetTickFromMillisec(_abs1, modRawAdjPrerenderEndMsec);

            int end = midiPart.AbsEnd.Tick;

            // Calc graph points.
            float valScaleY = 200.0f;
            bool isDetailMode = false;
            int minStart = 0;

            // CalcDrawMode sets the step from one tick's width at posTick. At 0.5 px or less,
            // coarse mode draws one bar per minStart ticks, with minStart = ceil(0.5 / width).
            // Wider ticks use detail mode, which draws minStart bars per tick, with minStart =
            // ceil(width / 0.5). Example: 0.1 px gives a bar every 5 ticks, and 2 px gives 4 bars
            // per tick.
            Action<int> CalcDrawMode = new Action<int>((posTick) =>
            {
                double thresholdPx = 0.5;
                double widthPx = vm.CalcTickToViewPosition(posTick + 1) - vm.CalcTickToViewPosition(posTick);
                if (widthPx <= thresholdPx)
                {
                    isDetailMode = false;
                    minStart = (int)Math.Ceiling(thresholdPx / widthPx);
                }
                else
                {
                    isDetailMode = true;
                    minStart = (int)Math.Ceiling(widthPx / thresholdPx); // 1Tickに何本線を引く必要があるか
                }
            });

            // Finds the tempo in effect at the part start: one exactly at the start, otherwise the
            // last one before it. If the first tempo lies after the part start, tempoNow stays
            // null and the draw mode is never recomputed. Otherwise CalcDrawMode runs again each
            // time x reaches tempoNext.
            WIVSMTempo tempoNow = null;
            WIVSMTempo tempoBefore = null;
            WIVSMTempo tempoNext = null;
            foreach (WIVSMTempo tempo in sequence.Tempos)
            {
                if (tempo.RelPosition < midiPart.AbsPosition.Tick)
                {
                    tempoBefore = tempo;    // 前のデータを見る
                    continue;
                }
                if (midiPart.AbsPosition.Tick < tempo.RelPosition)
                {
                    if (null == tempoBefore)
                    {
                        // パートの始まりより後にデータがあるのにその前にデータがない場合break
                        break;
                    }
                    tempoNow = tempoBefore;
                    break;
                }
                tempoNow = tempo;
                break;
            }

            if (null != tempoNow)
            {
                tempoNext = tempoNow.Next;
            }

            // Start処理
            CalcDrawMode(beginTick);

            // Iterate.
            int x = beginTick;
            Tuple<Point, Point> pair;
            // The extremes start at opposite ends of the sample range, so any sample read replaces
            // them; if they are still crossed after a scan, no sample was read.
            int valMinPX = 32767;
            int valMaxPX = -32768;

            long frameNum = sequence.NumSampleInFrame;
            Ralleria.VOCALOID.VSM.VSMSamplingRate rate = sequence.GetSamplingRate();

            while (x < end)
            {
                if (null != tempoNext && tempoNext.RelPosition <= x)
                {
                    tempoNext = tempoNext.Next; // 次のテンポが見つかったら次の次を見る
                    CalcDrawMode(x);            // 描画タイプを切り替える
                }

                if (isDetailMode)
                {
                    // posSample is tick x's sample index relative to the part offset; sampleDist
                    // is the milliseconds returned for the span from x to x + 1, turned into a
                    // sample count.
                    _abs1.Tick = 0;
                    _abs2.Tick = x;
                    double posMs = sequence.GetMillisecFromTick(_abs1, _abs2);
                    long posSample = sequence.GetSampleFromMillisec(posMs - modPartOffsetMsec, rate);

                    _abs1.Tick = x;
                    _abs2.Tick = x + 1;
                    double nextPosMs = sequence.GetMillisecFromTick(_abs1, _abs2);
                    long nextPosSample = sequence.GetSampleFromMillisec(nextPosMs, rate);
                    long sampleDist = nextPosSample;

                    double posPX = vm.CalcTickToViewPosition(x);
                    double nextPosPX = vm.CalcTickToViewPosition(x + 1);

                    for (int k = 0; k < minStart ; k++)
                    {
                        valMinPX = 32767;
                        valMaxPX = -32768;
                        // Sub-bar k covers samples from posSample + sampleDist * k / minStart up
                        // to one before the next sub-bar's start, minus one more. Example:
                        // posSample 1000, sampleDist 400, minStart 4 and k 1 scan samples 1100 to
                        // 1198.
                        long start = posSample + sampleDist * (k + 1) / minStart - 1;
                        for (int i = (int)(posSample + sampleDist * k / minStart); i < start; i++)
                        {
                            if (waveReader.WaveDatas[0].Length <= i)
                            {
                                // waveDataの範囲を超えた場合break
                                break;
                            }
                            if (waveReader.WaveDatas[0][i] < valMinPX) { valMinPX = waveReader.WaveDatas[0][i]; }
                            if (valMaxPX < waveReader.WaveDatas[0][i]) { valMaxPX = waveReader.WaveDatas[0][i]; }
                        }
                        // When no sample was read, for instance past the end of the data, this
                        // tick's remaining sub-bars are dropped and x still advances.
                        if (valMaxPX < valMinPX)
                        {
                            // 摘出した音声が無効な場合break
                            break;
                        }

                        // The frame of the sub-bar's first sample selects the rendered score entry
                        // whose NotePit decides the row.
                        ulong frame = (ulong)((posSample + sampleDist * k / minStart) / frameNum);
                        VSMRenderedScoreData rsd = midiPart.GetRenderedScore(frame);
                        if (null == rsd)
                        {
                            // A missing score entry clears the whole layer, including chunks
                            // already added, and ends the drawing.
                            xCanvasEmotionRenderedWave.ClearElement();
                            return;
                        }

                        if (rsd.NotePit != float.MinValue)
                        {
                            int number = (int)((rsd.NotePit + 6900f) / 100f);
                            float offsetY = (float)((MainViewModel.MaxKeyCount - 1 - number) * vm.OneKeyHeight + (vm.OneKeyHeight / 2.0));

                            _pt1.X = _pt2.X = posPX + ((nextPosPX - posPX) * k / minStart);
                            // Bars are centred on the row and scaled so that full-scale samples
                            // reach 200 px; a maximum of 16384 puts the top about 100 px above the
                            // centre.
                            _pt1.Y = offsetY - (float)(valScaleY * (valMaxPX / 32767.0f));
                            _pt2.Y = offsetY - (float)(valScaleY * (valMinPX / 32768.0f));

                            pair = Tuple.Create(_pt1, _pt2);
                            wave.Points.Add(pair);

                            // As with the pitch curve, pairs go into chunks of 1000, each added
                            // with its left and right taken from its first and last X; here the
                            // next chunk does not repeat the last pair.
                            if (wave.Points.Count >= 1000)
                            {
                                // 先に描画要素のパスのサイズを決める
                                Canvas.SetLeft(wave, wave.Points[0].Item1.X);
                                Canvas.SetTop(wave, 0.0);
                                Canvas.SetRight(wave, wave.Points[0].Item1.X + (wave.Points[wave.Points.Count - 1].Item1.X - wave.Points[0].Item1.X));
                                Canvas.SetBottom(wave, 1.0);

                                xCanvasEmotionRenderedWave.AddElement(wave);
                                wave = new UIRenderedWave() { Part = midiPart, RenderedWavePen = _penRenderedWave };
                            }
                        }
                    }
                    x++;
                }
                else
                {
                    // The coarse step is minStart ticks, shortened to end at tempoNext when that
                    // comes first, so the mode change happens at the tempo's tick. Example: x
                    // 1000, minStart 8 and a next tempo at 1005 give a step of 5.
                    int diffPosTick = 0;
                    if (null == tempoNext)
                    {
                        diffPosTick = minStart;
                    }
                    else
                    {
                        diffPosTick = tempoNext.RelPosition < x + minStart ? (int)tempoNext.RelPosition - x : minStart;
                    }
                    _abs1.Tick = 0;
                    _abs2.Tick = x;
                    double posMs = sequence.GetMillisecFromTick(_abs1, _abs2);
                    long posSample = sequence.GetSampleFromMillisec(posMs - modPartOffsetMsec, rate);

                    _abs1.Tick = x;
                    _abs2.Tick = x + diffPosTick;
                    double nextPosMs = sequence.GetMillisecFromTick(_abs1, _abs2);
                    long nextPosSample = sequence.GetSampleFromMillisec(nextPosMs, rate);
                    long sampleDist = nextPosSample;

                    // One score lookup at the step's first sample decides the row; steps without a
                    // note pitch are skipped whole.
                    ulong frame = (ulong)(posSample / frameNum);
                    VSMRenderedScoreData rsd = midiPart.GetRenderedScore(frame);
                    if (null == rsd)
                    {
                        xCanvasEmotionRenderedWave.ClearElement();
                        return;
                    }

                    if (rsd.NotePit == float.MinValue)
                    {
                        x += diffPosTick;
                        continue;
                    }

                    int number = (int)((rsd.NotePit + 6900f) / 100f);
                    float offsetY = (float)((MainViewModel.MaxKeyCount - 1 - number) * vm.OneKeyHeight + (vm.OneKeyHeight / 2.0));

                    // Calc graph points.
                    _pt1.X = _pt2.X = vm.CalcTickToViewPosition(x);

                    valMinPX = 32767;
                    valMaxPX = -32768;

                    // Every sample of the step except the last is scanned for the bar's extremes.
                    long end2 = posSample + sampleDist - 1;
                    for (long i = posSample; i < end2; i++)
                    {
                        if (waveReader.WaveDatas[0].Length <= i)
                        {
                            // waveDataの範囲を超えた場合break
                            break;
                        }
                        if (waveReader.WaveDatas[0][i] < valMinPX) { valMinPX = waveReader.WaveDatas[0][i]; }
                        if (valMaxPX < waveReader.WaveDatas[0][i]) { valMaxPX = waveReader.WaveDatas[0][i]; }
                    }
                    if (valMaxPX < valMinPX)
                    {
                        // 摘出した音声が無効な場合何もしない
                        x += diffPosTick;
                        continue;
                    }

                    _pt1.Y = offsetY - (float)(valScaleY * (valMaxPX / 32767.0f));
                    _pt2.Y = offsetY - (float)(valScaleY * (valMinPX / 32768.0f));

                    pair = Tuple.Create(_pt1, _pt2);
                    wave.Points.Add(pair);

                    if (wave.Points.Count >= 1000)
                    {
                        // 先に描画要素のパスのサイズを決める
                        Canvas.SetLeft(wave, wave.Points[0].Item1.X);
                        Canvas.SetTop(wave, 0.0);
                        Canvas.SetRight(wave, wave.Points[0].Item1.X + (wave.Points[wave.Points.Count - 1].Item1.X - wave.Points[0].Item1.X));
                        Canvas.SetBottom(wave, 1.0);

                        xCanvasEmotionRenderedWave.AddElement(wave);
                        wave = new UIRenderedWave() { Part = midiPart, RenderedWavePen = _penRenderedWave };
                    }
                    x += diffPosTick;
                }
            }

            // The last, partly filled chunk is added after the loop.
            if (0 < wave.Points.Count)
            {
                // 先に描画要素のパスのサイズを決める
                Canvas.SetLeft(wave, wave.Points[0].Item1.X);
                Canvas.SetTop(wave, 0.0);
                Canvas.SetRight(wave, wave.Points[0].Item1.X + (wave.Points[wave.Points.Count - 1].Item1.X - wave.Points[0].Item1.X));
                Canvas.SetBottom(wave, 1.0);

                xCanvasEmotionRenderedWave.AddElement(wave);
            }
        }

        /// <summary>
        /// Matching elements are collected first and removed afterwards, so the virtual child
        /// collection is not changed while it is being enumerated.
        /// </summary>
        private void RemoveNotesInPart(MusicalEditorViewModel vm, WIVSMMidiPart part)
        {
            var removeElements = new List<UIControl>();
            foreach (UIControl control in xCanvasNote.VirtualChildren)
            {
                if (control is UINote)
                {
                    var aa = (control as UINote)?.Note?.Parent?.Equals(part);
                    if (aa ?? false)
                    {
                        removeElements.Add(control);
                    }
                }
            }

            foreach (UIControl control in removeElements)
            {
                xCanvasNote.RemoveElement(control);
            }
        }

        /// <summary>
        /// Removes the first element whose note equals the given note and leaves the loop at once,
        /// so enumeration does not continue over the changed collection; any further match stays.
        /// </summary>
        private void RemoveNote(MusicalEditorViewModel vm, WIVSMNote note)
        {
            foreach (UIControl control in xCanvasNote.VirtualChildren)
            {
                if (control is UINote)
                {
                    var aa = (control as UINote)?.Note?.Equals(note);
                    if (aa ?? false)
                    {
                        xCanvasNote.RemoveElement(control);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Recreates the guide line as a vertical segment at x = 0, as tall as the guide canvas,
        /// and adds it; its horizontal position comes only from _songPosTranslate. Without an
        /// active track the canvas stays empty.
        /// </summary>
        private void DrawGuideCanvas(MusicalEditorViewModel vm)
        {
            xCanvasGuide.Children.Clear();
            if (vm?.ActiveTrack == null) { return; }

            // ガイド線を作成
            _pt1.X = 0.0;
            _pt1.Y = 0.0;
            _pt2.X = 0.0;
            _pt2.Y = xCanvasGuide.ActualHeight;

            _pathSongPos.Data = new LineGeometry() { StartPoint = _pt1, EndPoint = _pt2 };
            xCanvasGuide.Children.Add(_pathSongPos);
        }

        /// <summary>
        /// Updates only the line's height to the current guide canvas height; it does not add the
        /// path to the canvas.
        /// </summary>
        private void RedrawGuideCanvas()
        {
            // ガイド線を作成
            _pt1.X = 0.0;
            _pt1.Y = 0.0;
            _pt2.X = 0.0;
            _pt2.Y = xCanvasGuide.ActualHeight;

            _pathSongPos.Data = new LineGeometry() { StartPoint = _pt1, EndPoint = _pt2 };
        }

        /// <summary>
        /// Lowers the horizontal zoom minimum so the active part's notes can fit in the parameter
        /// viewer. It finds the latest note end among notes that start within the part. When the
        /// viewer's width at the current zoom shows fewer ticks than that end, it steps the ratio
        /// down by 0.1 from the slider's zoom until the viewer shows more ticks. The result is held
        /// between 0.1 and 1.2 and given to both the view model and the viewer's slider.
        /// </summary>
        private void OptimizeHorizontalZoomIndexMinimum(MusicalEditorViewModel vm)
        {
            WIVSMMidiPart part = (vm?.ActivePart);
            if (null == part || 0 == part.NumNotes) { return; }

            ZoomScrollViewer zoomScrollViewer = ((Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.xParameterViewer);
            if (null == zoomScrollViewer) { return; }

            WIVSMNote note = part.GetNote(0);
            int LastTick = 0;
            while(null != note)
            {
                if (part.AbsPosition.Tick <= note.AbsPosition.Tick && note.AbsPosition.Tick <= part.AbsEnd.Tick)
                {
                    if (LastTick < note.AbsEnd.Tick)
                    {
                        LastTick = note.AbsEnd.Tick;
                    }
                }
                note = note.Next;
            }

            // ピアノロール画面に表示されている小節数を計算する
            double viewportWidth = zoomScrollViewer.ActualWidth;
            if (vm.CalcViewPositionToTick(viewportWidth, false) < LastTick)
            {
                double ratio = vm.SliderHorizontalZoom;

                ratio -= 0.1;
                for (; 0.1 < ratio; ratio -= 0.1)
                {
                    // 比率が下がるほど1小節に表示する幅が小さくなる
                    double width = vm.BeatBaseWidth * ratio;

                    // 1画面で見られる小節数
                    int num1 = (int)(viewportWidth / width);
                    // Ticks visible at a ratio: each whole width of BeatBaseWidth * ratio pixels
                    // counts 480 ticks, plus the remaining pixels in proportion. Example: a 1020
                    // px viewer at a width of 50 px gives num1 20 and mod1 20 * 480 / 50 = 192, so
                    // tick2 = 9600 + 192 = 9792.
                    int mod1 = (int)((int)(viewportWidth % width) * 480 / width);

                    int tick2 = num1 * 480 + mod1;

                    // チック数で比較
                    if (LastTick < tick2)
                    {
                        break;
                    }
                }

                // Repeated subtraction of 0.1 can leave the ratio at or a little below 0.1, so the
                // lower clamp puts it back to 0.1.
                if (ratio < 0.1) { ratio = 0.1; }
                if (1.2 < ratio) { ratio = 1.2; }
                vm.HorizontalZoomMinimum = ratio;
                zoomScrollViewer.SetHorizontalSliderMinimum(ratio);
            }
        }

        /// <summary>
        /// Any song position change moves the guide line once a view model is set.
        /// </summary>
        private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
            if (null == vm) { return; }

            MoveSongPosition(vm);
        }

        private void MoveSongPosition(MusicalEditorViewModel vm)
        {
            // The guide's X is the position's tick count times WidthPerTick; for example, tick 960
            // at 0.25 px per tick gives 240 px.
            _songPosTranslate.X = (int)SongPosition * vm.WidthPerTick;
        }
    }
}
