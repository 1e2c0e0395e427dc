using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Base of the elements drawn on the editor canvases: a position in ticks and the scale and
    /// height of the view they are drawn for.
    /// </summary>
    public class UIControl : Control
    {
        public int Time { get; set; }

        public double WidthPerTick { get; set; }

        public double ViewHeight { get; set; }
    }
}
