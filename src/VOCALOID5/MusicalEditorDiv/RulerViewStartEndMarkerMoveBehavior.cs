/*
 * Handles an active repeat-marker drag on the ruler while Mode is StartEndMarkerMove. Each mouse
 * move converts the pointer x to a tick and asks the sequence for a range that moves the marker
 * named by _s_isStartMarker. When either end changes, it records which end moved and applies the
 * range. Releasing the left button settles loop on/off as the marker commands do, then returns to
 * Idle and releases capture. Mode and _s_isStartMarker are inherited and shared with the wait
 * behavior, which switches into this mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// リピート開始終了マーカー移動動作。
    /// </summary>
    public class RulerViewStartEndMarkerMoveBehavior : RulerViewBehaviorBase
    {
        /// <summary>
        ///     接続時動作。 </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }


        /// <summary>
        ///     切離時動作。 </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Removes the same three handlers added in OnAttached, so a detached behavior stops
            // receiving events from the element.
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }


        /// <summary>
        ///     マウス移動時の処理。 </summary>
        /// <param name="sender">
        ///     発信源。</param>
        /// <param name="args">
        ///     イベント引数。 </param>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // Each handler ignores events outside its own mode, so other ruler behaviors can share
            // the element and only the one matching Mode reacts.
            if (Mode != BehaviorMode.StartEndMarkerMove)
                return;

            MainViewModel viewModel = Application.Current?.MainWindow?.DataContext as MainViewModel;
            MusicalEditorViewModel meViewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            WIVSMSequence sequence = viewModel?.Sequence;
            // Without a sequence or editor view model the drag is abandoned: the mode goes back to
            // Idle, the cursor is cleared and capture is released.
            if ((sequence == null) || (meViewModel == null))
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // スタート・終了位置を、マウス位置に合わせて再設定する。

            Point pt = args.GetPosition(AssociatedObject);
            int tick = meViewModel.CalcViewPositionToTick(pt.X, false);
            VSMLoopRange newLoopRange = sequence.CalcLoopRange(_s_isStartMarker, tick);
            // Moves within the same tick produce an identical range and are not applied. Begin is
            // checked first, so if both ends changed, later moves drag the start marker.
            if ((sequence.LoopRange.TickBegin != newLoopRange.TickBegin) || (sequence.LoopRange.TickEnd != newLoopRange.TickEnd))
            {
                // スタートが移動したか、終了が移動したかによって、
                // _s_isStartMarker の値を、以下のように再設定する。

                if (newLoopRange.TickBegin != sequence.LoopRange.TickBegin)
                    _s_isStartMarker = true;
                else if (newLoopRange.TickEnd != sequence.LoopRange.TickEnd)
                    _s_isStartMarker = false;

                // Applied only when the range differs, after _s_isStartMarker is updated for the
                // next move.
                viewModel.SetLoopRange(newLoopRange);
            }

            // Updated on every move in this mode, even when the range did not change.
            meViewModel.HorizontalDragScroll = pt.X;
        }


        /// <summary>
        ///     マウスの左ボタンが離された動作。 </summary>
        /// <param name="sender">
        ///     発信源。 </param>
        /// <param name="args">
        ///     イベント引数。 </param>
        /// <remarks>
        ///     リピート開始終了マーカー移動後に呼び出される。</remarks>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // End mode

            if (Mode != BehaviorMode.StartEndMarkerMove)
                return;

            // Unlike OnMouseMove, the sequence comes from the editor view model. On null the
            // method returns before the reset below, so Mode is left unchanged.
            MusicalEditorViewModel meViewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            WIVSMSequence sequence = meViewModel?.Sequence;
            if (sequence == null)
                return;

            // An empty range (begin equal to end) means loop off.
            bool isLoopOn = (sequence.LoopRange.TickBegin == sequence.LoopRange.TickEnd) ? false : true;

            // リピートオン状態が変更された時だけ、モデルに反映するようにすると Dirty が変化しなくなってしまう。
            // なので、ここで確実に値を反映している。
            if (sequence.IsLoopOn != isLoopOn)
            {
                sequence.IsLoopOn = isLoopOn;
                meViewModel.IsRepeatPlayback = isLoopOn;
                App.AudioEngine.LoopEnabled = isLoopOn;
                meViewModel.UpdateViewModel?.Invoke(UpdateViewModelKind.RepeatMarker, null);
            }

            // Mode becomes Idle before capture is released. The LostMouseCapture raised by the
            // release then finds a non-matching mode and returns at once.
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }


        /// <summary>
        ///     マウスキャプチャーが解除された時の処理。 </summary>
        /// <param name="sender">
        ///     発信源。 </param>
        /// <param name="args">
        ///     イベント引数。 </param>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // モードが StartEndMarkerMove の時だけ解除する。
            if (Mode != BehaviorMode.StartEndMarkerMove)
                return;

            // Capture is already gone here, so only the mode and cursor are reset.
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }
    }
}
