/*
 * Keeps one mouse mode for the emotion behaviors on a ParameterControl. The mode is static, so
 * every instance shares it. Setting the mode also tells the editor view model whether the mode is
 * Idle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Point = System.Windows.Point;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class ParameterViewEmotionBehaviorBase : Behavior<ParameterControl>
    {
        /// <summary>
        /// Shared by all behavior instances. It starts as Idle, the enum's zero value.
        /// </summary>
        private static ParameterViewEmotionBehaviorBase.BehaviorMode _s_Mode;
        protected static Point _s_PtDownParameterControl;
        protected static UIControl _s_targetControl;

        protected ParameterViewEmotionBehaviorBase.BehaviorMode Mode
        {
            get => ParameterViewEmotionBehaviorBase._s_Mode;
            set
            {
                ParameterViewEmotionBehaviorBase._s_Mode = value;
                // The static mode is stored even when there is no view model; only the copy to the
                // view model is skipped.
                if (!(this.AssociatedObject.DataContext is MusicalEditorViewModel dataContext))
                    return;
                dataContext.EditorMode.IsIdleMouseOperation = ParameterViewEmotionBehaviorBase._s_Mode == ParameterViewEmotionBehaviorBase.BehaviorMode.Idle;
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        protected enum BehaviorMode : ushort
        {
            Idle,
        }
    }
}
