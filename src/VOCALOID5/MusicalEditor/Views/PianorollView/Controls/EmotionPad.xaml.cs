using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditor.Views.PianorollView.Controls
{
    /// <summary>
    /// EmotionAllDirectionsPad.xaml の相互作用ロジック
    /// The pad shown while a value pair is dragged in Emotion mode (vibrato rate on X, depth on
    /// Y). The logical ranges map onto the pad, minimum at the left and bottom. The pad is placed
    /// so that the starting values lie under the pointer; positions given to it are in the
    /// coordinates of the view that holds it.
    /// </summary>
    public partial class EmotionAllDirectionsPad : System.Windows.Controls.UserControl
    {
        private const double _padSize = 128;
        private const double _controllerSize = 9;

        private readonly Ellipse _controller = new Ellipse { Width = _controllerSize, Height = _controllerSize, Fill = Brushes.White };
        private int _minX;
        private int _maxX = 1;
        private int _minY;
        private int _maxY = 1;

        public EmotionAllDirectionsPad()
        {
            InitializeComponent();

            Width = _padSize;
            Height = _padSize;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            var canvas = new Canvas { Background = new SolidColorBrush(Color.FromArgb(0x80, 0x20, 0x20, 0x20)) };
            canvas.Children.Add(_controller);
            Content = canvas;
        }

        public void SetLogicalRange(int minX, int maxX, int minY, int maxY)
        {
            _minX = minX;
            _maxX = Math.Max(maxX, minX + 1);
            _minY = minY;
            _maxY = Math.Max(maxY, minY + 1);
        }

        /// <summary>
        /// Places the pad so that (logicalX, logicalY) lies at the margin's left and top.
        /// </summary>
        public void SetBeginMargin(Thickness margin, double logicalX, double logicalY)
        {
            Margin = new Thickness(margin.Left - LogicalToLocalX(logicalX), margin.Top - LogicalToLocalY(logicalY), 0, 0);
        }

        /// <summary>
        /// Puts the controller at the logical values given as the margin's left and top.
        /// </summary>
        public void SetBeginControllerMargin(Thickness margin)
        {
            PlaceController(LogicalToLocalX(margin.Left), LogicalToLocalY(margin.Top));
        }

        /// <summary>
        /// Moves the controller to the pointer given as the margin's left and top, kept on the pad.
        /// </summary>
        public void SetDragControllerMargin(Thickness margin)
        {
            PlaceController(Clamp(margin.Left - Margin.Left), Clamp(margin.Top - Margin.Top));
        }

        public int CalcLogicalX(double localX)
        {
            return (int)Math.Round(_minX + Clamp(localX - Margin.Left) / _padSize * (_maxX - _minX));
        }

        public int CalcLogicalY(double localY)
        {
            return (int)Math.Round(_maxY - Clamp(localY - Margin.Top) / _padSize * (_maxY - _minY));
        }

        private double LogicalToLocalX(double logicalX)
        {
            return Clamp((logicalX - _minX) / (_maxX - _minX) * _padSize);
        }

        private double LogicalToLocalY(double logicalY)
        {
            return Clamp((_maxY - logicalY) / (_maxY - _minY) * _padSize);
        }

        private static double Clamp(double value)
        {
            return Math.Min(Math.Max(value, 0), _padSize);
        }

        private void PlaceController(double x, double y)
        {
            Canvas.SetLeft(_controller, x - _controllerSize / 2);
            Canvas.SetTop(_controller, y - _controllerSize / 2);
        }
    }
}
