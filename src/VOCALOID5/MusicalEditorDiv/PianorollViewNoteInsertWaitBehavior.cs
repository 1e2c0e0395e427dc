/*
 * Decides, after a press on the piano roll in NoteInsertWait mode, whether the gesture is a drag
 * or a plain click. The first mouse move starts the insert rectangle and switches Mode to
 * NoteInsert, so the rest of the gesture goes to the handlers that check for NoteInsert. A release
 * without movement inserts one note at the press point, one quantize step long but at least
 * MinNoteTick. It uses the same transaction steps as the drag insert: insert, lyric continuation,
 * G2PA, default HMM weights, guide sound and selection.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// モード PianorollViewBehaviorBase.BehaviorMode.NoteInsertWait を実行するビヘイビアクラス
    /// </summary>
    public class PianorollViewNoteInsertWaitBehavior : PianorollViewBehaviorBase
    {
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

        void OnMouseMove(object sender, MouseEventArgs args)
        {
            // モードがノートの挿入待機ならば
            if (Mode == BehaviorMode.NoteInsertWait)
            {
                MusicalEditorViewModel viewmodel = AssociatedObject.DataContext as MusicalEditorViewModel;
                if (viewmodel == null)
                {
                    return;
                }

                // マウス座標から矩形描画のための情報を計算する
                Point pt = args.GetPosition(AssociatedObject);
                // From here pt.X holds a quantized tick instead of a pixel, while pt.Y stays a
                // pixel, and both go to BeginInsertNoteRectangle.
                pt.X = viewmodel.CalcViewPositionToTick(pt.X, false);     // 移動するヒント矩形の範囲を Quantize で固定する。
                AssociatedObject.BeginInsertNoteRectangle(viewmodel.ActiveTrack, pt, _s_TickDownPianorollView);
                // Changing Mode after drawing means this handler acts once per gesture; later
                // moves are seen only by handlers checking for NoteInsert.
                AssociatedObject.Cursor = VocCursors.Pencil;
                // モードをノートの挿入中に変更する
                Mode = BehaviorMode.NoteInsert;
            }
        }

        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // モードがノートの挿入待機ならば
            if (Mode == BehaviorMode.NoteInsertWait)
            {
                Action finish = () =>
                {
                    AssociatedObject.EndInsertNoteRectangle();
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.Cursor = null;
                    // Mode is set to Idle before capture is released, so OnLostMouseCapture, which
                    // the release raises, finds another mode.
                    AssociatedObject.ReleaseMouseCapture();
                    return;
                };
                Action error = () =>
                {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Add_Note_Error);
                    finish();  // 終了時の処理へ飛ぶ
                    return;
                };

                MusicalEditorViewModel viewmodel = AssociatedObject.DataContext as MusicalEditorViewModel;
                if (viewmodel == null)
                {
                    finish();
                    return;
                }

                // パートの選定
                int absTick = viewmodel.CalcViewPositionToTick(_s_PtDownPianorollView.X, false);
                // The start tick is computed again from the press X through
                // CalcViewPositionToTick, and the part is chosen from that tick.
                WIVSMMidiPart part = viewmodel.DeterminePartForCreatingNote(absTick, true);  // Targetから.パートを決定する
                if (part == null)
                {
                    finish();
                    return;
                }

                // 始点の設定
                VSMRelTick startRelativeTick = new VSMRelTick(absTick - part.AbsPosition.Tick);
                // Pitch comes from the press point and the view height, not from the release
                // point.
                int noteno = viewmodel.GetNoteNumber(AssociatedObject.ActualHeight, _s_PtDownPianorollView);

                // 終点の設定
                int durationTick = viewmodel.TickPerQuantize;

                // ノートの最低値は4分音符の1/16
                if (durationTick < MusicalEditorViewModel.MinNoteTick)
                {
                    // The length is one quantize step, raised to MinNoteTick when the quantize is
                    // finer. Example: TickPerQuantize 120 gives a 120-tick note unless MinNoteTick
                    // is larger.
                    durationTick = MusicalEditorViewModel.MinNoteTick;
                }

                // ノートの登録
                if (viewmodel.PrepareNoteInsert(part, ref absTick, durationTick, false) == false)
                {
                    // PrepareNoteInsert may move absTick through ref, and the insert position
                    // below is built from the moved value.
                    finish();
                    return;
                }
                string lyric, lyricHira;
                using (var trans = new Transaction(viewmodel.Sequence, true))
                {
                    // 挿入するノートの歌詞
                    viewmodel.GetLyrics(part, out lyric, out lyricHira);

                    // ノート挿入
                    VSMRelTick pos = new VSMRelTick(absTick - part.AbsPosition.Tick);
                    VSMNoteExpression noteExpression = part.GetDefaultNoteExpression();  // 既定のExpression値で初期化
                    WIVSMNote insertedNote = part.InsertNote(pos, new VSMNoteEvent(durationTick, noteno, 64), noteExpression, lyric, lyricHira, true);
                    if (insertedNote == null)
                    {
                        error();
                        trans.Result = false;
                        return;
                    }
                    // If the nearest earlier note whose lyric is not "-" ends in "-", the new
                    // note's lyric is replaced by "-", so it continues that note.
                    for (WIVSMNote note = insertedNote.Prev; note != null; note = note.Prev)
                    {
                        if (note.Lyric != "-")
                        {
                            if (note.Lyric.Substring(note.Lyric.Length - 1, 1) == "-")
                            {
                                // 先頭に - が書かれている可能性がある
                                lyric = "-";
                            }
                            break;
                        }
                    }
                    // 言語解析の実行
                    G2PAManager g2paMgr = viewmodel.GetG2PAManager(part);
                    // A missing G2PA manager or a failed SetLyrics shows the add error and marks
                    // the transaction result false.
                    if (g2paMgr == null || g2paMgr.SetLyrics((IntPtr)insertedNote, lyric) == false)
                    {
                        error();
                        trans.Result = false;
                        return;
                    }

                    // 挿入したノートのHMMウェイトを設定する
                    int durationTickTmp = insertedNote.Duration.Tick;
                    // Example: a 120-tick note gets a weight duration of (int)(120 * 0.33) = 39,
                    // then weights 64 and 64.
                    int dynamicsTickTmp = (int)(durationTickTmp * 0.33);
                    trans.Result = insertedNote.SetHmmWeightDuration(dynamicsTickTmp);
                    if (trans.Result == false)
                    {
                        error();
                        return;
                    }
                    trans.Result = insertedNote.SetHmmWeight(64, 64);
                    if (trans.Result == false)
                    {
                        error();
                        return;
                    }

                    // 新規音符音高を標準音声へ通知
                    App.AudioEngine?.NoteGuideAudio(part, insertedNote.NoteNumber, insertedNote.Phonemes);

                    // ノート選択状態の更新
                    viewmodel.SelectAllNotes(false);
                    // Only the inserted note stays selected.
                    insertedNote.IsSelected = true;
                }
                // アクティブパートの更新
                if (viewmodel.ActivePart == null)
                {
                    // アクティブパートがnullならば新しいパートをセットする
                    viewmodel.ChangeActivePart(part);
                }
                else
                if (viewmodel.ActivePart.Equals(part) == false)
                {
                    // アクティブパートが違うならば新しいパートをセットする
                    viewmodel.ChangeActivePart(part);
                }
                // Every path, including the early returns and error, ends in finish, so Mode is
                // never left at NoteInsertWait after a release.
                finish(); // 終了時の処理へ飛ぶ
            }
        }

        void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // モードがノートの挿入待機ならば
            if (Mode == BehaviorMode.NoteInsertWait)
            {
                // モードを操作無しに変更する
                Mode = BehaviorMode.Idle;
            }
        }
    }
}
