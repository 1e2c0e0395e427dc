using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Base of the editor scroll viewers. IsEnableAutoScroll turns false when the user scrolls
    /// by wheel or scroll bar; the divisions read it on ScrollChanged to pause auto scroll during
    /// playback, and set it true again.
    /// </summary>
    public class ScrollViewerBase : ScrollViewer
    {
        public bool IsEnableAutoScroll { get; set; } = true;

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            IsEnableAutoScroll = false;
            base.OnMouseWheel(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (e.OriginalSource is ScrollBar || (e.OriginalSource as DependencyObject)?.FindAncestor<ScrollBar>() != null)
            {
                IsEnableAutoScroll = false;
            }
            base.OnPreviewMouseDown(e);
        }
    }
}
