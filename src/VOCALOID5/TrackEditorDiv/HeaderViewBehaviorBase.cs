/*
 * Base behavior for mouse handling on a HeaderView. It defines the modes a header interaction can
 * be in. The mode, press positions, pressed-key flags, dragged header and tracks, and adorners are
 * held in static fields, so every attached instance and subclass shares one interaction state.
 * Each instance keeps only its own view model, taken from the associated view's DataContext on
 * attach and cleared on detach.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// HeaderViewに対するマウスの挙動を担うビヘイビア
    /// </summary>
    public class HeaderViewBehaviorBase : Behavior<HeaderView>
    {
        #region inner type
        /// <summary>
        /// ビヘイビア内の状態種別
        /// </summary>
        protected enum BehaviorMode : ushort
        {
            /// <summary>
            /// 何もしていない
            /// </summary>
            Idle,
            /// <summary>
            /// ダブルクリック
            /// </summary>
            IsDoubleClickSpace,
            /// <summary>
            /// （顕現領域内部の）空白をドラッグしつつある最中
            /// </summary>
            SpaceDragWait,
            /// <summary>
            /// （顕現領域外部の）空白をドラッグして矩形を動かしている
            /// </summary>
            RectangleSelect,
            /// <summary>
            /// トラックをドラッグ開始前
            /// </summary>
            TrackDragWait,
            /// <summary>
            /// トラックをドラッグして移動している
            /// </summary>
            TracksDrag,
            /// <summary>
            /// トラックの高さを変更している
            /// </summary>
            TrackLaneHeightChange,
            /// <summary>
            /// Volumeの高さを変更している
            /// </summary>
            VolumeLaneHeightChange,
            /// <summary>
            /// Panpotの高さを変更している
            /// </summary>
            PanpotLaneHeightChange,
        }
        #endregion

        #region static members

        /// <summary>
        /// ビヘイビア内部の状態を示すビット値
        /// </summary>
        protected static BehaviorMode _s_Mode = BehaviorMode.Idle;

        /// <summary>
        /// A fixed 2 by 2 size, shared by all instances.
        /// </summary>
        protected static readonly Size _s_SizeAsobi = new Size(2.0, 2.0);

        protected static Point _s_PtDownHeaderView, _s_PtDownHeaderControl;
        protected static Rect _s_RectAsobiHeaderView;

        /// <summary>
        /// Ctrlキーが押下中かを示すフラグ
        /// </summary>
        /// <remarks>ドラッグ中の一時変数とは異なることに注意</remarks>
        protected static bool _s_IsPressedCtrlKey;

        /// <summary>
        /// Shiftキーが押下中かを示すフラグ
        /// </summary>
        /// <remarks>ドラッグ中の一時変数とは異なることに注意</remarks>
        protected static bool _s_IsPressedShiftKey;

        /// <summary>
        /// ドラッグの状態系
        /// </summary>
        protected static HeaderControlBase _s_HeaderControl = null;
        protected static List<WIVSMTrack> _s_Tracks = null;

        /// <summary>
        /// Both adorners are held statically, so at most one of each is referenced across all
        /// header views at a time.
        /// </summary>
        protected static DragUserControlAdorner _s_DragAdorner = null;
        protected static HeaderInsertionAdorner _s_InsertionAdorner = null;

        protected static double _s_Height;
        #endregion

        #region Binding property

        /// <summary>
        /// トラックエディター画面用のViewModel
        /// </summary>
        protected TrackEditorViewModel _vm;
        #endregion

        #region ビヘイビアで実装するインターフェイス
        /// <summary>
        /// ビヘイビアを関連付けられたオブジェクトにアタッチする際に起動するイベント
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // A hard cast: a DataContext of another type throws InvalidCastException, and a null
            // DataContext leaves _vm null. The DataContext is read only at attach time.
            _vm = (TrackEditorViewModel)AssociatedObject.DataContext;
        }
        /// <summary>
        /// ビヘイビアを関連付けられたオブジェクトからデタッチする際に起動するイベント
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Clears only this instance's view model; the static drag state is left unchanged.
            _vm = null;
        }
        #endregion
    }
}
