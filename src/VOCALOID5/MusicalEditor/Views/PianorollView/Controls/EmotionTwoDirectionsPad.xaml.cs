using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditor.Views.PianorollView.Controls
{
    /// <summary>
    /// EmotionTwoDirectionsPad.xaml の相互作用ロジック
    /// The vertical pad shown while a single value is dragged up or down in Emotion mode. The
    /// logical range maps onto the pad, minimum at the bottom. The pad is placed so that the
    /// starting value lies under the pointer; positions given to it are in the coordinates of
    /// the view that holds it.
    /// </summary>
    public partial class EmotionTwoDirectionsPad : System.Windows.Controls.UserControl
    {
        private const double _padWidth = 16;
        private const double _padHeight = 128;
        private const double _controllerSize = 9;

        private readonly Ellipse _controller = new Ellipse { Width = _controllerSize, Height = _controllerSize, Fill = Brushes.White };
        private int _min;
        private int _max = 1;

        public EmotionTwoDirectionsPad()
        {
            InitializeComponent();

            Width = _padWidth;
            Height = _padHeight;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            var canvas = new Canvas { Background = new SolidColorBrush(Color.FromArgb(0x80, 0x20, 0x20, 0x20)) };
            canvas.Children.Add(_controller);
            Content = canvas;
        }

        public void SetLogicalRange(int min, int max)
        {
            _min = min;
            _max = Math.Max(max, min + 1);
        }

        /// <summary>
        /// Places the pad centred on the margin's left, with logicalY at the margin's top.
        /// </summary>
        public void SetBeginMargin(Thickness margin, double logicalY)
        {
            Margin = new Thickness(margin.Left - _padWidth / 2, margin.Top - LogicalToLocalY(logicalY), 0, 0);
        }

        /// <summary>
        /// Puts the controller at the logical value given as the margin's top.
        /// </summary>
        public void SetBeginControllerMargin(Thickness margin)
        {
            PlaceController(LogicalToLocalY(margin.Top));
        }

        /// <summary>
        /// Moves the controller to the pointer height given as the margin's top, kept on the pad.
        /// </summary>
        public void SetDragControllerMargin(Thickness margin)
        {
            PlaceController(Clamp(margin.Top - Margin.Top));
        }

        public int CalcLogicalY(double localY)
        {
            return (int)Math.Round(_max - Clamp(localY - Margin.Top) / _padHeight * (_max - _min));
        }

        private double LogicalToLocalY(double logicalY)
        {
            return Clamp((_max - logicalY) / (_max - _min) * _padHeight);
        }

        private static double Clamp(double value)
        {
            return Math.Min(Math.Max(value, 0), _padHeight);
        }

        private void PlaceController(double y)
        {
            Canvas.SetLeft(_controller, (_padWidth - _controllerSize) / 2);
            Canvas.SetTop(_controller, y - _controllerSize / 2);
        }
    }
}
