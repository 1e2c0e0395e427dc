using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Base of the editor view models: the zoom at start and the zoom slider limits. The piano
    /// roll lowers HorizontalZoomMinimum to fit its song.
    /// </summary>
    public class EditorViewModelBase : DependencyObject
    {
        public double InitialHorizontalZoom { get; set; }

        public double InitialVerticalZoom { get; set; }

        public double HorizontalZoomMinimum { get; set; } = 0.1;

        public double HorizontalZoomMaximum { get; set; } = 10.0;

        public double VerticalZoomMinimum { get; set; } = 0.5;

        public double VerticalZoomMaximum { get; set; } = 3.0;
    }
}
