/*
 * Splits the clicked note in two at the quantized tick under the press point while Mode is
 * NoteDivide. The original note is shortened with SetDuration to become the front half, and a
 * DuplicateNote copy at the split tick becomes the back half, with lyric "-". Both halves have
 * their Dvqm unprotected and reset, and default HMM weights go to a half depending on which Dvqm
 * existed before the split. The edits run in one Transaction on the sequence, and every exit goes
 * through finish.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// モード PianorollViewBehaviorBase.BehaviorMode.NoteDivide を実行するビヘイビアクラス
    /// </summary>
    public class PianorollViewNoteDivideBehavior : PianorollViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            // イベントに関数を登録する
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // イベントの登録を解除する
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            // モードがノートの分割ならば
            if (Mode == BehaviorMode.NoteDivide)
            {
                // The return inside these lambdas only leaves the lambda, so each caller still
                // returns right after calling finish or error.
                Action finish = () =>
                {
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.ReleaseMouseCapture();
                    return;
                };
                Action error = () =>
                {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Edit_Note_Error);
                    finish();  // 終了時の処理へ飛ぶ
                    return;
                };

                MusicalEditorViewModel viewmodel = AssociatedObject.DataContext as MusicalEditorViewModel;
                if (viewmodel == null || _s_targetNote == null)
                {
                    finish();
                    return;
                }

                // A note no longer than one quantize step has no quantized tick strictly inside
                // it. Example: with TickPerQuantize 120, a 120-tick note returns here, while a
                // 240-tick note goes on.
                if (_s_targetNote.Note.Duration.Tick <= viewmodel.TickPerQuantize)
                {
                    finish();
                    return;
                }

                // 選択中のパートを選ぶ
                WIVSMMidiPart part = viewmodel.ActivePart;
                // 分割する前にあるノートの長さの変更はDyamic以下をすべて消しているため、
                // 事前に必要なパラメータボリュームの有無を記録しておく
                bool backnote_havepv = _s_targetNote.Note.GetDvqm(true) != null;
                // Both Dvqm checks read the original note before it is shortened; the two flags
                // decide below which half gets default HMM weights.
                bool firstnote_havepv = _s_targetNote.Note.GetDvqm(false) != null;
                // ノートの分割
                int ptTick = viewmodel.CalcViewPositionToTick(_s_PtDownPianorollView.X, false) - part.AbsPosition.Tick;  // Quantizeの場所として調査するためViewを使用
                // ptTick is the quantized press position made relative to the part, and it must
                // lie strictly inside the note; a press on the start or end tick changes nothing.
                if (!(_s_targetNote.Note.RelPosition.Tick < ptTick && ptTick < _s_targetNote.Note.RelEnd.Tick))
                {
                    finish();
                    return;
                }
                int firstlen = ptTick - _s_targetNote.Note.RelPosition.Tick;
                int backlen = _s_targetNote.Note.RelEnd.Tick - ptTick;
                // Example: a note from relative tick 480 to 960 split at 720 gives firstlen 240
                // and backlen 240. If either half is below MinNoteTick, the split is cancelled
                // before anything is edited.
                if (firstlen < MusicalEditorViewModel.MinNoteTick || backlen < MusicalEditorViewModel.MinNoteTick)
                {
                    finish();
                    return;
                }

                using (var trans = new Transaction(viewmodel.Sequence, true))
                {
                    // The original note is shortened first, so the duplicate placed at ptTick
                    // starts where it now ends. trans.Result takes each step's outcome, and a
                    // false outcome goes through error.
                    trans.Result = _s_targetNote.Note.SetDuration(ptTick - _s_targetNote.Note.RelPosition.Tick);
                    VSMRelTick pos = new VSMRelTick(ptTick);
                    WIVSMNote note = viewmodel.DuplicateNote(part, pos, _s_targetNote.Note);
                    if (note == null)
                    {
                        trans.Result = false;
                        error();
                        return;
                    }
                    trans.Result = note.SetDuration(backlen);
                    if (trans.Result == false)
                    {
                        error();
                        return;
                    }

                    note.IsProtected = false;             // 初期化
                    G2PAManager g2paMgr = viewmodel.GetG2PAManager(part);
                    if (g2paMgr != null)
                    {
                        // With no G2PA manager, the "-" lyric step is skipped rather than treated
                        // as a failure.
                        trans.Result = g2paMgr.SetLyrics((IntPtr)note, "-");
                        if (trans.Result == false)
                        {
                            error();
                            return;
                        }
                    }
                    if (_s_targetNote.Note != null)
                    {
                        _s_targetNote.Note.GetDvqm(false).SetProtect(false);
                        _s_targetNote.Note.GetDvqm(false).Reset();
                        if (backnote_havepv == false)
                        {
                            // Front-note weights are applied only when backnote_havepv was false.
                            // Example: a 240-tick front note gets a weight duration of (int)(240 *
                            // 0.33) = 79, then weights 64 and 64.
                            trans.Result = _s_targetNote.Note.SetHmmWeightDuration((int)(_s_targetNote.Note.Duration.Tick * 0.33));
                            if (trans.Result == false)
                            {
                                error();
                                return;
                            }
                            trans.Result = _s_targetNote.Note.SetHmmWeight(64, 64);
                            if (trans.Result == false)
                            {
                                error();
                                return;
                            }
                        }
                    }
                    if (note != null)
                    {
                        // Dvqmがゼロクリアされるように
                        // 未保護にして再計算しなおす
                        note.GetDvqm(true).SetProtect(false);
                        note.GetDvqm(true).Reset();
                        // The back note gets default HMM weights only when firstnote_havepv was
                        // false.
                        if (firstnote_havepv == false)
                        {
                            trans.Result = note.SetHmmWeightDuration((int)(note.Duration.Tick * 0.33));
                            if (trans.Result == false)
                            {
                                error();
                                return;
                            }
                            trans.Result = note.SetHmmWeight(64, 64);
                            if (trans.Result == false)
                            {
                                error();
                                return;
                            }
                        }
                    }
                    // ノート選択状態の更新
                    viewmodel.SelectAllNotes(false);
                    // After a split, only the new back note is selected.
                    note.IsSelected = true;
                }
                // This runs after the using block, so the transaction is disposed before Mode
                // returns to Idle.
                finish(); // 終了時の処理へ飛ぶ
                return;
            }
        }
    }
}
