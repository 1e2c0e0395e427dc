/*
 * Waits after a single click on empty header space, while _s_Mode is SpaceDragWait, to tell a
 * plain click from the start of a rectangle selection. Moving beyond the dead zone built at the
 * press begins the rectangle and hands over to RectangleSelect. Releasing the button or losing
 * capture before that simply returns to Idle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class HeaderViewSpaceDragWaitBehavior
        : HeaderViewBehaviorBase
    {
        /// <summary>
        /// アタッチ/デタッチ
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }


        /// <summary>
        /// マウスが移動した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.SpaceDragWait)
            {
                return;
            }

            System.Windows.Point point = args.GetPosition(AssociatedObject);

            // 押した場所の周りは、一見移動していても無視する
            if (_s_RectAsobiHeaderView.Contains(point))
            {
                return;
            }

            // The rectangle is begun at the current pointer position; later moves in the
            // rectangle-select state draw it from the press point stored in _s_PtDownHeaderView.
            AssociatedObject.BeginRectangleSelection(point);
            _s_Mode = BehaviorMode.RectangleSelect;
        }

        /// <summary>
        /// マウスの左ボタンを離した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.SpaceDragWait)
            {
                return;
            }

            // A release inside the dead zone is a plain click on space, and the selection was
            // already cleared at press time unless Ctrl was held. Idle is set first, so the
            // LostMouseCapture raised by the release is ignored.
            _s_Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// マウスキャプチャーを失った時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (_s_Mode != BehaviorMode.SpaceDragWait)
            {
                return;
            }
            // Capture was lost before any drag, for example through Escape, so the gesture just
            // ends.
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
