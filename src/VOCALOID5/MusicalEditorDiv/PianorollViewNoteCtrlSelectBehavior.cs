/*
 * Handles a Ctrl-click on a note while Mode is NoteCtrlSelect. A press selects a target note that
 * is not yet selected, and a release deselects it when _s_OrgIsSelected is true. A mouse move in
 * between hands the gesture to a resize or move wait mode instead. Each handler acts only while
 * Mode still equals NoteCtrlSelect, so once one handler changes Mode the others do nothing for the
 * rest of the gesture.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// モード PianorollViewBehaviorBase.BehaviorMode.NoteCtrlSelect を実行するビヘイビアクラス
    /// </summary>
    public class PianorollViewNoteCtrlSelectBehavior : PianorollViewBehaviorBase
    {
        /// <summary>
        /// The same four handlers are removed in OnDetaching, so a handler added here must also be
        /// removed there.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // イベントに関数を登録する
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // イベントの登録を解除する
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// Any movement leaves NoteCtrlSelect at once, so the deselect on release only happens for
        /// a click without movement. The left edge is tested first, so a note flagged at both edges
        /// goes to left resize.
        /// </summary>
        void OnMouseMove(object sender, MouseEventArgs args)
        {
            // モードがノート Ctrl + 選択ならば
            if (Mode == BehaviorMode.NoteCtrlSelect)
            {
                // リサイズ判定を行う

                if (_s_IsNoteEdgeLeft)
                {
                    // モードをノート長調整(前方)待機に変更して抜ける
                    Mode = BehaviorMode.NoteResizeLeftWait;
                }
                else
                if (_s_IsNoteEdgeRight)
                {
                    // モードをノート長調整(後方)待機に変更して抜ける
                    Mode = BehaviorMode.NoteResizeRightWait;
                }
                else
                {
                    // モードをノート移動待機に変更する
                    Mode = BehaviorMode.NoteMoveWait;
                }
            }
        }

        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            // モードがノート Ctrl + 選択ならば
            if (Mode == BehaviorMode.NoteCtrlSelect)
            {
                MusicalEditorViewModel viewmodel = AssociatedObject.DataContext as MusicalEditorViewModel;
                if (viewmodel?.ActivePart == null)
                {
                    // Mode is set to Idle before capture is released, so OnLostMouseCapture, which
                    // WPF raises on release, finds a different mode and does nothing.
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.ReleaseMouseCapture();
                    return;
                }

                // 対象ノートが未選択ならば
                if (_s_targetNote?.Note != null && _s_targetNote.Note.IsSelected == false)
                {
                    // 選択状態にする
                    _s_targetNote.Note.IsSelected = true;
                    // 更新依頼
                    viewmodel.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);
                    // Only a note this press selected becomes the last focused note; pressing an
                    // already selected note changes nothing until release.
                    viewmodel.LastFocusedNote = _s_targetNote.Note;
                }
            }
        }

        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // モードがノート Ctrl + 選択ならば
            if (Mode == BehaviorMode.NoteCtrlSelect)
            {
                MusicalEditorViewModel viewmodel = AssociatedObject.DataContext as MusicalEditorViewModel;
                if (viewmodel?.ActivePart == null)
                {
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.Cursor = null;
                    AssociatedObject.ReleaseMouseCapture();
                    return;
                }

                // 対象ノートが選択済み
                if ((_s_targetNote?.Note != null) && (_s_OrgIsSelected == true))
                {
                    // 選択状態を解除する
                    _s_targetNote.Note.IsSelected = false;
                    // 更新依頼
                    viewmodel.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);
                }

                // モードを操作無しに変更する
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }
        }

        void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // モードがノート Ctrl + 選択ならば
            if (Mode == BehaviorMode.NoteCtrlSelect)
            {
                // Capture lost without a release, for example when another element takes it, ends
                // the gesture without changing selection.
                Mode = BehaviorMode.Idle;
            }
        }
    }
}
