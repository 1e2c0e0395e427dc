using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// A note of a part other than the active one, drawn as a plain bar.
    /// </summary>
    public class UIBackgroundNote : UIControl
    {
        public WIVSMNote Note { get; set; }

        public int Length { get; set; }

        public int Number { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            dc.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));
        }
    }
}
