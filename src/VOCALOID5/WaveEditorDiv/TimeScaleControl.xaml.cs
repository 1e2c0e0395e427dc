/*
 * Draws a seconds ruler over the wave editor: a baseline, a tick and an m:ss label for every
 * second that fits in the view width. TimeScaleControl hosts one TimeScaleDraw on its canvas,
 * hands it the WaveEditorViewModel on the InitializeAfterLoaded update, resizes it with the
 * control, and makes it redraw on active-part, zoom and general update notifications. Nothing is
 * drawn until that view model is set and its active part has a wave file path.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv
{
    public class TimeScaleDraw : Control
    {
        public WaveEditorViewModel _vm { private get; set; }

        /// <summary>
        /// The static _color is initialised before any instance field, so both brushes get that
        /// colour though it is declared below them.
        /// </summary>
        SolidColorBrush _brush = new SolidColorBrush(_color);
        Pen _pen = new Pen(new SolidColorBrush(_color), 1);

        static Color _color = Color.FromRgb(201, 202, 202);

        /// <summary>
        /// Scratch points reused while building the geometries in OnRender.
        /// </summary>
        Point _pt1;
        Point _pt2;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if(_vm?.ActivePart == null) { return; }

            var path = _vm.ActivePart.GetWaveFilePath();
            if (string.IsNullOrEmpty(path)) { return; }


            double viewCanvasHorizontalZoom = _vm.ViewCanvasHorizontalZoom;


            var baseLineGeometry = new StreamGeometry();

            using (var ctx = baseLineGeometry.Open())
            {
                _pt1.X = 0; _pt1.Y = 0;
                ctx.BeginFigure(_pt1, false, false);

                _pt2.X = _vm.ViewWidth; _pt2.Y = 0;
                ctx.LineTo(_pt2, true, true);
            }
            baseLineGeometry.Freeze();

            dc.DrawGeometry(_brush, _pen, baseLineGeometry);


            int showSeconds = 0;

            var tickGeometry = new StreamGeometry();
            using (var ctx = tickGeometry.Open())
            {
                _pt1.Y = 2;
                _pt2.Y = 6;

                // One second spans 100 * zoom pixels, offset by 1.5. With zoom 1 and a view width
                // of 350, ticks fall at 1.5, 101.5, 201.5 and 301.5, so four are drawn.
                while (_vm.ViewWidth > showSeconds * 100d * viewCanvasHorizontalZoom + 1.5f)
                {
                    _pt1.X = _pt2.X = showSeconds * 100d * viewCanvasHorizontalZoom + 1.5f;
                    ctx.BeginFigure(_pt1, false, false);
                    ctx.LineTo(_pt2, true, true);
                    showSeconds++;
                }
            }
            tickGeometry.Freeze();

            dc.DrawGeometry(_brush, _pen, tickGeometry);


            Brush textStrokeBrush = FindResource("PianorollHeaderTextStrokeBrush") as Brush;
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            showSeconds = 0;
            while (_vm.ViewWidth > showSeconds * 100d * viewCanvasHorizontalZoom + 1.5f)
            {
                // Minutes then two-digit seconds: 75 seconds gives "1:15"; minutes are not padded,
                // so 600 seconds gives "10:00".
                var formattedText = new FormattedText(string.Format("{0}:{1}", showSeconds / 60, (showSeconds % 60).ToString("00")),
                          System.Globalization.CultureInfo.CurrentCulture,
                          FlowDirection.LeftToRight,
                          typeface,
                          8d,
                          textStrokeBrush
                );
                // Labels use the same loop bound as the ticks and sit 3 pixels right of each tick.
                _pt1.X = showSeconds * 100d * viewCanvasHorizontalZoom + 1.5f + 3f;
                _pt1.Y = 3;
                dc.DrawText(formattedText, _pt1);

                showSeconds++;
            }
        }
    }

    /// <summary>
    /// TimeScaleControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TimeScaleControl : ViewBase
    {
        TimeScaleDraw _draw;

        public double ViewCanvasHorizontalZoom
        {
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }

        public TimeScaleControl() : base()
        {
            InitializeComponent();

            _draw = new TimeScaleDraw();
            Canvas.SetLeft(_draw, 0);
            Canvas.SetTop(_draw, 0);
            xCanvasTimeScale.Children.Add(_draw);

            this.SizeChanged += OnViewSizeChanged;
            this.Loaded += TimeScaleControlLoaded;
        }

        void TimeScaleControlLoaded(object sender, RoutedEventArgs args)
        {
            this.ViewBaseLoaded();
            // Unsubscribes itself so ViewBaseLoaded runs only on the first Loaded event.
            this.Loaded -= TimeScaleControlLoaded;
        }
        
        void OnViewSizeChanged(object sender, SizeChangedEventArgs args)
        {
            double width = this.ActualWidth, height = this.ActualHeight;
            // Zero sizes, as before layout, are ignored so the drawing keeps its last size.
            if (width > 0 && height > 0)
            {
                _draw.Width = width;
                _draw.Height = height;
                _draw.InvalidateVisual();
            }
        }

        protected override void UpdateView(
            object sender,
            UpdateViewTypeFlag typeFlags,
            UpdateObserverNotifyEventArgs observer = null,
            object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }

            var vm = this.DataContext as WaveEditorViewModel;
            if (vm == null)
            {
                return;
            }

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.InitializeAfterLoaded:
                    // Until this runs, _draw._vm is null and OnRender draws nothing.
                    _draw._vm = vm;
                    break;
                case UpdateViewTypeFlag.ActiveChange:
                case UpdateViewTypeFlag.HorizontalZoomed:
                case UpdateViewTypeFlag.Updated:
                    {
                        // Redraws only when the view model has both an active part and a wave
                        // reader.
                        if (vm.ActivePart!= null && vm.WaveReader != null)
                        {
                            _draw.InvalidateVisual();
                        }
                    }
                    break;
            }
        }


        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            DependencyProperty.Register("ViewCanvasHorizontalZoom", typeof(double), typeof(TimeScaleControl),
            new PropertyMetadata(1.0d, (d, e) =>
            {
            }));
    }
}
