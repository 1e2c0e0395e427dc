using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// One stretch of the rendered pitch curve. Points are in canvas coordinates; the element
    /// sits at its first point, so drawing subtracts its own left.
    /// </summary>
    public class UIPitchCurve : UIControl
    {
        public MusicalEditorViewModel VM { get; set; }

        public WIVSMMidiPart Part { get; set; }

        public Pen PitchCurvePen { get; set; }

        public List<Point> Points { get; } = new List<Point>();

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (Points.Count < 2)
            {
                return;
            }
            double left = Canvas.GetLeft(this);
            double top = Canvas.GetTop(this);
            var geometry = new StreamGeometry();
            using (var gc = geometry.Open())
            {
                gc.BeginFigure(new Point(Points[0].X - left, Points[0].Y - top), false, false);
                for (int i = 1; i < Points.Count; i++)
                {
                    gc.LineTo(new Point(Points[i].X - left, Points[i].Y - top), true, false);
                }
            }
            geometry.Freeze();
            dc.DrawGeometry(null, PitchCurvePen, geometry);
        }
    }
}
