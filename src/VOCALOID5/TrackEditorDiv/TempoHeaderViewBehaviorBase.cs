/*
 * Base for the tempo header's mouse behaviors. The mode, press point and starting height are
 * static, so the idle behavior can switch to height-change mode and the height-change behavior
 * reads the same state.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
    public class TempoHeaderViewBehaviorBase : Behavior<TempoHeaderView> {
        #region 固有定義とクラスフィールド
        /// <summary>
        /// ビヘイビアモード
        /// </summary>
        protected enum BehaviorMode : ushort {
            Idle = 0,
            TrackHeightChange,
        };

        /// <summary>
        /// Shared by every behavior of this type, including those on other TempoHeaderView
        /// instances.
        /// </summary>
        protected static BehaviorMode _s_Mode;
        protected static Point _s_PtButtonDown;
        protected static double _s_TrackHeight;
        #endregion

        #region フィールド
        protected TrackEditorViewModel _vm;
        #endregion

        #region イベントハンドリング
        protected override void OnAttached() {
            base.OnAttached();
            // The view model is captured once at attach time, so a later DataContext change is not
            // picked up.
            _vm = (TrackEditorViewModel)AssociatedObject.DataContext;
        }

        protected override void OnDetaching() {
            base.OnDetaching();
            _vm = null;
        }
        #endregion
    }
}
