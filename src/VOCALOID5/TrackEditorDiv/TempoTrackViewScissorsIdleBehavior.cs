/*
 * Resting state of the scissors tool on the tempo track: only the shared idle handling applies,
 * and attaching resets the cursor to the system default.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region using directives

    using System.Windows.Input;

    #endregion

    public class TempoTrackViewScissorsIdleBehavior : TempoTrackViewIdleBehaviorBase
    {
        #region internal methods

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Cursor = null;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        #endregion
    }
}
