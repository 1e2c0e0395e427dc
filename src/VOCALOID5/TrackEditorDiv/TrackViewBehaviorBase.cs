/*
 * Holds the mouse-gesture state shared by all TrackView behaviors: one static mode that acts as a
 * state machine across behavior instances, plus static hit-test results and press positions. Each
 * derived behavior subscribes its own mouse handlers in OnAttached. It ignores events unless Mode
 * equals its own state, and it moves the gesture on by assigning Mode. Writing Mode also tells the
 * view model whether the mouse is idle. The view model is taken from the DataContext on attach and
 * dropped on detach.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Ralleria.VOCALOID;
    using Ralleria.VOCALOID.VOCALOID5;

    using Ralleria.VOCALOID.VSM;
    using System.Windows.Interactivity;

    /// <summary>
    /// All of the behaviour of TrackView must inherit this class.
    /// </summary>
    public class TrackViewBehaviorBase : Behavior<TrackView>
    {
        /// <summary>
        /// Each member names one step of a mouse gesture, and exactly one is current at a time
        /// through Mode.
        /// </summary>
        protected enum BehaviorMode:UInt16
        {
            Idle,
            IsDoubleClick,

            ArrowDragWait,
            RectangleSelect,
            MIDIPartInsertWait,
            MIDIPartInsert,
            PartMoveWait,
            PartMove,
            PartResizeLeft,
            PartResizeRight,
            MIDIPartDivide,
            AudioPartDivide,
            BreakPointInsertWait,
            TrackVolumeInsert,
            PanpotInsert,
            BreakPointMoveWait,
            TrackVolumeMove,
            PanpotMove,

            // arrow Drag
            SongPositionJump,
        }

        /// <summary>
        /// This field is static, so one mode is shared by every instance of every derived behavior;
        /// a state set by one behavior is what another behavior's guard tests.
        /// </summary>
        private static BehaviorMode _s_Mode = BehaviorMode.Idle;

        protected BehaviorMode Mode {
            get { return _s_Mode; }
            set {
                _s_Mode = value;
                // IsIdleMouseOperation is true only for Idle, so the wait states also count as a
                // mouse operation in progress. The setter uses _vm, so Mode may only be set while
                // attached to a view whose DataContext is a TrackEditorViewModel.
                _vm.EditorMode.IsIdleMouseOperation = (_s_Mode == BehaviorMode.Idle);
            }
        }

        /// <summary>
        /// A 2 by 2 tolerance size; the wait behaviors treat movement that stays inside
        /// _s_RectAsobiTrackView as no drag.
        /// </summary>
        protected static readonly Size _s_SizeAsobi = new Size(2, 2);
        protected static Point _s_PtDownTrackView;
        protected static Rect _s_RectAsobiTrackView;
        protected static Point _s_PtDownTrackViewGuideCanvas;
        protected static Point _s_PtDownTrackControlCanvasGrid;

        /// <summary>
        /// These targets are static like the mode, so every behavior reads the same lane, part and
        /// break point for the current gesture.
        /// </summary>
        protected static TrackControlLaneControlBase _s_TargetTrackControl = null;
        protected static UInt64 _s_TargetTrackIndex = 0;
        protected static UInt64 _s_TargetLastTrackIndex = 0;
        protected static Grid _s_TargetTrackControlCanvasGrid  = null;
        protected static UIPartBase _s_TargetUIPart = null;
        protected static bool _s_IsEdgeLeft = false;
        protected static bool _s_IsEdgeRight = false;
        protected static UIBreakPoint _s_TargetUIBreakPoint = null;

        protected static bool _s_IsPressedCtrlKey;
        protected static bool _s_OrgIsSelected;

        protected static Cursor _s_DefaultCursor = null;

        protected TrackEditorViewModel _vm;

        protected override void OnAttached()
        {
            base.OnAttached();
            // This is set once on attach; a later DataContext change is not picked up, and a
            // DataContext of another type leaves _vm null.
            _vm = AssociatedObject.DataContext as TrackEditorViewModel;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            _vm = null;
        }
    }
}
