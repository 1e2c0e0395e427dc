/*
 * Decides what a press on a parameter item turns into while Mode is ParameterMoveWait. The first
 * mouse move tries to create the move thumbnail for _s_targetControl at the press point. If that
 * succeeds, the mode becomes ParameterMove and ParameterViewParameterMoveBehavior takes over;
 * otherwise the gesture ends in Idle. A release with no move in between turns the press into a
 * single selection, and losing capture returns to Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// 演奏パラメーター移動待機中のビヘイビア。
    /// </summary>
    public class ParameterViewParameterMoveWaitBehavior : ParameterViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }


      #region イベント処理

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterMoveWait)
            {
                return;
            }

            // 画像のコピーか作成
            if (this.AssociatedObject.CreateMoveThumb(_s_targetControl, _s_PtDownParameterControl))
            {
                this.AssociatedObject.Cursor = Cursors.Hand;
                this.Mode = BehaviorMode.ParameterMove;
                return;
            }

            // A failed thumbnail creation ends the gesture without moving anything.
            this.AssociatedObject.Cursor = null;
            this.Mode = BehaviorMode.Idle;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterMoveWait)
            {
                return;
            }

            // Only note bars and break points lead to single selection, and any other target
            // throws. Capture is not released here.
            if (_s_targetControl is UIBar || _s_targetControl is UIBreakPoint)
            {
                this.Mode = BehaviorMode.ParameterSingleSelect;
            }
            else
            {
                throw new ApplicationException("想定外の動作");
            }
        }


        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.ParameterMoveWait)
            {
                return;
            }

            this.Mode = BehaviorMode.Idle;
        }

      #endregion
    }
}
