/*
 * Scissors-tool idle behavior: it adds no handlers of its own, keeps only the shared idle
 * handlers, and clears the cursor when attached.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class MasterTrackViewScissorsIdleBehavior : MasterTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Cursor = null;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }
    }
}
