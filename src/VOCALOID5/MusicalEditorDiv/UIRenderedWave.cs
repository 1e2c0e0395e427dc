using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// One stretch of the rendered wave drawn in Emotion mode: a vertical line from each pair's
    /// maximum to its minimum. Points are in canvas coordinates; the element sits at its first
    /// point, so drawing subtracts its own left.
    /// </summary>
    public class UIRenderedWave : UIControl
    {
        public WIVSMMidiPart Part { get; set; }

        public Pen RenderedWavePen { get; set; }

        public List<Tuple<Point, Point>> Points { get; } = new List<Tuple<Point, Point>>();

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (Points.Count == 0)
            {
                return;
            }
            double left = Canvas.GetLeft(this);
            double top = Canvas.GetTop(this);
            var geometry = new StreamGeometry();
            using (var gc = geometry.Open())
            {
                foreach (Tuple<Point, Point> pair in Points)
                {
                    gc.BeginFigure(new Point(pair.Item1.X - left, pair.Item1.Y - top), false, false);
                    gc.LineTo(new Point(pair.Item2.X - left, pair.Item2.Y - top), true, false);
                }
            }
            geometry.Freeze();
            dc.DrawGeometry(null, RenderedWavePen, geometry);
        }
    }
}
