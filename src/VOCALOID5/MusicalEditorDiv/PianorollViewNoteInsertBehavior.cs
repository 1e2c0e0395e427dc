/*
 * Finishes a drag-to-insert gesture while Mode is NoteInsert. While dragging, the insert rectangle
 * is redrawn from the inherited press tick to the pointer, and the pointer position drives drag
 * scrolling. On release, the part, pitch, start and length come from the press and release points,
 * and PrepareNoteInsert may move the start. One Transaction then inserts the note, runs its lyric
 * through G2PA, sets default HMM weights, plays a guide sound and selects it. The active part then
 * follows the note's part, and finish resets the rectangle, Mode, cursor and capture on every
 * exit.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// モード PianorollViewBehaviorBase.BehaviorMode.NoteInsert を実行するビヘイビアクラス
    /// </summary>
    public class PianorollViewNoteInsertBehavior : PianorollViewBehaviorBase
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
            // モードがノートの挿入中ならば
            if (Mode == BehaviorMode.NoteInsert)
            {
                MusicalEditorViewModel viewmodel = AssociatedObject.DataContext as MusicalEditorViewModel;
                if (viewmodel == null)
                {
                    return;
                }

                // マウス座標から矩形描画のための情報計算しつつ、描画
                Point pt = args.GetPosition(AssociatedObject);
                // The rectangle always starts at _s_TickDownPianorollView, the tick stored for the
                // press, and ends at the current pointer point.
                AssociatedObject.InsertNoteRectangle(pt, _s_TickDownPianorollView);
                AssociatedObject.Cursor = VocCursors.Pencil;

                // マウスドラッグによるスクロール指定
                viewmodel.HorizontalDragScroll = pt.X;
                // Pixel coordinates are passed on every move, so the view model can scroll while
                // the drag continues.
                viewmodel.VerticalDragScroll = pt.Y;
            }
        }

        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // モードがノートの挿入中ならば
            if (Mode == BehaviorMode.NoteInsert)
            {
                // finish also removes the rectangle. Because Mode becomes Idle before capture is
                // released, OnLostMouseCapture sees another mode and does not end the rectangle a
                // second time.
                Action finish = () =>
                {
                    AssociatedObject.EndInsertNoteRectangle();
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.Cursor = null;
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
                int absTick = _s_TickDownPianorollView;
                // The part is chosen from the press tick, not the release point.
                WIVSMMidiPart part = viewmodel.DeterminePartForCreatingNote(absTick, true);  // Targetから矩形描画したPianoRollViewを使用
                if (part == null)
                {
                    finish();
                    return;
                }

                // 始点の設定
                VSMRelTick startRelativeTick = new VSMRelTick(absTick - part.AbsPosition.Tick);
                int noteno = viewmodel.GetNoteNumber(AssociatedObject.ActualHeight, _s_PtDownPianorollView);

                // 終点の設定
                int absporotitionalto = viewmodel.CalcViewPositionToTick(args.GetPosition(AssociatedObject).X + viewmodel.WidthPerQuantize, false);
                // The end is taken from the release X plus one quantize width, so the note covers
                // the quantize cell under the release point. Example: with a part at tick 960, a
                // press at 1920 and an end of 2400, the relative start is 960 and the duration
                // 480.
                int durationTick = new VSMRelTick(absporotitionalto - part.AbsPosition.Tick).Tick - startRelativeTick.Tick;
                int quantizeMinTick = viewmodel.TickPerQuantize;
                // Dragging left of the press gives a zero or negative length, which is raised to
                // one quantize step. The next check only changes anything when TickPerQuantize
                // itself is not positive.
                if (durationTick < quantizeMinTick)
                {
                    durationTick = quantizeMinTick;
                }
                if (0 >= durationTick)
                {
                    durationTick = quantizeMinTick;
                }

                // ノートの最低値は4分音符の1/16
                if (durationTick < MusicalEditorViewModel.MinNoteTick)
                {
                    durationTick = MusicalEditorViewModel.MinNoteTick;
                }

                // PrepareNoteInsert takes absTick by ref and may move it. The insert position
                // below uses the returned value, while the duration was measured from the
                // unadjusted start.
                if (viewmodel.PrepareNoteInsert(part, ref absTick, durationTick, false) == false)
                {
                    // ノート挿入を準備する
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
                    // Walks back past notes whose lyric is "-" and stops at the first other note;
                    // if that lyric ends in "-", the new note's lyric becomes "-". Example:
                    // earlier lyrics "a-" then "-" give the new note "-".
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
                    // Here a missing G2PA manager counts as a failure and shows the add error,
                    // unlike the split in OnMouseLeftButtonDown of the divide behavior.
                    if (g2paMgr == null || g2paMgr.SetLyrics((IntPtr)insertedNote, lyric) == false)
                    {
                        error();
                        trans.Result = false;
                        return;
                    }

                    // 挿入したノートのHMMウェイトを設定する
                    int durationTickTmp = insertedNote.Duration.Tick;
                    // The HMM weight duration is 33 percent of the length, truncated; a 480-tick
                    // note gets 158.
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
                    // Clearing every selection first leaves the inserted note as the only selected
                    // one.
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
                // The active part is changed only after the transaction is disposed, and only when
                // there is none or it differs from the note's part.
                finish(); // 終了時の処理へ飛ぶ
            }
        }

        void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // モードがノートの挿入中ならば
            if (Mode == BehaviorMode.NoteInsert)
            {
                // ノートの挿入を中止する
                AssociatedObject.EndInsertNoteRectangle();
                // モードを操作無しに変更する
                Mode = BehaviorMode.Idle;
                // Capture lost during the drag cancels the insert; the rectangle is removed and
                // the sequence is not touched.
                AssociatedObject.Cursor = null;
            }
        }
    }
}
