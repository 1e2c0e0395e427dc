/*
 * Base for all tempo track mouse behaviors. They share one static mode and static press state, so
 * separate behavior objects act as a single state machine. Each behavior reacts only while Mode
 * holds its own state and hands over by setting Mode. The setter also tells the editor view model
 * whether mouse handling is idle.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region using directives

    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    #endregion

    public class TempoTrackViewBehaviorBase : Behavior<TempoTrackView>
    {
        protected enum BehaviorMode : ushort
        {
            Idle = 0,               // デフォルト
            ArrowDragWait,          // 左ボタンが押され、ドラッグ動作かどうかを見極めようとしている
            RectangleSelect,        // 矩形選択中
            TempoInsertWait,        // 左ボタンが押され、ドラッグシーケンスに移るかどうかを見極めようとしている
            TempoInsert,            // テンポ挿入中
            TempoMoveWait,          // 左ボタンが押され、ドラッグシーケンスに移るかどうかを見極めようとしている
            TempoMove,              // テンポ移動中
            SongPositionJump        // ポジションカーソルをジャンプする
        }

        private static BehaviorMode _s_Mode = BehaviorMode.Idle;

        /// <summary>
        /// Half the width and height of the dead zone, because Rect.Inflate adds it on every side.
        /// </summary>
        protected static readonly Size _s_SizeAsobi = new Size(2, 2);


        protected static Point _s_PtDownOnView;
        protected static Rect _s_RectAsobiOnView;

        protected static Point _s_PtDownOnViewCanvasGrid;

        protected static bool _s_IsPressedCtrlKey;
        protected static bool _s_OrgIsSelected;

        protected static UITempoBreakPoint _s_TargetTempo = null;
        protected TrackEditorViewModel _vm;

        protected static Cursor _s_DefaultCursor = null;

        protected BehaviorMode Mode
        {
            get => _s_Mode;
            set
            {
                _s_Mode = value;
                // The setter dereferences _vm, so Mode can be set only between OnAttached and
                // OnDetaching of this instance.
                _vm.EditorMode.IsIdleMouseOperation = (_s_Mode == BehaviorMode.Idle);
            }
        }

        #region internal methods

        protected override void OnAttached()
        {
            base.OnAttached();
            _vm = (TrackEditorViewModel)AssociatedObject.DataContext;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            _vm = null;
        }

        #endregion
    }
}
