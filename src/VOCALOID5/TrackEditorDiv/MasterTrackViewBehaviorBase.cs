/*
 * Base class for the master track mouse behaviors. Mode and the press-related fields are static,
 * so every behavior instance shares one state machine and hands a gesture on by changing Mode.
 * Only the view model reference is per instance.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class MasterTrackViewBehaviorBase : Behavior<MasterTrackView>
    {
        protected enum BehaviorMode : ushort
        {
            Idle,
            ArrowDragWait,
            RectangleSelect,
            BreakPointInsertWait,
            BreakPointInsert,
            BreakPointMoveWait,
            BreakPointMove,
            SongPositionJump,
        }
        static private BehaviorMode _s_Mode = BehaviorMode.Idle;
        protected BehaviorMode Mode
        {
            get { return _s_Mode; }
            // Setting the mode also publishes to EditorMode whether the mouse is idle, so it needs
            // _vm and works only while attached.
            set
            {
                _s_Mode = value;
                _vm.EditorMode.IsIdleMouseOperation = (_s_Mode == BehaviorMode.Idle);
            }
        }

        protected static readonly Size _s_SizeAsobi = new(2, 2);
        protected static Point _s_PtDownOnView;
        protected static Rect _s_RectAsobiOnView;

        protected static Point _s_PtDownOnViewCanvasGrid;
        protected static UIBreakPoint _s_TargetBreakPoint = null;
        protected static Cursor _s_DefaultCursor = null;

        protected static bool _s_IsPressedCtrlKey;
        protected static bool _s_OrgIsSelected;

        protected TrackEditorViewModel _vm;

        protected override void OnAttached()
        {
            base.OnAttached();
            // The explicit cast throws if DataContext is of another type at attach time.
            _vm = ((TrackEditorViewModel)AssociatedObject.DataContext);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            _vm = null;
        }
    }
}
