/*
 * Draws the wave editor's waveform. WaveViewControl shows a WaveCanvas as its content and gives it
 * the view model when the view reports InitializeAfterLoaded. On activation, a horizontal zoom or
 * a forced redraw, the control takes the view model's ViewWidth as its width and asks the canvas
 * to repaint. The canvas reduces each channel's 16-bit samples to one vertical min-to-max line per
 * pixel column, stacking the channels in equal lanes. It draws only the columns inside the
 * viewport last passed to UpdateViewportBinary, collecting every line into one frozen
 * StreamGeometry drawn with a single shared pen.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv
{
    /// <summary>
    /// Draws the active part's wave, one min/max line per pixel column and channel, for the part
    /// of the view inside the viewport.
    /// </summary>
    public class WaveCanvas : FrameworkElement
    {
        /// <summary>
        /// Until WaveViewControl sets this on InitializeAfterLoaded, OnRender finds no reader and
        /// draws nothing.
        /// </summary>
        public WaveEditorViewModel _vm { private get; set; }

        /// <summary>
        /// An empty rect means no viewport is known, so OnRender draws across the whole WaveWidth.
        /// </summary>
        private Rect _viewport = Rect.Empty;
        private static readonly Pen _pen = CreatePen();

        private static Pen CreatePen()
        {
            // Freezing makes the pen unmodifiable, so one static instance can serve every canvas.
            Pen pen = new Pen(new SolidColorBrush(Color.FromRgb(201, 202, 202)), 1.0);
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Only stores the range; it takes effect in the OnRender that InvalidateVisual schedules.
        /// </summary>
        public void UpdateViewportBinary(Rect viewport)
        {
            _viewport = viewport;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            WaveReader reader = _vm?.WaveReader;
            if (reader == null || reader.WaveDatas.Count == 0) { return; }

            // Channel 0 gives the frame count, and the other channels are read with the same
            // indices, so each must hold at least that many samples.
            int frames = reader.WaveDatas[0].Length;
            double width = _vm.WaveWidth;
            if (frames == 0 || width <= 0.0 || ActualHeight <= 0.0) { return; }

            double left = 0.0, right = width;
            if (!_viewport.IsEmpty)
            {
                // Clamps the viewport to the wave, for example a viewport from -20 to 300 over a
                // width of 250 draws columns 0 to 250.
                left = Math.Max(0.0, _viewport.Left);
                right = Math.Min(width, _viewport.Right);
            }

            int channels = reader.WaveDatas.Count;
            double laneHeight = ActualHeight / channels;
            // For example, 44100 frames over 441 pixels give 100 frames per column.
            double framesPerPixel = frames / width;

            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                for (int ch = 0; ch < channels; ++ch)
                {
                    short[] data = reader.WaveDatas[ch];
                    // With a height of 200 and 2 channels, the lanes are 100 high and centred at
                    // 50 and 150.
                    double center = laneHeight * (ch + 0.5);
                    // A full-scale sample of -32768 moves the line by exactly half a lane, 50
                    // pixels in the example above.
                    double scale = laneHeight / 2.0 / 32768.0;
                    for (double x = Math.Floor(left); x < right; x += 1.0)
                    {
                        int begin = (int)(x * framesPerPixel);
                        // Column x covers frames from x*fpp up to (x+1)*fpp and always takes at
                        // least one frame. With 0.5 frames per pixel, column 3 reads only frame 1.
                        int end = Math.Min(frames, Math.Max(begin + 1, (int)((x + 1.0) * framesPerPixel)));
                        if (begin >= frames) { break; }

                        // The starting values are inverted so that the first sample sets both min
                        // and max.
                        short min = short.MaxValue, max = short.MinValue;
                        for (int i = begin; i < end; ++i)
                        {
                            if (data[i] < min) { min = data[i]; }
                            if (data[i] > max) { max = data[i]; }
                        }
                        // The +0.5 centres the line on the pixel. Y is subtracted because screen y
                        // grows downward.
                        ctx.BeginFigure(new Point(x + 0.5, center - max * scale), false, false);
                        // The extra pixel keeps a flat column (min equal to max) visible as a
                        // 1-pixel stroke.
                        ctx.LineTo(new Point(x + 0.5, center - min * scale + 1.0), true, false);
                    }
                }
            }
            geometry.Freeze();
            dc.DrawGeometry(null, _pen, geometry);
        }
    }

    /// <summary>
    /// The wave area of the wave editor; it follows the view model's view width.
    /// </summary>
    public class WaveViewControl : ViewBase
    {
        public WaveCanvas xCanvasWave { get; } = new WaveCanvas();

        public WaveViewControl() : base()
        {
            Content = xCanvasWave;
            Loaded += WaveViewControlLoaded;
        }

        void WaveViewControlLoaded(object sender, RoutedEventArgs args)
        {
            this.ViewBaseLoaded();
            // Unsubscribing makes ViewBaseLoaded run on the first Loaded only, even if the control
            // is loaded again.
            this.Loaded -= WaveViewControlLoaded;
        }

        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            var vm = DataContext as WaveEditorViewModel;
            if (vm == null) { return; }

            // A switch matches exact values only, so a value combining several flags reaches no
            // case and is ignored.
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.InitializeAfterLoaded:
                    xCanvasWave._vm = vm;
                    break;
                case UpdateViewTypeFlag.Active:
                case UpdateViewTypeFlag.HorizontalZoomed:
                case UpdateViewTypeFlag.ForceDrawWave:
                    Width = vm.ViewWidth;
                    xCanvasWave.InvalidateVisual();
                    break;
            }
        }
    }
}
