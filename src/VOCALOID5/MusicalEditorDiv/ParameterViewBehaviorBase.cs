/*
 * Base of the parameter-control mouse behaviors. It holds the editing state machine and the press
 * data in static fields, so every instance of every subclass shares one Mode, target and press
 * point. A state that one behavior enters on a press is the state another one reacts to.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class ParameterViewBehaviorBase : Behavior<ParameterControl>
    {
        protected enum BehaviorMode : ushort
        {
            Idle = 0,               // 雑多な操作

            IsDoubleClick,          // *ダブルクリック判定中
            ParameterSingleSelect,  // 単一のパラメータ位置(Pitch / Mouth)を選択する
            ParameterShiftSelect,   // 単一のパラメータ位置を選択 (SHIFT修飾子)
            ParameterCtrlSelect,    // 単一のパラメータ位置を選択 (CTRL修飾子)
            RectangleSelect,        // *ドラッグ四角範囲選択

            ParameterInsertWait,    // パラメータ挿入QUEUEリング
            ParameterInsert,        // パラメータ挿入
            ParameterMoveWait,      // パラメータ移動QUEUEリング
            ParameterMove,          // パラメータ移動
            SongPositionJump,       // 再生位置ジャンプ
        };

        private static BehaviorMode _s_Mode;
        protected BehaviorMode Mode
        {
            get => _s_Mode;
            set
            {
                _s_Mode = value;
                // Besides storing the value, the setter mirrors whether the mode is Idle into the
                // editor view model when the DataContext is one, so the rest of the editor can see
                // that a mouse operation is under way.
                var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
                if (vm != null)
                {
                    vm.EditorMode.IsIdleMouseOperation = (_s_Mode == BehaviorMode.Idle);
                }
            }
        }

        protected static Point _s_PtDownParameterControl;
        protected static UIControl _s_targetControl;
        protected static bool _s_OrgIsSelected;

        protected static int _s_HorizontalOffset;
        protected static int _s_VerticalOffset;

        protected override void OnAttached()
        {
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }
    }
}
