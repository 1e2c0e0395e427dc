/*
 * Wraps one native sequence object behind a single pointer and forwards nearly every member to a
 * cdecl export of the vsm library, passing that pointer first. Native handles returned for tempos,
 * time signatures, master volumes, tracks and the effect manager come back as new wrapper objects,
 * or as null when the native side returns a zero pointer. On top of these forwards it builds list
 * and selection helpers that re-query native code on every access, bulk removal helpers that reset
 * tick-zero points instead of deleting them, master-volume repair, track creation with seeded
 * volume and panpot points, and loop-marker arithmetic. An owning instance must be closed
 * successfully before it is collected, or its finalizer throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// アンマネージクラスをラップするためのクラス
    /// </summary>
    public class WIVSMSequence
    {
        /// <summary>
        /// アンマネージオブジェクトのポインタ
        /// </summary>
        protected System.IntPtr _cppObjPtr = System.IntPtr.Zero;

        /// <summary>
        /// シーケンス固有の情報
        /// </summary>
        protected GlobalTempo _globalTempo;

        /// <summary>
        /// アンマネージオブジェクトを直接作ったかフラグ
        /// </summary>
        private bool _isCreateUnmanagedObj;

        /// <summary>
        /// テンポトラックの表示のデフォルトの高さ
        /// </summary>
        private const double _defaultHeightTempoTrack = 20;

        /// <summary>
        /// マスターボリュームトラックの表示のデフォルトの高さ
        /// </summary>
        private const double _defaultHeightMasterVolumeTrack = 20;

        /// <summary>
        /// テンポトラックの表示の最小の高さ
        /// </summary>
        private const double _minHeightTempoTrack = 20;

        /// <summary>
        /// マスターボリュームトラックの表示の最小の高さ
        /// </summary>
        private const double _minHeightMasterVolumeTrack = 20;

        /// <summary>
        /// 自動正規化の時間[ms]
        /// </summary>
        private const double _autoNormalizeMsec = 30;

        /// <summary>
        /// ループ範囲の最小長
        /// </summary>
        private const int _minLoopRange = 480;

        /// <summary>
        /// 直近のエラー
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern VSMResult VIS_VSM_WIVSMSequence_lastError(System.IntPtr cppobjptr);

        /// <summary>
        /// 現在のシーケンス情報が保存に用いるXMLファイルと比較して更新があるか
        /// falseの時はシーケンスの保存が必要ない
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isDirty(System.IntPtr cppobjptr);

        /// <summary>
        /// 現在のシーケンス情報を指定ファイルパスに保存する
        /// 
        /// \param[in] path
        /// 保存するファイルのパスを指定
        /// \param[in] prettify
        /// 保存するファイルを整形するかを指定
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_save(System.IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string path, [MarshalAs(UnmanagedType.U1)] bool prettify);

        /// <summary>
        /// このVSMのレンダリングを停止し、保持している全ての読み込み済みデータやエラーを消去する
        /// 読み込み済みデータが破棄されるため以後レンダリングは無効となる。もう一度レンダリングしたい場合は読込処理を再度おこなう必要がある
        /// close()後も getLastError() でのエラー取得は可能。次回の processing 操作で結果が解放される
        /// \retval true
        /// \retval false
        /// 読み込み済みではなく、エラーもなし
        /// \remark
        /// パフォーマンス上ほとんど意味がないため，リソースの開放を確実にしたいケース以外では不要。
        /// デストラクタでも同様のことをおこなっているため C# 向けに特化した機能
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_close(System.IntPtr cppobjptr);

        /// <summary>
        /// シーケンス名(\0で終端)
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_title(System.IntPtr cppobjptr);

        /// <summary>
        /// シーケンス名(\0で終端)
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_setTitle(System.IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string title);

        /// <summary>
        /// 指定小節の開始位置を示すTickを返す
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMSequence_tickFromBar(System.IntPtr cppobjptr, int bar);

        /// <summary>
        /// 指定位置にどの小節拍位置にあるか返す
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_timeFromTick(System.IntPtr cppobjptr, int absPosition, out VSMSequenceTime seqTime);

        /// <summary>
        /// 指定開始位置から指定位置までの経過秒数を返す
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern double VIS_VSM_WIVSMSequence_msecFromTick(System.IntPtr cppobjptr, int absPositionStart, int absPositionEnd);

        /// <summary>
        /// 指定開始位置から指定経過秒数をもつ位置を返す
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMSequence_tickFromMsec(System.IntPtr cppobjptr, int absPositionStart, double msecEnd);

        /// <summary>
        /// 1フレームのサンプル数
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern long VIS_VSM_WIVSMSequence_numSampleInFrame(System.IntPtr cppobjptr);

        /// <summary>
        /// 指定サンプルにおける秒数を求める
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern double VIS_VSM_WIVSMSequence_msecFromSample(System.IntPtr cppobjptr, long sample, VSMSamplingRate samplingRate);

        /// <summary>
        /// 指定秒数に近いサンプルポイントを返す
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern long VIS_VSM_WIVSMSequence_sampleFromMsec(System.IntPtr cppobjptr, double msec, VSMSamplingRate samplingRate);

        /// <summary>
        /// カレントポジション
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMSequence_currentPosition(System.IntPtr cppobjptr);

        /// <summary>
        /// カレントポジション
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_setCurrentPosition(System.IntPtr cppobjptr, int absPosition);

        /// <summary>
        /// ループ範囲
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_loopRange(System.IntPtr cppobjptr, out VSMLoopRange pVSMLoopRangeData);

        /// <summary>
        /// ループ範囲
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setLoopRange(System.IntPtr cppobjptr, [In] ref VSMLoopRange pVSMLoopRangeData);

        /// <summary>
        /// ループ再生の実施有無
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isLoopOn(System.IntPtr cppobjptr);

        /// <summary>
        /// ループ再生の実施有無
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_setLoopOn(System.IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool loopOn);

        /// <summary>
        /// プリセンド時間
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMSequence_presendTime(System.IntPtr cppobjptr);

        /// <summary>
        /// サンプリングレート
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern VSMSamplingRate VIS_VSM_WIVSMSequence_samplingRate(System.IntPtr cppobjptr);

        /// <summary>
        /// サンプリングレート
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setSamplingRate(System.IntPtr cppobjptr, VSMSamplingRate samplingRate);

        /// <summary>
        /// 非同期レンダリングを開始する
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_startAsyncRendering(System.IntPtr cppobjptr);

        /// <summary>
        /// 非同期レンダリングを停止する
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_stopAsyncRendering(System.IntPtr cppobjptr);

        /// <summary>
        /// 非同期レンダリング実行中
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_canAsyncRendering(System.IntPtr cppobjptr);

        /// <summary>
        /// レンダリング実行のスレッド並列数取得
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.UIntPtr VIS_VSM_WIVSMSequence_rendererConcurrency(System.IntPtr cppobjptr);

        /// <summary>
        /// レンダリング実行のスレッド並列数取得(デフォルト設定値)
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.UIntPtr VIS_VSM_WIVSMSequence_defaultRendererConcurrency(System.IntPtr cppobjptr);

        /// <summary>
        /// レンダリング実行のスレッド並列数設定
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.UIntPtr VIS_VSM_WIVSMSequence_setRendererConcurrency(System.IntPtr cppobjptr, System.UIntPtr size_t_concurrency);

        /// <summary>
        /// レンダリング状態通知
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_addRendererObserver(System.IntPtr cppobjptr, System.IntPtr pIVSMRendererObserver);

        /// <summary>
        /// レンダリング状態通知
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_removeRendererObserver(System.IntPtr cppobjptr, System.IntPtr pIVSMRendererObserver);

        /// <summary>
        /// レンダリング状態通知
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_canInvokeRendererObservers(System.IntPtr cppobjptr);

        /// <summary>
        /// レンダリング状態通知
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_invokeRendererObservers(System.IntPtr cppobjptr);

        /// <summary>
        /// レンダリング実行
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isFinishedRendering(System.IntPtr cppobjptr);

        /// <summary>
        /// レンダリング実行
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_renderMidiPart(System.IntPtr cppobjptr, System.IntPtr pIVSMMidiPart);

        /// <summary>
        /// Undo最大数
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.UIntPtr VIS_VSM_WIVSMSequence_maxUndoCount(System.IntPtr cppobjptr);

        /// <summary>
        /// Undo最大数
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_setMaxUndoCount(System.IntPtr cppobjptr, System.UIntPtr size_t_maxUndoCount);

        /// <summary>
        /// StagedがあるとUndo(),Redo()を受け付けない。
        /// isStaged()がtrueの場合はcommit()かrollback()を実行する必要がある。
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isStaged(System.IntPtr cppobjptr);

        /// <summary>
        /// 変更履歴管理可能に登録
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_commit(System.IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool updateHistory);

        /// <summary>
        /// 最後に登録したコミットをロールバック
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_rollback(System.IntPtr cppobjptr);

        /// <summary>
        /// Undo 可能か
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_canUndo(System.IntPtr cppobjptr);

        /// <summary>
        /// 変更履歴を一つ戻す
        /// Undo可能な状態でコールすると変更履歴にない変更を戻してもRedoはできなくなる
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_undo(System.IntPtr cppobjptr);

        /// <summary>
        /// Redo 可能か
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_canRedo(System.IntPtr cppobjptr);

        /// <summary>
        /// 変更履歴を一つ進める
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_redo(System.IntPtr cppobjptr);

        /// <summary>
        /// テンポ数
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.UIntPtr VIS_VSM_WIVSMSequence_numTempo(System.IntPtr cppobjptr);

        /// <summary>
        /// テンポ。size_t_index が 0 の場合にテンポトラック上のテンポがない時はデフォルト値（120）を持つ初期位置にテンポを立てる
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_tempo(System.IntPtr cppobjptr, System.UIntPtr size_t_index);

        /// <summary>
        /// 指定したテンポがテンポトラック上にあるか
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_hasTempo(System.IntPtr cppobjptr, System.IntPtr pIVSMTempo);

        /// <summary>
        /// テンポトラック上に設置できるテンポの最小値
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMSequence_minTempoValue(System.IntPtr cppobjptr);

        /// <summary>
        /// テンポトラック上に設置できるテンポの最大値
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMSequence_maxTempoValue(System.IntPtr cppobjptr);

        /// <summary>
        /// テンポトラック上に設置できるテンポのデフォルト値
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMSequence_defaultTempoValue(System.IntPtr cppobjptr);

        /// <summary>
        /// 指定した相対位置にテンポを挿入
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_insertTempo(System.IntPtr cppobjptr, int relPosition, int value);

        /// <summary>
        /// 指定した相対位置にpIVSMTempoのコピーを挿入
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_duplicateTempo(System.IntPtr cppobjptr, int relPosition, System.IntPtr pIVSMTempo);

        /// <summary>
        /// テンポを削除
        /// TickがZeroに設置されたテンポは削除できない
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_removeTempo(System.IntPtr cppobjptr, System.IntPtr pIVSMTempo);

        /// <summary>
        /// pIVSMTempo を指定した相対位置に移動させる
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_moveTempo(System.IntPtr cppobjptr, int relPosition, System.IntPtr pIVSMTempo);

        /// <summary>
        /// テンポトラックの表示情報
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isTempoTrackFolded(System.IntPtr cppobjptr);

        /// <summary>
        /// テンポトラックの表示情報
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_foldTempoTrack(System.IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isFolded);

        /// <summary>
        /// テンポトラックの表示情報
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern double VIS_VSM_WIVSMSequence_heightTempoTrack(System.IntPtr cppobjptr);

        /// <summary>
        /// テンポトラックの表示情報
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setHeightTempoTrack(System.IntPtr cppobjptr, double height);

        /// <summary>
        /// タイムシグネチャーの数
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.UIntPtr VIS_VSM_WIVSMSequence_numTimeSig(System.IntPtr cppobjptr);

        /// <summary>
        /// タイムシグネチャー
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_timeSig(System.IntPtr cppobjptr, System.UIntPtr size_t_index);

        /// <summary>
        /// 指定したタイムシグネチャーがテンポトラック上にあるか
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_hasTimeSig(System.IntPtr cppobjptr, System.IntPtr timeSig);

        /// <summary>
        /// テンポトラック上に設置できるタイムシグネチャーの最小値
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_minTimeSigData(System.IntPtr cppobjptr, out VSMTimeSigEvent timeSig);

        /// <summary>
        /// テンポトラック上に設置できるタイムシグネチャーの最大値
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_maxTimeSigData(System.IntPtr cppobjptr, out VSMTimeSigEvent timeSig);

        /// <summary>
        /// テンポトラック上に設置できるタイムシグネチャーのデフォルト値
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_defaultTimeSigData(System.IntPtr cppobjptr, out VSMTimeSigEvent timeSig);

        /// <summary>
        /// 指定した小節にタイムシグネチャーを挿入
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_insertTimeSig(System.IntPtr cppobjptr, int bar, [In] ref VSMTimeSigEvent timeSig);

        /// <summary>
        /// 指定した小節にpIVSMTimeSigのコピーを挿入
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_dupulicateTimeSig(System.IntPtr cppobjptr, int bar, System.IntPtr pIVSMTimeSig);

        /// <summary>
        /// タイムシグネチャーを削除
        /// Tickが原点に設置されたタイムシグネチャーは削除できない
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_removeTimeSig(System.IntPtr cppobjptr, System.IntPtr pIVSMTimeSig);

        /// <summary>
        /// pIVSMTimeSig を指定した小節に移動させる
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_moveTimeSig(System.IntPtr cppobjptr, int bar, System.IntPtr pIVSMTimeSig);

        /// <summary>
        /// タイムシグネチャートラックの表示情報
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isTimeSigTrackFolded(System.IntPtr cppobjptr);

        /// <summary>
        /// タイムシグネチャートラックの表示情報
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_foldTimeSigTrack(System.IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isFolded);

        /// <summary>
        /// マスターボリュームの数
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.UIntPtr VIS_VSM_WIVSMSequence_numMasterVolume(System.IntPtr cppobjptr);

        /// <summary>
        /// マスターボリューム
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_masterVolume(System.IntPtr cppobjptr, System.UIntPtr size_t_index);

        /// <summary>
        /// 指定したマスターボリュームがマスターボリュームトラック上にあるか
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_hasMasterVolume(System.IntPtr cppobjptr, System.IntPtr pIVSMMasterVolume);

        /// <summary>
        /// マスターボリュームトラック上に設置できるマスターボリュームの最小値
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMSequence_minVolumeValue(System.IntPtr cppobjptr);

        /// <summary>
        /// マスターボリュームトラック上に設置できるマスターボリュームの最大値
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMSequence_maxVolumeValue(System.IntPtr cppobjptr);

        /// <summary>
        /// マスターボリュームトラック上に設置できるマスターボリュームのデフォルト値
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern int VIS_VSM_WIVSMSequence_defaultVolumeValue(System.IntPtr cppobjptr);

        /// <summary>
        /// 指定した相対位置にマスターボリュームを挿入
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_insertMasterVolume(System.IntPtr cppobjptr, int relPosition, int value);

        /// <summary>
        /// 指定した相対位置にpVSMMasterVolumeのコピーを挿入
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_duplicateMasterVolume(System.IntPtr cppobjptr, int relPosition, System.IntPtr pIVSMMasterVolume);

        /// <summary>
        /// マスターボリュームを削除
        /// TickがZeroに設置されたマスターボリュームは削除できない
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_removeMasterVolume(System.IntPtr cppobjptr, System.IntPtr pIVSMMasterVolume);

        /// <summary>
        /// pIVSMMasterVolume を指定した相対位置に移動させる
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_moveMasterVolume(System.IntPtr cppobjptr, int relPosition, System.IntPtr pIVSMMasterVolume);

        /// <summary>
        /// マスターボリュームトラックの表示情報
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isMasterVolumeTrackFolded(System.IntPtr cppobjptr);

        /// <summary>
        /// マスターボリュームトラックの表示情報
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_foldMasterVolumeTrack(System.IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isFolded);

        /// <summary>
        /// マスターボリュームトラックの表示情報
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern double VIS_VSM_WIVSMSequence_heightMasterVolumeTrack(System.IntPtr cppobjptr);

        /// <summary>
        /// マスターボリュームトラックの表示情報
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setHeightMasterVolumeTrack(System.IntPtr cppobjptr, double height);

        /// <summary>
        /// トラック数
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.UIntPtr VIS_VSM_WIVSMSequence_numTrack(System.IntPtr cppobjptr);

        /// <summary>
        /// トラック
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_track(System.IntPtr cppobjptr, System.UIntPtr size_t_index);

        /// <summary>
        /// 指定したトラックがトラックリストに存在するかチェック。
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_hasTrack(System.IntPtr cppobjptr, System.IntPtr pIVSMTrack);

        /// <summary>
        /// 指定したインデックスに新規オーディオトラックを挿入
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_insertAudioTrack(System.IntPtr cppobjptr, System.UIntPtr size_t_index, [In, MarshalAs(UnmanagedType.LPWStr)] string name);

        /// <summary>
        /// 指定したインデックスに新規MIDIトラックを挿入
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_insertMidiTrack(System.IntPtr cppobjptr, System.UIntPtr size_t_index, [In, MarshalAs(UnmanagedType.LPWStr)] string name);

        /// <summary>
        /// 指定したインデックスにトラックを挿入
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_duplicateTrack(System.IntPtr cppobjptr, System.UIntPtr size_t_index, System.IntPtr pIVSMTrack);

        /// <summary>
        /// 指定したトラックをシーケンスから削除
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_removeTrack(System.IntPtr cppobjptr, System.IntPtr pIVSMTrack);

        /// <summary>
        /// 指定したトラックを移動
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_moveTrack(System.IntPtr cppobjptr, System.UIntPtr size_t_fromIndex, System.UIntPtr size_t_toIndex);

        /// <summary>
        /// 最大トラック数
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.UIntPtr VIS_VSM_WIVSMSequence_maxNumTrack(System.IntPtr cppobjptr);

        /// <summary>
        /// エフェクトマネージャー取得
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_effectManager(System.IntPtr cppobjptr);

        /// <summary>
        /// LuaController 取得。スクリプト機能向け
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr VIS_VSM_WIVSMSequence_luaController(System.IntPtr cppobjptr);

        /// <summary>
        /// LuaController 登録。スクリプト機能向け
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_setLuaController(System.IntPtr cppobjptr, System.IntPtr pLuaController);

        /// <summary>
        /// 更新イベント登録
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_addUpdateObserver(System.IntPtr cppobjptr, System.IntPtr pIVSMUpdateObserver);

        /// <summary>
        /// 更新イベント解除
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMSequence_removeUpdateObserver(System.IntPtr cppobjptr, System.IntPtr pIVSMUpdateObserver);
        
        /// <summary>
        /// Cスタイル関数にポインタをわたすためのキャスト演算子
        /// </summary>
        public static explicit operator System.IntPtr(WIVSMSequence obj)
        {
            // Hands back the stored native pointer unchanged so the wrapper can be passed to
            // extern functions; after a successful Close on an owning instance it yields
            // IntPtr.Zero. Casting a null reference throws NullReferenceException because the
            // field is read directly.
            return obj._cppObjPtr;
        }
        /// <summary>
        /// Identity is the native pointer: two separate wrapper objects created around the same
        /// native sequence compare equal. A null argument or an object of an unrelated type gives
        /// false; an instance of a derived type passes the as-cast and is compared by pointer as
        /// well.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            WIVSMSequence tempObj = obj as WIVSMSequence;

            if (tempObj == null)
            {  return false;
            }
            return _cppObjPtr == tempObj._cppObjPtr;
        }
        /// <summary>
        /// The pointer value is narrowed from long to int, which in the default unchecked context
        /// keeps only the low 32 bits on 64-bit processes. Equal pointers still give equal hashes,
        /// so this stays consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_cppObjPtr.ToInt64();
        }

        /// <summary>
        /// constructorは外部から呼ばれる事を想定していません
        /// </summary>
        /// <param name="pSequence"></param>
        internal WIVSMSequence(System.IntPtr pSequence, bool isCreateUnmanagedObj = false)
        {
            // A zero pointer is rejected before anything else is built, so each constructed
            // instance starts with a non-zero pointer; only a successful owning Close sets it to
            // zero later.
            if (pSequence == System.IntPtr.Zero)
            {
                throw new System.ArgumentException("アンマネージオブジェクトではない");
            }
            // GlobalTempo is built from the same native pointer, once, and shared through the
            // GlobalTempo property until Close sets it to null.
            _globalTempo = new GlobalTempo(pSequence);
            // The flag decides ownership: false, the default, means the pointer belongs elsewhere,
            // so Close returns early and the finalizer stays silent; true means this wrapper must
            // release the native object through Close.
            _isCreateUnmanagedObj = isCreateUnmanagedObj;

            // The pointer is stored last, after the tempo helper exists; IsOpen, Equals and every
            // forwarding member read this field.
            _cppObjPtr = pSequence;
        }

        /// <summary>
        /// destructorは外部から呼ばれる事を想定していません
        /// </summary>
        ~WIVSMSequence()
        {
            // Performs only an ownership check and releases nothing: an owning wrapper whose
            // pointer was never cleared by a successful Close throws ApplicationException on the
            // finalizer thread, which in .NET ends the process. Non-owning wrappers and closed
            // ones finalize without effect.
            if (_isCreateUnmanagedObj == true)
            {
                if (_cppObjPtr != System.IntPtr.Zero)
                {
                    // 事故防止の為に発生。
                    throw new System.ApplicationException("アンマネージオブジェクトが破棄されていない");
                }
            }
        }

        /// <summary>
        /// 直近のエラー
        /// </summary>
        public VSMResult LastError
        {
            // Each read asks the native object; nothing is cached on the managed side, so the
            // value reflects whatever native call ran last.
            get { return VIS_VSM_WIVSMSequence_lastError(_cppObjPtr); }
        }

        /// <summary>
        /// 保持対象が存在するか判定
        /// </summary>
        public bool IsOpen
        {
            // A purely managed check of the pointer, true from construction until an owning Close
            // succeeds. Non-owning wrappers never turn false here because their Close returns
            // before touching the pointer.
            get { return this._cppObjPtr != System.IntPtr.Zero; }
        }

        /// <summary>
        /// 現在のシーケンス情報が保存に用いるXMLファイルと比較して更新があるか
        /// falseの時はシーケンスの保存が必要ない
        /// </summary>
        public bool IsDirty
        {
            get { return VIS_VSM_WIVSMSequence_isDirty(_cppObjPtr); }
        }
        /// <summary>
        /// シーケンス名
        /// </summary>
        public string Title
        {
            get {
                // The native side returns a null-terminated UTF-16 buffer; PtrToStringUni copies
                // it into a new managed string and returns null if the pointer is zero.
                return Marshal.PtrToStringUni(VIS_VSM_WIVSMSequence_title(this._cppObjPtr));
            }
            set {
                // The managed string is marshalled as a wide, null-terminated copy that lives only
                // for the duration of the call.
                VIS_VSM_WIVSMSequence_setTitle(this._cppObjPtr, value);
            }
        }
        /// <summary>
        /// 1フレームのサンプル数
        /// </summary>
        public Int64 NumSampleInFrame
        {
            get { return VIS_VSM_WIVSMSequence_numSampleInFrame(_cppObjPtr); }
        }

        /// <summary>
        /// カレントポジション
        /// </summary>
        public VSMAbsTick CurrentPosition
        {
            // Position crosses the boundary as a plain int tick: the getter rewraps it as
            // VSMAbsTick and the setter sends value.Tick.
            get{ return new VSMAbsTick(VIS_VSM_WIVSMSequence_currentPosition(_cppObjPtr)); }
            set{ VIS_VSM_WIVSMSequence_setCurrentPosition(_cppObjPtr, value.Tick); }
        }
        /// <summary>
        /// ループ再生の実施有無
        /// </summary>
        public bool IsLoopOn
        {
            get { return VIS_VSM_WIVSMSequence_isLoopOn(_cppObjPtr);}
            set { VIS_VSM_WIVSMSequence_setLoopOn(_cppObjPtr, value); }
        }

        /// <summary>
        /// ループ範囲
        /// </summary>
        public VSMLoopRange LoopRange
        {
            get
            {
                VSMLoopRange val;
                // The native function fills the struct through an out parameter, so each read
                // produces a fresh copy; changing fields of the returned struct does not change
                // the sequence until it is assigned back.
                VIS_VSM_WIVSMSequence_loopRange(_cppObjPtr, out val);
                return val;
            }
            set
            {
                // Unlike SetLoopRange, which reports a refused range as false, this setter turns a
                // false result into ApplicationException, so assigning a range the native side
                // refuses throws. The value is passed by ref to the setter's own copy of the
                // struct.
                if (VIS_VSM_WIVSMSequence_setLoopRange(_cppObjPtr, ref value) == false)
                {
                    throw new System.ApplicationException("ループ範囲設定に失敗した");
                }
            }
        }

        /// <summary>
        /// プリセンド時間
        /// </summary>
        public int PresendTime
        {
            get { return VIS_VSM_WIVSMSequence_presendTime(this._cppObjPtr); }
        }

        /// <summary>
        /// StagedがあるとUndo(),Redo()を受け付けない。
        /// isStaged()がtrueの場合はcommit()かrollback()を実行する必要がある。
        /// </summary>
        public bool IsStaged
        {
            get { return VIS_VSM_WIVSMSequence_isStaged(_cppObjPtr); }
        }

        /// <summary>
        /// レンダリング状態通知
        /// </summary>
        public bool CanInvokeRendererObservers
        {
            get { return VIS_VSM_WIVSMSequence_canInvokeRendererObservers(_cppObjPtr); }
        }

        /// <summary>
        /// レンダリング実行
        /// </summary>
        public bool IsFinishedRendering
        {
            get { return VIS_VSM_WIVSMSequence_isFinishedRendering(_cppObjPtr); }
        }

        /// <summary>
        /// シーケンス固有の情報
        /// </summary>
        public GlobalTempo GlobalTempo
        {
            // Returns the instance built in the constructor; after a successful owning Close this
            // returns null.
            get { return this._globalTempo; }
        }

        /// <summary>
        /// テンポ数
        /// </summary>
        public ulong NumTempos
        {
            get
            {
                // Native counts are size_t and arrive as UIntPtr.
                var val = VIS_VSM_WIVSMSequence_numTempo(_cppObjPtr);
                // On 64-bit processes the full value is read; on 32-bit processes ToUInt32 is used
                // and widened to ulong, which is lossless because the pointer-sized value is 32
                // bits there. Every count, undo and concurrency member below converts the same
                // way.
                return (System.UIntPtr.Size == 8) ? val.ToUInt64() : val.ToUInt32();
            }
        }

        /// <summary>
        /// テンポトラックの表示情報
        /// </summary>
        public bool IsTempoTrackFolded
        {
            get { return VIS_VSM_WIVSMSequence_isTempoTrackFolded(_cppObjPtr); }
            set { VIS_VSM_WIVSMSequence_foldTempoTrack(_cppObjPtr, value); }
        }

        /// <summary>
        /// テンポトラックの表示情報
        /// </summary>
        public double HeightTempoTrack
        {
            get {
                // Each read asks native code for the stored lane height.
                var val = VIS_VSM_WIVSMSequence_heightTempoTrack(_cppObjPtr);
                // A positive native height is returned as is; zero, a negative value or NaN fails
                // the 0 < val test and falls back to the larger of the default and minimum
                // constants, both 20, so the fallback is 20. The setter forwards the value and
                // discards the native bool result.
                return (0 < val) ? val : System.Math.Max(_defaultHeightTempoTrack, MinHeightTempoTrack); ;
            }
            set { VIS_VSM_WIVSMSequence_setHeightTempoTrack(_cppObjPtr, value); }
        }

        /// <summary>
        /// タイムシグネチャーの数
        /// </summary>
        public ulong NumTimeSigs
        {
            get
            {
                var val = VIS_VSM_WIVSMSequence_numTimeSig(_cppObjPtr);
                return (System.UIntPtr.Size == 8) ? val.ToUInt64() : val.ToUInt32();
            }
        }

        /// <summary>
        /// タイムシグネチャートラックの表示情報
        /// </summary>
        public bool IsTimeSigTrackFolded
        {
            get { return VIS_VSM_WIVSMSequence_isTimeSigTrackFolded(_cppObjPtr); }
            set { VIS_VSM_WIVSMSequence_foldTimeSigTrack(_cppObjPtr, value); }
        }

        /// <summary>
        /// テンポトラック上に設置できるタイムシグネチャーの最小値
        /// </summary>
        public VSMTimeSigEvent MinTimeSigValue
        {
            get
            {
                VSMTimeSigEvent val;
                // The minimum, maximum and default time signature getters each fill a fresh struct
                // from native code on every access; nothing is cached, and InsertTimeSig does not
                // compare its event against them.
                VIS_VSM_WIVSMSequence_minTimeSigData(_cppObjPtr, out val);
                return val;
            }
        }

        /// <summary>
        /// テンポトラック上に設置できるタイムシグネチャーの最大値
        /// </summary>
        public VSMTimeSigEvent MaxTimeSigValue
        {
            get
            {
                VSMTimeSigEvent val;
                VIS_VSM_WIVSMSequence_maxTimeSigData(_cppObjPtr, out val);
                return val;
            }
        }

        /// <summary>
        /// テンポトラック上に設置できるタイムシグネチャーのデフォルト値
        /// </summary>
        public VSMTimeSigEvent DefaultTimeSigValue
        {
            get
            {
                VSMTimeSigEvent val;
                VIS_VSM_WIVSMSequence_defaultTimeSigData(_cppObjPtr, out val);
                return val;
            }
        }

        /// <summary>
        /// マスターボリュームの数
        /// </summary>
        public ulong NumMasterVolumes
        {
            get
            {
                var val = VIS_VSM_WIVSMSequence_numMasterVolume(_cppObjPtr);
                return (System.UIntPtr.Size == 8) ? val.ToUInt64() : val.ToUInt32();
            }
        }

        /// <summary>
        /// マスターボリュームトラックの表示情報
        /// </summary>
        public bool IsMasterVolumeTrackFolded
        {
            get { return VIS_VSM_WIVSMSequence_isMasterVolumeTrackFolded(_cppObjPtr); }
            set { VIS_VSM_WIVSMSequence_foldMasterVolumeTrack(_cppObjPtr, value); }
        }

        /// <summary>
        /// マスターボリュームトラックの表示情報
        /// </summary>
        public double HeightMasterVolumeTrack
        {
            get {
                var val = VIS_VSM_WIVSMSequence_heightMasterVolumeTrack(_cppObjPtr);
                // Same fallback rule as HeightTempoTrack with the master-volume constants: a
                // native height of 0 reads back as Max(20, 20) = 20, while 35.5 is returned
                // unchanged.
                return (0 < val) ? val : System.Math.Max(_defaultHeightMasterVolumeTrack, MinHeightMasterVolumeTrack);
            }
            set { VIS_VSM_WIVSMSequence_setHeightMasterVolumeTrack(_cppObjPtr, value); }
        }

        /// <summary>
        /// トラック数
        /// </summary>
        public ulong NumTrack
        {
            get
            {
                var val = VIS_VSM_WIVSMSequence_numTrack(_cppObjPtr);
                return (System.UIntPtr.Size == 8) ? val.ToUInt64() : val.ToUInt32();
            }
        }

        /// <summary>
        /// 最大トラック数
        /// </summary>
        public ulong MaxNumTrack
        {
            get
            {
                var val = VIS_VSM_WIVSMSequence_maxNumTrack(_cppObjPtr);
                // InsertTrackEx does not compare NumTrack against this value before inserting;
                // callers that want to respect the limit compare the two themselves.
                return (System.UIntPtr.Size == 8) ? val.ToUInt64() : val.ToUInt32();
            }
        }

        /// <summary>
        /// エフェクトマネージャー取得
        /// </summary>
        public WIVSMEffectManager EffectManager
        {
            get
            {
                // A new WIVSMEffectManager wrapper is made on every access, so two reads return
                // different managed objects around the same native pointer; the result is null
                // only when the native side returns zero.
                System.IntPtr pEffectManager = VIS_VSM_WIVSMSequence_effectManager(_cppObjPtr);
                if (pEffectManager != System.IntPtr.Zero)
                {
                    return new WIVSMEffectManager(pEffectManager);
                }
                return null;
            }
        }

        /// <summary>
        /// 現在のシーケンス情報を指定ファイルパスに保存する
        /// 
        /// \param[in] path
        /// 保存するファイルのパスを指定
        /// \param[in] prettify
        /// 保存するファイルを整形するかを指定
        /// </summary>
        public bool Save(string filePath, bool prettify)
        {
            // A null path returns false without a native call; any other string is forwarded as a
            // wide string together with the prettify flag, and the native success flag is
            // returned.
            if (filePath == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_save(_cppObjPtr, filePath, prettify);
        }

        /// <summary>
        /// このVSMのレンダリングを停止し、保持している全ての読み込み済みデータやエラーを消去する
        /// 読み込み済みデータが破棄されるため以後レンダリングは無効となる。もう一度レンダリングしたい場合は読込処理を再度おこなう必要がある
        /// close()後も getLastError() でのエラー取得は可能。次回の processing 操作で結果が解放される
        /// \retval true
        /// \retval false
        /// 読み込み済みではなく、エラーもなし
        /// \remark
        /// パフォーマンス上ほとんど意味がないため，リソースの開放を確実にしたいケース以外では不要。
        /// デストラクタでも同様のことをおこなっているため C# 向けに特化した機能
        /// </summary>
        public bool Close()
        {
            // Unmanagedオブジェクトを直接作っていないならば、何もせずにreturn trueでいい。
            if (_isCreateUnmanagedObj == false)
            {
                return true;
            }
            // Managed state is cleared only when the native close reports success: the tempo
            // helper is dropped, the pointer is zeroed so IsOpen turns false, and the ownership
            // flag is cleared so the finalizer stops throwing and a second Close returns true
            // without a native call. On false all three remain, so Close can be retried.
            bool val = VIS_VSM_WIVSMSequence_close(_cppObjPtr);
            if (val == true)
            {
                _globalTempo = null;
                _cppObjPtr = System.IntPtr.Zero;
                _isCreateUnmanagedObj = false;
            }
            return val;
        }

        /// <summary>
        /// 指定小節の開始位置を示すTickを返す
        /// </summary>
        public VSMAbsTick GetTickFromBar(int bar)
        {
            // The bar number is passed to native code without a range check here, and the returned
            // int is wrapped as an absolute tick.
            return new VSMAbsTick(VIS_VSM_WIVSMSequence_tickFromBar(_cppObjPtr, bar));
        }

        /// <summary>
        /// 指定位置にどの小節拍位置にあるか返す
        /// </summary>
        public VSMSequenceTime GetSequenceTimeFromTick(VSMAbsTick absPosition)
        {
            VSMSequenceTime time;
            // The native side fills a bar and beat description through an out struct;
            // GetMostRecentBarFromTick reads only its Bar field.
            VIS_VSM_WIVSMSequence_timeFromTick(_cppObjPtr, absPosition.Tick, out time);
            return time;
        }

        /// <summary>
        /// 指定開始位置から指定位置までの経過秒数を返す
        /// </summary>
        public double GetMillisecFromTick(VSMAbsTick absPositionStart, VSMAbsTick absPositionEnd)
        {
            // Both absolute positions are unwrapped to int ticks and the native side computes the
            // elapsed milliseconds between them.
            return VIS_VSM_WIVSMSequence_msecFromTick(_cppObjPtr, absPositionStart.Tick, absPositionEnd.Tick);
        }

        /// <summary>
        /// 指定開始位置から指定経過秒数をもつ位置を返す
        /// </summary>
        public Int32 GetTickFromMillisec(VSMAbsTick absPositionStart, double msecEnd)
        {
            // The inverse of GetMillisecFromTick: a start tick plus elapsed milliseconds gives a
            // tick, returned as a raw Int32 rather than a VSMAbsTick.
            return VIS_VSM_WIVSMSequence_tickFromMsec(_cppObjPtr, absPositionStart.Tick, msecEnd);
        }

        /// <summary>
        /// 指定サンプルにおける秒数を求める
        /// </summary>
        public double GetMillisecFromSample(Int64 sample, VSMSamplingRate samplingRate)
        {
            // The sample and millisecond conversions take the sampling rate as an argument instead
            // of reading GetSamplingRate, so callers choose which rate applies to the conversion.
            return VIS_VSM_WIVSMSequence_msecFromSample(_cppObjPtr, sample, samplingRate);
        }

        /// <summary>
        /// 指定秒数に近いサンプルポイントを返す
        /// </summary>
        public Int64 GetSampleFromMillisec(double msec, VSMSamplingRate samplingRate)
        {
            return VIS_VSM_WIVSMSequence_sampleFromMsec(_cppObjPtr, msec, samplingRate);
        }

        /// <summary>
        /// ループ範囲
        /// </summary>
        public bool SetLoopRange(VSMLoopRange loopRange)
        {
            // Reports a refused range as false instead of throwing, unlike the LoopRange setter;
            // the range computed by CalcLoopRange can be applied through either.
            return VIS_VSM_WIVSMSequence_setLoopRange(_cppObjPtr, ref loopRange);
        }

        /// <summary>
        /// サンプリングレート
        /// </summary>
        public VSMSamplingRate GetSamplingRate()
        {
            return VIS_VSM_WIVSMSequence_samplingRate(_cppObjPtr);
        }

        /// <summary>
        /// サンプリングレート
        /// </summary>
        public bool SetSamplingRate(VSMSamplingRate samplingRate)
        {
            // Returns the native success flag; GetSamplingRate reads back whatever rate the native
            // side kept after this call.
            return VIS_VSM_WIVSMSequence_setSamplingRate(_cppObjPtr, samplingRate);
        }

        /// <summary>
        /// 非同期レンダリングを開始する
        /// </summary>
        public void StartAsyncRendering()
        {
            VIS_VSM_WIVSMSequence_startAsyncRendering(_cppObjPtr);
        }

        /// <summary>
        /// 非同期レンダリングを停止する
        /// </summary>
        public void StopAsyncRendering()
        {
            VIS_VSM_WIVSMSequence_stopAsyncRendering(_cppObjPtr);
        }

        /// <summary>
        /// 非同期レンダリング実行中
        /// </summary>
        public bool CanAsyncRendering()
        {
            return VIS_VSM_WIVSMSequence_canAsyncRendering(_cppObjPtr);
        }

        /// <summary>
        /// レンダリング実行のスレッド並列数取得
        /// </summary>
        public ulong GetRendererConcurrency()
        {
            var val = VIS_VSM_WIVSMSequence_rendererConcurrency(_cppObjPtr);
            return (System.UIntPtr.Size == 8) ? val.ToUInt64() : val.ToUInt32();
        }

        /// <summary>
        /// レンダリング実行のスレッド並列数設定
        /// </summary>
        public ulong SetRendererConcurrency(ulong concurrency)
        {
            // The requested count is cast to UIntPtr for the size_t parameter, and the size_t the
            // native call returns is converted back the same way as the counts above.
            var val = VIS_VSM_WIVSMSequence_setRendererConcurrency(_cppObjPtr, (System.UIntPtr)concurrency);
            return (System.UIntPtr.Size == 8) ? val.ToUInt64() : val.ToUInt32();
        }

        /// <summary>
        /// レンダリング実行のスレッド並列数取得(デフォルト設定値)
        /// </summary>
        public ulong GetDefaultRendererConcurrency()
        {
            var val = VIS_VSM_WIVSMSequence_defaultRendererConcurrency(_cppObjPtr);
            return (System.UIntPtr.Size == 8) ? val.ToUInt64() : val.ToUInt32();
        }

        /// <summary>
        /// レンダリング状態通知
        /// </summary>
        public bool AddRendererObserver(WIVSMRendererObserver rendereObserver)
        {
            // The observer is passed as the native pointer produced by its explicit IntPtr cast,
            // and the native bool result is returned unchanged; RemoveRendererObserver passes the
            // same pointer for removal.
            return VIS_VSM_WIVSMSequence_addRendererObserver(_cppObjPtr, (System.IntPtr)rendereObserver);
        }

        /// <summary>
        /// レンダリング状態通知
        /// </summary>
        public bool RemoveRendererObserver(WIVSMRendererObserver rendereObserver)
        {
            return VIS_VSM_WIVSMSequence_removeRendererObserver(_cppObjPtr, (System.IntPtr)rendereObserver);
        }

        /// <summary>
        /// レンダリング状態通知
        /// </summary>
        public void InvokeRendererObserver()
        {
            VIS_VSM_WIVSMSequence_invokeRendererObservers(_cppObjPtr);
        }

        /// <summary>
        /// レンダリング実行
        /// </summary>
        [System.Obsolete("Use Async Rendering.", true)]
        public bool RenderMidiPart(WIVSMMidiPart midiPart)
        {
            // Marked Obsolete with the error flag set, so any call to it is a compile error; the
            // body returns false for a null part and otherwise forwards the part's native pointer.
            if (midiPart == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_renderMidiPart(_cppObjPtr, (System.IntPtr)midiPart);
        }

        /// <summary>
        /// Undo最大数
        /// </summary>
        public ulong GetMaxUndoCount()
        {
            var val = VIS_VSM_WIVSMSequence_maxUndoCount(_cppObjPtr);
            return (System.UIntPtr.Size == 8) ? val.ToUInt64() : val.ToUInt32();
        }

        /// <summary>
        /// Undo最大数
        /// </summary>
        public void SetMaxUndoCount(UInt64 maxUndoCount)
        {
            // The managed UInt64 is cast to UIntPtr to match the native size_t parameter;
            // GetMaxUndoCount converts the stored value back.
            VIS_VSM_WIVSMSequence_setMaxUndoCount(_cppObjPtr, (System.UIntPtr)maxUndoCount);
        }

        /// <summary>
        /// 変更履歴管理可能に登録
        /// </summary>
        public bool Commit(bool updateHistory = true)
        {
            // Callers that omit the argument pass true for updateHistory; passing false forwards
            // that choice to native code unchanged, and the native success flag is returned.
            return VIS_VSM_WIVSMSequence_commit(_cppObjPtr, updateHistory);
        }

        /// <summary>
        /// 最後に登録したコミットをロールバック
        /// </summary>
        public bool Rollback()
        {
            return VIS_VSM_WIVSMSequence_rollback(_cppObjPtr);
        }

        /// <summary>
        /// Undo 可能か
        /// </summary>
        public bool CanUndo()
        {
            return VIS_VSM_WIVSMSequence_canUndo(_cppObjPtr);
        }

        /// <summary>
        /// 変更履歴を一つ戻す
        /// Undo可能な状態でコールすると変更履歴にない変更を戻してもRedoはできなくなる
        /// </summary>
        public void Undo()
        {
            // Forwards without checking CanUndo or IsStaged; callers that need to know whether a
            // step will happen check those first, and the same holds for Redo below.
            VIS_VSM_WIVSMSequence_undo(_cppObjPtr);
        }

        /// <summary>
        /// Redo 可能か
        /// </summary>
        public bool CanRedo()
        {
            return VIS_VSM_WIVSMSequence_canRedo(_cppObjPtr);
        }

        /// <summary>
        /// 変更履歴を一つ進める
        /// </summary>
        public void Redo()
        {
            VIS_VSM_WIVSMSequence_redo(_cppObjPtr);
        }

        /// <summary>
        /// テンポ。size_t_index が 0 の場合にテンポトラック上のテンポがない時はデフォルト値（120）を持つ初期位置にテンポを立てる
        /// </summary>
        public WIVSMTempo GetTempo(ulong index)
        {
            // The ulong index is cast to the native size_t; a zero native pointer becomes null,
            // otherwise a new wrapper is created on every call, so repeated calls for one index
            // return distinct objects.
            System.IntPtr pTempo = VIS_VSM_WIVSMSequence_tempo(_cppObjPtr, (System.UIntPtr)index);
            if (pTempo != System.IntPtr.Zero)
            {
                return new WIVSMTempo(pTempo);
            }
            return null;
        }

        /// <summary>
        /// 指定したテンポがテンポトラック上にあるか
        /// </summary>
        public bool HasTempo(WIVSMTempo tempo)
        {
            // A null tempo answers false without a native call; the Has, Remove and Move helpers
            // for tempos, time signatures, master volumes and tracks below share this null
            // short-circuit before reaching native code.
            if (tempo == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_hasTempo(_cppObjPtr, (System.IntPtr)tempo);
        }

        /// <summary>
        /// テンポトラック上に設置できるテンポの最小値
        /// </summary>
        public int GetMinTempoValue()
        {
            return VIS_VSM_WIVSMSequence_minTempoValue(_cppObjPtr);
        }

        /// <summary>
        /// テンポトラック上に設置できるテンポの最大値
        /// </summary>
        public int GetMaxTempoValue()
        {
            return VIS_VSM_WIVSMSequence_maxTempoValue(_cppObjPtr);
        }

        /// <summary>
        /// テンポトラック上に設置できるテンポのデフォルト値
        /// </summary>
        public int GetDefaultTempoValue()
        {
            // The minimum, maximum and default tempo values come straight from native code;
            // InsertTempo below does not compare its value with them.
            return VIS_VSM_WIVSMSequence_defaultTempoValue(_cppObjPtr);
        }

        /// <summary>
        /// 指定した相対位置にテンポを挿入
        /// </summary>
        public WIVSMTempo InsertTempo(VSMRelTick relPosition, int value)
        {
            // The relative tick is unwrapped to int; a zero native pointer becomes null rather
            // than a wrapper around zero, which the wrapper constructors may refuse.
            System.IntPtr pTempo = VIS_VSM_WIVSMSequence_insertTempo(_cppObjPtr, relPosition.Tick, value);
            if (pTempo != System.IntPtr.Zero)
            {
                return new WIVSMTempo(pTempo);
            }
            return null;
        }

        /// <summary>
        /// 指定した相対位置にpIVSMTempoのコピーを挿入
        /// </summary>
        public WIVSMTempo DuplicateTempo(VSMRelTick relPosition, WIVSMTempo tempo)
        {
            // A null source returns null before any native call; otherwise the source's native
            // pointer and the target tick are passed, and the new tempo the native side returns is
            // wrapped.
            if (tempo == null)
            {
                return null;
            }
            System.IntPtr pTempo = VIS_VSM_WIVSMSequence_duplicateTempo(_cppObjPtr, relPosition.Tick, (System.IntPtr)tempo);
            if (pTempo != System.IntPtr.Zero)
            {
                return new WIVSMTempo(pTempo);
            }
            return null;
        }

        /// <summary>
        /// テンポを削除
        /// TickがZeroに設置されたテンポは削除できない
        /// </summary>
        public bool RemoveTempo(WIVSMTempo tempo)
        {
            if(tempo == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_removeTempo(_cppObjPtr, (System.IntPtr)tempo);
        }

        /// <summary>
        /// pIVSMTempo を指定した相対位置に移動させる
        /// </summary>
        public bool MoveTempo(VSMRelTick relPosition, WIVSMTempo tempo)
        {
            if (tempo == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_moveTempo(_cppObjPtr, relPosition.Tick, (System.IntPtr)tempo);
        }

        /// <summary>
        /// タイムシグネチャー
        /// </summary>
        public WIVSMTimeSig GetTimeSig(ulong index)
        {
            // Same pattern as GetTempo: the index is cast to size_t and a zero pointer becomes
            // null instead of a wrapper.
            System.IntPtr pTimeSig = VIS_VSM_WIVSMSequence_timeSig(_cppObjPtr, (System.UIntPtr)index);
            if (pTimeSig != System.IntPtr.Zero)
            {
                return new WIVSMTimeSig(pTimeSig);
            }
            return null;
        }

        /// <summary>
        /// 指定したタイムシグネチャーがテンポトラック上にあるか
        /// </summary>
        public bool HasTimeSig(WIVSMTimeSig timeSig)
        {
            if (timeSig == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_hasTimeSig(_cppObjPtr, (System.IntPtr)timeSig);
        }

        /// <summary>
        /// 指定した小節にタイムシグネチャーを挿入
        /// </summary>
        public WIVSMTimeSig InsertTimeSig(Int32 bar, VSMTimeSigEvent timeSigEvent)
        {
            // timeSigEvent is a by-value parameter, so the [In] ref passes a reference to this
            // method's own copy. Unlike the tempo and master-volume inserts, the position here is
            // a bar number, not a tick.
            System.IntPtr pTimeSig = VIS_VSM_WIVSMSequence_insertTimeSig(_cppObjPtr, bar, ref timeSigEvent);
            if (pTimeSig != System.IntPtr.Zero)
            {
                return new WIVSMTimeSig(pTimeSig);
            }
            return null;
        }

        /// <summary>
        /// 指定した小節にpIVSMTimeSigのコピーを挿入
        /// </summary>
        public WIVSMTimeSig DuplicateTimeSig(Int32 bar, WIVSMTimeSig timeSig)
        {
            if (timeSig == null)
            {
                return null;
            }
            System.IntPtr pTimeSig = VIS_VSM_WIVSMSequence_dupulicateTimeSig(_cppObjPtr, bar, (System.IntPtr)timeSig);
            if (pTimeSig != System.IntPtr.Zero)
            {
                return new WIVSMTimeSig(pTimeSig);
            }
            return null;
        }

        /// <summary>
        /// タイムシグネチャーを削除
        /// Tickが原点に設置されたタイムシグネチャーは削除できない
        /// </summary>
        public bool RemoveTimeSig(WIVSMTimeSig timeSig)
        {
            if (timeSig == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_removeTimeSig(_cppObjPtr, (System.IntPtr)timeSig);
        }

        /// <summary>
        /// pIVSMTimeSig を指定した小節に移動させる
        /// </summary>
        public bool MoveTimeSig(Int32 bar, WIVSMTimeSig timeSig)
        {
            if (timeSig == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_moveTimeSig(_cppObjPtr, bar, (System.IntPtr)timeSig);
        }

        /// <summary>
        /// マスターボリューム
        /// </summary>
        public WIVSMMasterVolume GetMasterVolume(ulong index)
        {
            System.IntPtr pMasterVolume = VIS_VSM_WIVSMSequence_masterVolume(_cppObjPtr, (System.UIntPtr)index);
            if (pMasterVolume != System.IntPtr.Zero)
            {
                return new WIVSMMasterVolume(pMasterVolume);
            }
            return null;
        }

        /// <summary>
        /// 指定したマスターボリュームがマスターボリュームトラック上にあるか
        /// </summary>
        public bool HasMasterVolume(WIVSMMasterVolume masterVolume)
        {
            if (masterVolume == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_hasMasterVolume(_cppObjPtr, (System.IntPtr)masterVolume);
        }

        /// <summary>
        /// マスターボリュームトラック上に設置できるマスターボリュームの最小値
        /// </summary>
        public int GetMinVolumeValue()
        {
            return VIS_VSM_WIVSMSequence_minVolumeValue(_cppObjPtr);
        }

        /// <summary>
        /// マスターボリュームトラック上に設置できるマスターボリュームの最大値
        /// </summary>
        public int GetMaxVolumeValue()
        {
            return VIS_VSM_WIVSMSequence_maxVolumeValue(_cppObjPtr);
        }

        /// <summary>
        /// マスターボリュームトラック上に設置できるマスターボリュームのデフォルト値
        /// </summary>
        public int GetDefaultVolumeValue()
        {
            return VIS_VSM_WIVSMSequence_defaultVolumeValue(_cppObjPtr);
        }

        /// <summary>
        /// 指定した相対位置にマスターボリュームを挿入
        /// </summary>
        public WIVSMMasterVolume InsertMasterVolume(VSMRelTick relPosition, int value)
        {
            // The relative tick and raw volume value go to native code unchecked here;
            // GetMinVolumeValue and GetMaxVolumeValue give the limits callers can compare against
            // first.
            System.IntPtr pMasterVolume = VIS_VSM_WIVSMSequence_insertMasterVolume(_cppObjPtr, relPosition.Tick, value);
            if (pMasterVolume != System.IntPtr.Zero)
            {
                return new WIVSMMasterVolume(pMasterVolume);
            }
            return null;
        }

        /// <summary>
        /// 指定した相対位置にpVSMMasterVolumeのコピーを挿入
        /// </summary>
        public WIVSMMasterVolume DuplicateMasterVolume(VSMRelTick relPosition, WIVSMMasterVolume masterVolume)
        {
            if (masterVolume == null)
            {
                return null;
            }
            System.IntPtr pMasterVolume = VIS_VSM_WIVSMSequence_duplicateMasterVolume(_cppObjPtr, relPosition.Tick, (System.IntPtr)masterVolume);
            if (pMasterVolume != System.IntPtr.Zero)
            {
                return new WIVSMMasterVolume(pMasterVolume);
            }
            return null;
        }

        /// <summary>
        /// マスターボリュームを削除
        /// TickがZeroに設置されたマスターボリュームは削除できない
        /// </summary>
        public bool RemoveMasterVolume(WIVSMMasterVolume masterVolume)
        {
            if (masterVolume == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_removeMasterVolume(_cppObjPtr, (System.IntPtr)masterVolume);
        }

        /// <summary>
        /// pIVSMMasterVolume を指定した相対位置に移動させる
        /// </summary>
        public bool MoveMasterVolume(VSMRelTick relPosition, WIVSMMasterVolume masterVolume)
        {
            if (masterVolume == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_moveMasterVolume(_cppObjPtr, relPosition.Tick, (System.IntPtr)masterVolume);
        }

        /// <summary>
        /// トラック
        /// </summary>
        public WIVSMTrack GetTrack(ulong index)
        {
            // Always wraps the result as the base WIVSMTrack, whatever the track's type;
            // MidiTracks and AudioTracks rewrap by checking Type.
            System.IntPtr pTrack = VIS_VSM_WIVSMSequence_track(_cppObjPtr, (System.UIntPtr)index);
            if (pTrack != System.IntPtr.Zero)
            {
                return new WIVSMTrack(pTrack);
            }
            return null;
        }

        /// <summary>
        /// 指定したトラックがトラックリストに存在するかチェック。
        /// </summary>
        public bool HasTrack(WIVSMTrack track)
        {
            if (track == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_hasTrack(_cppObjPtr, (System.IntPtr)track);
        }

        /// <summary>
        /// 指定したインデックスに新規MIDIトラックを挿入
        /// </summary>
        private WIVSMMidiTrack InsertMidiTrack(ulong index, string name)
        {
            // Private, and reached only through InsertTrackEx, which also seeds volume and panpot
            // points. A null name returns null without touching the sequence.
            if (name == null)
            {
                return null;
            }
            System.IntPtr pTrack = VIS_VSM_WIVSMSequence_insertMidiTrack(_cppObjPtr, (System.UIntPtr)index, name);
            if (pTrack != System.IntPtr.Zero)
            {
                return new WIVSMMidiTrack(pTrack);
            }
            return null;
        }

        /// <summary>
        /// 指定したインデックスに新規オーディオトラックを挿入
        /// </summary>
        private WIVSMAudioTrack InsertAudioTrack(ulong index, string name)
        {
            // Mirrors InsertMidiTrack, but the native audio-track export is called and the result
            // is wrapped as WIVSMAudioTrack.
            if (name == null)
            {
                return null;
            }
            System.IntPtr pTrack = VIS_VSM_WIVSMSequence_insertAudioTrack(_cppObjPtr, (System.UIntPtr)index, name);
            if (pTrack != System.IntPtr.Zero)
            {
                return new WIVSMAudioTrack(pTrack);
            }
            return null;
        }

        /// <summary>
        /// 指定したインデックスにトラックを挿入
        /// </summary>
        public WIVSMTrack DuplicateTrack(ulong index, WIVSMTrack track)
        {
            if (track == null)
            {
                return null;
            }
            // The copy is wrapped as a plain WIVSMTrack even when the source was passed in as a
            // MIDI or audio wrapper, and unlike InsertTrackEx no volume or panpot point is added
            // here.
            System.IntPtr pTrack = VIS_VSM_WIVSMSequence_duplicateTrack(_cppObjPtr, (System.UIntPtr)index, (System.IntPtr)track);
            if (pTrack != System.IntPtr.Zero)
            {
                return new WIVSMTrack(pTrack);
            }
            return null;
        }

        /// <summary>
        /// 指定したトラックをシーケンスから削除
        /// </summary>
        public bool RemoveTrack(WIVSMTrack track)
        {
            if (track == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMSequence_removeTrack(_cppObjPtr, (System.IntPtr)track);
        }

        /// <summary>
        /// 指定したトラックを移動
        /// </summary>
        public bool MoveTrack(ulong fromIndex, ulong toIndex)
        {
            // Both indices go to native code as size_t with no range check here; the native bool
            // is the only report of a refused move.
            return VIS_VSM_WIVSMSequence_moveTrack(_cppObjPtr, (System.UIntPtr)fromIndex, (System.UIntPtr)toIndex);
        }

        /// <summary>
        /// LuaController 取得。スクリプト機能向け
        /// </summary>
        public System.IntPtr GetLuaController()
        {
            // The Lua controller pointer passes through untouched in both directions; no wrapper
            // type is involved, so the caller manages what it points to.
            return VIS_VSM_WIVSMSequence_luaController(_cppObjPtr);
        }

        /// <summary>
        /// LuaController 登録。スクリプト機能向け
        /// </summary>
        public void SetLuaController(System.IntPtr pLuaController)
        {
            VIS_VSM_WIVSMSequence_setLuaController(_cppObjPtr, pLuaController);
        }

        /// <summary>
        /// 更新イベント登録
        /// </summary>
        public bool AddUpdateObserver(WIVSMUpdateObserver observer)
        {
            return VIS_VSM_WIVSMSequence_addUpdateObserver(_cppObjPtr, (System.IntPtr)observer);
        }

        /// <summary>
        /// 更新イベント解除
        /// </summary>
        public void RemoveUpdateObserver(WIVSMUpdateObserver observer)
        {
            // The native removal export returns void, so unlike AddUpdateObserver this method
            // cannot report whether anything was removed.
            VIS_VSM_WIVSMSequence_removeUpdateObserver(_cppObjPtr, (System.IntPtr)observer);
        }

        /// <summary>
        /// テンポトラックの表示の最小の高さ
        /// </summary>
        public static double MinHeightTempoTrack
        {
            get { return _minHeightTempoTrack; }
        }

        /// <summary>
        /// マスターボリュームトラックの表示の最小の高さ
        /// </summary>
        public static double MinHeightMasterVolumeTrack
        {
            get { return _minHeightMasterVolumeTrack; }
        }

        /// <summary>
        /// 自動正規化の時間[ms]
        /// </summary>
        public static double AutoNormalizeMsec
        {
            get { return _autoNormalizeMsec; }
        }
        /// <summary>
        /// ループ範囲の最小長
        /// </summary>
        public static int MinLoopRange
        {
            // CalcLoopRange reads this 480 both as the minimum span between markers and, halved to
            // 240, as the snapping distance.
            get { return _minLoopRange; }
        }

        /// <summary>
        /// テンポのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMTempo> Tempos
        {
            get
            {
                // A new list is built on every access: NumTempos is re-read from native code on
                // each loop test and each element is a fresh wrapper from GetTempo, so the list is
                // a snapshot and two accesses never share wrapper objects.
                var list = new System.Collections.Generic.List<WIVSMTempo>();
                for(ulong index = 0; index < NumTempos; index++)
                {
                    list.Add(GetTempo(index));
                }
                return list;
            }
        }

        /// <summary>
        /// 選択されたテンポが存在するかどうか
        /// </summary>
        public bool HasSelectedTempo
        {
            get
            {
                // Builds the whole Tempos snapshot first and only then stops at the first selected
                // entry, so the cost is one native lookup per tempo even when the first one is
                // selected.
                foreach (WIVSMTempo tempo in Tempos)
                {
                    if(tempo.IsSelected == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// 選択されたテンポのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMTempo> SelectedTempos
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMTempo>();
                // Filters a fresh snapshot in index order; the resulting list can be passed
                // straight to RemoveTempos.
                foreach (WIVSMTempo tempo in Tempos)
                {
                    if (tempo.IsSelected == true)
                    {
                        list.Add(tempo);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// タイムシグネチャーのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMTimeSig> TimeSigs
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMTimeSig>();
                // Same snapshot pattern as Tempos, for time signatures: the count is re-read on
                // each loop test and each element is a new wrapper.
                for (ulong index = 0; index < NumTimeSigs; index++)
                {
                    list.Add(GetTimeSig(index));
                }
                return list;
            }
        }
        
        /// <summary>
        /// 選択されたタイムシグネチャーが存在するかどうか
        /// </summary>
        public bool HasSelectedTimeSig
        {
            get
            {
                // Like HasSelectedTempo, the full TimeSigs snapshot is built before the early
                // return.
                foreach (WIVSMTimeSig timeSig in TimeSigs)
                {
                    if (timeSig.IsSelected == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// 選択されたタイムシグネチャーのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMTimeSig> SelectedTimeSigs
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMTimeSig>();
                foreach (WIVSMTimeSig timeSig in TimeSigs)
                {
                    if (timeSig.IsSelected == true)
                    {
                        list.Add(timeSig);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// マスターボリュームのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMMasterVolume> MasterVolumes
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMMasterVolume>();
                // Same snapshot pattern for master volumes; SelectedMasterVolumes feeds
                // RemoveMasterVolumes.
                for (ulong index = 0; index < NumMasterVolumes; index++)
                {
                    list.Add(GetMasterVolume(index));
                }
                return list;
            }
        }

        /// <summary>
        /// 選択されたマスターボリュームが存在するかどうか
        /// </summary>
        public bool HasSelectedMasterVolume
        {
            get
            {
                foreach (WIVSMMasterVolume masterVolume in MasterVolumes)
                {
                    if (masterVolume.IsSelected == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// 選択されたマスターボリュームのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMMasterVolume> SelectedMasterVolumes
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMMasterVolume>();
                foreach (WIVSMMasterVolume masterVolume in MasterVolumes)
                {
                    if (masterVolume.IsSelected == true)
                    {
                        list.Add(masterVolume);
                    }
                }
                return list;
            }
        }
        /// <summary>
        /// 値を直接編集可能かどうか
        /// </summary>
        public bool IsEditableMasterVolume
        {
            get
            {
                // True for an empty master volume track or one holding a single point at relative
                // tick 0; one point at tick 0 gives true, one point at 480 or two points give
                // false. The && short-circuits, so GetMasterVolume(0) is read only when the count
                // is exactly 1.
                return (NumMasterVolumes == 0) || (NumMasterVolumes == 1 && GetMasterVolume(0).RelPosition.Tick == 0);
            }
        }

        /// <summary>
        /// トラックのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMTrack> Tracks
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMTrack>();
                // Snapshot of every track as base WIVSMTrack wrappers, re-reading NumTrack on each
                // loop test; the list position matches the sequence index at the time of the call.
                for (ulong index = 0; index < NumTrack; index++)
                {
                    list.Add(GetTrack(index));
                }
                return list;
            }
        }

        /// <summary>
        /// 選択されたトラックは存在するかどうか
        /// </summary>
        public bool HasSelectedTrack
        {
            get
            {
                // Builds the full Tracks snapshot and returns at the first track whose IsSelected
                // is true.
                foreach (WIVSMTrack track in Tracks)
                {
                    if (track.IsSelected == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// 選択されたトラックのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMTrack> SelectedTracks
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMTrack>();
                foreach (WIVSMTrack track in Tracks)
                {
                    if (track.IsSelected == true)
                    {
                        list.Add(track);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// トラックを追加する
        /// </summary>
        /// <param name="index">挿入先のインデックス</param>
        /// <param name="type">トラックの種類</param>
        /// <param name="name">名称</param>
        /// <returns>挿入したトラック</returns>
        public WIVSMTrack InsertTrackEx(ulong index, VSMTrackType type, string name)
        {
            WIVSMTrack track = null;
            // Only the Midi and Audio cases create a track; any other VSMTrackType leaves track
            // null and the method returns null without touching the sequence.
            switch (type)
            {
                case VSMTrackType.Midi:
                    track = InsertMidiTrack(index, name);
                    break;
                case VSMTrackType.Audio:
                    track = InsertAudioTrack(index, name);
                    break;
            }
            if (track == null)
            {
                return null;
            }

            // Each track returned non-null from here has a volume point at relative tick 0 with
            // the default value; RemoveTrackVolumes keeps such a point by resetting its value
            // instead of removing it.
            if (track.InsertVolume(VSMRelTick.Zero, WIVSMVolume.DefaultValue) == null)
            {
                return null;
            }

            // The panpot is seeded with WIVSMPanpot.DefaultValue.
            if (track.InsertPanpot(VSMRelTick.Zero, WIVSMPanpot.DefaultValue) == null)
            {
                // If either seed insert returns null the method returns null, yet the track
                // already inserted at index stays in the sequence; a caller can reach it again
                // with GetTrack(index).
                return null;
            }

            // Lane heights are set only after both seed points exist, using the WIVSMTrack
            // defaults.
            track.HeightVolumeLane = WIVSMTrack.DefaultHeightVolumeLane;
            track.HeightPanpotLane = WIVSMTrack.DefaultHeightPanpotLane;
            return track;
        }

        /// <summary>
        /// MIDIトラックのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMMidiTrack> MidiTracks
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMMidiTrack>();
                for (ulong index = 0; index < NumTrack; index++)
                {
                    // Tracks are read as base wrappers and only those whose Type is Midi are
                    // rewrapped through the WIVSMMidiTrack(WIVSMTrack) constructor, so list
                    // positions do not match sequence indices; types [Midi, Audio, Midi] give a
                    // two-element list holding indices 0 and 2.
                    WIVSMTrack track = GetTrack(index);
                    if (track.Type == VSMTrackType.Midi)
                    {
                        list.Add(new WIVSMMidiTrack(track));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 選択されたMIDIトラックは存在するかどうか
        /// </summary>
        public bool HasSelectedMidiTrack
        {
            get
            {
                // Builds the full MidiTracks snapshot before checking selection, stopping at the
                // first selected MIDI track.
                foreach (WIVSMMidiTrack midiTrack in MidiTracks)
                {
                    if (midiTrack.IsSelected == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// 選択されたMIDIトラックのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMMidiTrack> SelectedMidiTracks
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMMidiTrack>();
                foreach (WIVSMMidiTrack midiTrack in MidiTracks)
                {
                    if (midiTrack.IsSelected == true)
                    {
                        list.Add(midiTrack);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// オーディオトラックのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMAudioTrack> AudioTracks
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMAudioTrack>();
                for (ulong index = 0; index < NumTrack; index++)
                {
                    // Mirror of MidiTracks for Audio: with types [Midi, Audio, Midi] this returns
                    // one element, the track at sequence index 1.
                    WIVSMTrack track = GetTrack(index);
                    if (track.Type == VSMTrackType.Audio)
                    {
                        list.Add(new WIVSMAudioTrack(track));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 選択された音符もしくは歌詞が存在するかどうか
        /// </summary>
        public bool HasSelectedPart
        {
            get
            {
                // The per-track test is delegated to WIVSMTrack.HasSelectedPart, and the loop
                // stops at the first track that reports one.
                foreach (WIVSMTrack track in Tracks)
                {
                    if (track.HasSelectedPart == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// 選択された音符・歌詞のリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMPart> SelectedParts
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMPart>();
                // Concatenates each track's SelectedParts in track order, so parts of track 0 come
                // before those of track 1, with MIDI and audio parts mixed in one list.
                foreach (WIVSMTrack track in Tracks)
                {
                    foreach (WIVSMPart part in track.SelectedParts)
                    {
                        list.Add(part);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 音符のリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMMidiPart> MidiParts
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMMidiPart>();
                foreach (WIVSMMidiTrack midiTrack in MidiTracks)
                {
                    // Walks MidiTracks and asks each for every part by index up to NumParts, which
                    // is re-read on each loop test; audio tracks contribute nothing.
                    for (ulong partIndex = 0; partIndex < midiTrack.NumParts; ++partIndex)
                    {
                        list.Add(midiTrack.GetPart(partIndex));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 選択された音符のリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMMidiPart> SelectedMidiParts
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMMidiPart>();
                foreach (WIVSMPart part in SelectedParts)
                {
                    // Starts from SelectedParts across all tracks and keeps those whose Type is
                    // Midi, rewrapping each through new WIVSMMidiPart(part); the order follows
                    // SelectedParts.
                    if (part.Type == VSMPartType.Midi)
                    {
                        list.Add(new WIVSMMidiPart(part));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 歌詞のリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMAudioPart> AudioParts
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMAudioPart>();
                foreach (WIVSMAudioTrack audioTrack in AudioTracks)
                {
                    // Mirror of MidiParts over AudioTracks, collecting every part of each audio
                    // track by index.
                    for (ulong partIndex = 0; partIndex < audioTrack.NumParts; ++partIndex)
                    {
                        list.Add(audioTrack.GetPart(partIndex));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 選択された歌詞のリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMAudioPart> SelectedAudioParts
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMAudioPart>();
                foreach (WIVSMPart part in SelectedParts)
                {
                    // Mirror of SelectedMidiParts: audio-typed entries of SelectedParts are
                    // rewrapped as WIVSMAudioPart.
                    if (part.Type == VSMPartType.Audio)
                    {
                        list.Add(new WIVSMAudioPart(part));
                    }
                }
                return list;
            }
        }
        
        /// <summary>
        /// 選択されたボリュームポイントが存在するかどうか
        /// </summary>
        public bool HasSelectedTrackVolume
        {
            get
            {
                foreach (WIVSMTrack track in Tracks)
                {
                    // Asks each track through HasSelectedVolume and stops at the first that
                    // reports a selected volume point.
                    if (track.HasSelectedVolume == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// 選択されたボリュームのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMTrackVolume> SelectedTrackVolumes
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMTrackVolume>();
                foreach (WIVSMTrack track in Tracks)
                {
                    // Concatenates each track's SelectedVolumes in track order; the result fits
                    // RemoveTrackVolumes, which routes each point back to its own Parent.
                    foreach (WIVSMTrackVolume volume in track.SelectedVolumes)
                    {
                        list.Add(volume);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 選択されたパンポットポイントが存在するかどうか
        /// </summary>
        public bool HasSelectedPanpot
        {
            get
            {
                foreach (WIVSMTrack track in Tracks)
                {
                    // Asks each track through HasSelectedPanpot and stops at the first that
                    // reports a selected panpot point.
                    if (track.HasSelectedPanpot == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// 選択されたパンポットのリストを用意する
        /// </summary>
        public System.Collections.Generic.List<WIVSMPanpot> SelectedPanpots
        {
            get
            {
                var list = new System.Collections.Generic.List<WIVSMPanpot>();
                foreach (WIVSMTrack track in Tracks)
                {
                    // Concatenates each track's SelectedPanpots in track order for use with
                    // RemovePanpots.
                    foreach (WIVSMPanpot panpot in track.SelectedPanpots)
                    {
                        list.Add(panpot);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 指定したTickの直近の小節情報を取得します
        /// </summary>
        /// <param name="absPosition">位置</param>
        /// <returns>小節数</returns>
        public int GetMostRecentBarFromTick(VSMAbsTick absPosition)
        {
            // Converts the tick through GetSequenceTimeFromTick and keeps only the Bar field of
            // the native result.
            var sequenceTime = GetSequenceTimeFromTick(absPosition);
            return sequenceTime.Bar;
        }

        /// <summary>
        /// 指定したテンポトラックのテンポを削除します
        /// </summary>
        /// <param name="tempos">テンポのリスト</param>
        /// <returns>成否</returns>
        public bool RemoveTempos(System.Collections.Generic.List<WIVSMTempo> tempos)
        {
            System.Boolean isSuccess = true;
            // Processes tempos in list order and returns true for an empty list or when every
            // removal succeeds. A tempo at relative position 0 is never removed, since the native
            // side refuses that one; its value is reset to WIVSMTempo.DefaultValue instead. A list
            // holding a tempo at 0 set to 150 and a tempo at 960 resets the first to the default
            // and removes the second.
            foreach (WIVSMTempo tempo in tempos)
            {
                if (tempo.RelPosition == 0)
                {
                    tempo.Value = WIVSMTempo.DefaultValue;
                    continue;
                }
                // isSuccess is overwritten each time, so after a failed removal the loop exits
                // with false and later entries stay untouched; earlier removals are not undone.
                isSuccess = RemoveTempo(tempo);
                if (isSuccess == false)
                {
                    break;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// 指定したマスターボリュームトラックのボリュームを削除します
        /// </summary>
        /// <param name="volumes">ボリュームのリスト</param>
        /// <returns>成否</returns>
        public bool RemoveMasterVolumes(System.Collections.Generic.List<WIVSMMasterVolume> volumes)
        {
            System.Boolean isSuccess = true;
            // Same order, stop-at-first-failure and tick-zero rule as RemoveTempos; the tick-zero
            // point is reset with WIVSMVolume.DefaultValue, the same constant used for track
            // volume points.
            foreach (WIVSMMasterVolume volume in volumes)
            {
                if (volume.RelPosition == 0)
                {
                    volume.Value = WIVSMVolume.DefaultValue;
                    continue;
                }
                isSuccess = RemoveMasterVolume(volume);
                if (isSuccess == false)
                {
                    break;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// マスターボリュームの補間が必要かを判別する
        /// </summary>
        /// <returns></returns>
        public bool InterpolatedMasterVolume() // ReSharper disable once PossibleNullReferenceException
        {
            // Makes sure the master volume track has a point at relative tick 0, returning false
            // only when a removal or the insert fails. An empty track or a first point after tick
            // 0 gets a default point inserted at 0; a first point exactly at 0 leaves everything
            // as is; a first point before 0 starts the cleanup below.
            bool requestInsert = false;
            if (0 < NumMasterVolumes)
            {
                if (0 < GetMasterVolume(0).RelPosition.Tick)
                {
                    // シーケンスの前部にマスターボリュームがない事
                    requestInsert = true;
                }
                else if (GetMasterVolume(0).RelPosition.Tick < 0)
                {
                    // 不正なデータ
                    Int32 minTickMasterVolumes = GetMasterVolume(0).RelPosition.Tick;
                    // The minimum is the first point's tick; the scan below moves the maximum to
                    // each following negative tick and stops at the first tick that is 0 or more.
                    // Ticks [-480, -120, 0, 960] give min -480 and max -120.
                    Int32 maxTickMasterVolumes = minTickMasterVolumes;

                    for (System.UInt64 index = 1; index < NumMasterVolumes; ++index)
                    {
                        System.Int32 curMasterVolume = GetMasterVolume(index).RelPosition.Tick;
                        if (curMasterVolume >= 0)
                        {
                            break;
                        }
                        maxTickMasterVolumes = curMasterVolume;
                    }

                    // Walks indices from last to first so that removing an entry does not shift
                    // the indices still to be visited; each point whose tick lies between min and
                    // max inclusive is removed. With the example above, -120 and then -480 are
                    // removed, leaving [0, 960].
                    for(System.UInt64 index = NumMasterVolumes;index > 0;index--)
                    {
                        WIVSMMasterVolume curMasterVolume = GetMasterVolume(index-1);
                        // The null test skips any index for which GetMasterVolume returns null
                        // instead of dereferencing it.
                        if (curMasterVolume != null &&
                            (minTickMasterVolumes <= curMasterVolume.RelPosition && curMasterVolume.RelPosition <= maxTickMasterVolumes))
                        {
                            System.Boolean isSuccess = RemoveMasterVolume(curMasterVolume);
                            if (isSuccess == false)
                            {
                                return false;
                            }
                        }
                    }

                    // After cleanup a point is inserted at 0 when the track is empty or its first
                    // point is not at 0; the || keeps GetMasterVolume(0) from running on an empty
                    // track. The example leaves 0 first, so nothing is inserted, while ticks
                    // [-240, 480] leave [480] and a default point is added at 0.
                    if (NumMasterVolumes == 0 || GetMasterVolume(0).RelPosition.Tick != 0)
                    {
                        requestInsert = true;
                    }
                }
            }
            else
            {
                requestInsert = true;
            }

            if (requestInsert == true)
            {
                // The inserted point takes the native default from GetDefaultVolumeValue, not the
                // WIVSMVolume.DefaultValue that RemoveMasterVolumes writes.
                if (InsertMasterVolume(VSMRelTick.Zero, GetDefaultVolumeValue()) == null)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// リスト内にトラックが存在するか
        /// </summary>
        /// <param name="targetTrack">対象のトラック</param>
        /// <returns>結果</returns>
        public bool Contains(WIVSMTrack targetTrack)
        {
            // A null target is false without any native call; otherwise this is a linear search
            // over a fresh Tracks snapshot using targetTrack.Equals on each wrapper, costing one
            // GetTrack per step.
            if(targetTrack == null)
            {
                return false;
            }
            foreach(WIVSMTrack track in Tracks)
            {
                if(targetTrack.Equals(track))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// トラックのインデックスを取得する
        /// </summary>
        /// <param name='track'>
        /// 対象のトラック
        /// </param>
        /// <returns>
        /// 対象のインデックス
        /// </returns>
        public System.UInt64 IndexOf(WIVSMTrack track)
        {
                // Unlike Contains, a null track throws ArgumentNullException and a track not found
                // throws ApplicationException, so callers holding a track that may have been
                // removed test Contains or HasTrack first.
                if (track == null)
                {
                    throw new System.ArgumentNullException("トラックオブジェクト引数がnull");
                }

                // Scans indices from 0 and returns the first index where track.Equals matches;
                // NumTrack is re-read on every loop test.
                for (System.UInt64 index = 0; index < NumTrack; ++index)
                {
                    if (track.Equals(GetTrack(index)))
                    {
                        return index;
                    }
                }
                throw new System.ApplicationException("シーケンスに指定トラックオブジェクトが存在しない");
        }

        /// <summary>
        /// 全てのMIDIトラックを録音対象にする
        /// </summary>
        /// <param name="isEnabled">有効化フラグ</param>
        public void SetAllMidiTrackRecording(bool isEnabled)
        {
            // Applies the flag to each MIDI track in a fresh MidiTracks snapshot; audio tracks are
            // left alone.
            foreach (WIVSMMidiTrack midiTrack in MidiTracks)
            {
                midiTrack.IsEnabledMidiRecording = isEnabled;
            }
        }
        /// <summary>
        /// 選択状態と録音対象を一致させる
        /// </summary>
        public void MatchMidiRecordingEnabledWithSelectedAllMidiTracks()
        {
            foreach (WIVSMMidiTrack midiTrack in MidiTracks)
            {
                // Only tracks whose recording flag differs from their selection state are written,
                // so the setter runs once per mismatching MIDI track; selection [true, false] with
                // flags [true, true] writes only the second track.
                if (midiTrack.IsEnabledMidiRecording != midiTrack.IsSelected)
                {
                    midiTrack.IsEnabledMidiRecording = midiTrack.IsSelected;
                }
            }
        }
        /// <summary>
        /// 指定したトラックの音符、歌詞を削除します
        /// </summary>
        /// <param name="parts">指定したトラック</param>
        /// <returns>成否</returns>
        public bool RemoveParts(System.Collections.Generic.List<WIVSMPart> parts)
        {
            System.Boolean isSuccess = true;
            foreach (WIVSMPart part in parts)
            {
                // Each part is removed through its own Parent track, so the list may mix parts
                // from different tracks. Processing stops at the first false, leaving later parts
                // in place; an empty list returns true. Unlike the volume and panpot helpers, no
                // part is kept because of its position.
                isSuccess = part.Parent.RemovePart(part);
                if (isSuccess == false)
                {
                    break;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// 指定したボリュームトラックのボリュームを削除します
        /// </summary>
        /// <param name="volumes">対象のボリューム</param>
        /// <returns>成否</returns>
        public bool RemoveTrackVolumes(System.Collections.Generic.List<WIVSMTrackVolume> volumes)
        {
            System.Boolean isSuccess = true;
            foreach (WIVSMTrackVolume volume in volumes)
            {
                // A point at relative tick 0, such as the one InsertTrackEx seeds, is reset to
                // WIVSMVolume.DefaultValue rather than removed, so the track's tick-zero volume
                // survives; other points go through their Parent track, and the first failure ends
                // the loop with false.
                if (volume.RelPosition == 0)
                {
                    volume.Value = WIVSMVolume.DefaultValue;
                    continue;
                }
                isSuccess = volume.Parent.RemoveVolume(volume);
                if (isSuccess == false)
                {
                    break;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// 指定したパンポットトラックのパンポットを削除します
        /// </summary>
        /// <param name="panpots">パンポットのリスト</param>
        /// <returns>成否</returns>
        public bool RemovePanpots(System.Collections.Generic.List<WIVSMPanpot> panpots)
        {
            System.Boolean isSuccess = true;
            foreach (WIVSMPanpot panpot in panpots)
            {
                // Same pattern for panpots: the tick-zero point seeded by InsertTrackEx is reset
                // to WIVSMPanpot.DefaultValue, other points go through Parent.RemovePanpot, and
                // the first failure ends the loop with false.
                if (panpot.RelPosition == 0)
                {
                    panpot.Value = WIVSMPanpot.DefaultValue;
                    continue;
                }
                isSuccess = panpot.Parent.RemovePanpot(panpot);
                if (isSuccess == false)
                {
                    break;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// ループ範囲を算出する
        /// </summary>
        /// <param name="isStartMarker">始点マーカーの移動かどうか</param>
        /// <param name="posTick">移動先のTick</param>
        /// <returns>結果</returns>
        public VSMLoopRange CalcLoopRange(bool isStartMarker, Int32 posTick)
        {
            // Computes, without applying, the loop range that results from dragging one marker to
            // posTick; callers pass the result to SetLoopRange or the LoopRange setter. The
            // current range is read from native code twice, once per field.
            int tickBegin = LoopRange.TickBegin;
            int tickEnd = LoopRange.TickEnd;

            if (isStartMarker) //始点マーカーなら
            {
                // The start marker snaps onto the end marker when it lands within half the minimum
                // span, giving a zero-length range. With MinLoopRange 480 the window is [end-240,
                // end+240); for a range 960..1920 and posTick 1800, begin becomes 1920.
                if (tickEnd - MinLoopRange / 2 <= posTick && posTick < tickEnd + MinLoopRange / 2) // 最終位置に近ければ
                {
                    tickBegin = tickEnd; // ループ範囲を0に。
                }
                else if (posTick < tickEnd) //終点より左へ移動する場合
                {
                    // Left of the end marker, begin is pushed back so at least 480 ticks separate
                    // the markers: posTick 1600 with end 1920 gives Min(1600, 1440) = 1440.
                    tickBegin = System.Math.Min(posTick, tickEnd - MinLoopRange); // ループ範囲の最小長を保持する
                }
                else //終点より右へ移動する場合
                {
                    // Right of the end marker, the start marker crosses over and keeps the minimum
                    // gap on the far side: posTick 2200 with end 1920 gives Max(2200, 2400) =
                    // 2400, and the ordering step at the end puts 1920 first.
                    tickBegin = System.Math.Max(posTick, tickEnd + MinLoopRange); // ループ範囲の最小長を保持する
                }
            }
            else
            {
                // End-marker rules mirror the start marker around tickBegin: with begin 960,
                // posTick 1100 falls in [720, 1200) and collapses the range to 960..960, while
                // posTick 1300 gives Max(1300, 1440) = 1440.
                if (tickBegin - MinLoopRange / 2 <= posTick && posTick < tickBegin + MinLoopRange / 2) // 開始位置に近ければ
                {
                    tickEnd = tickBegin; // ループ範囲を0に。
                }
                else if (posTick < tickBegin) //始点より左へ移動する場合
                {
                    // Left of the start marker the end marker crosses over: begin 960 and posTick
                    // 300 give Min(300, 480) = 300, and the final ordering returns 300..960.
                    tickEnd = System.Math.Min(posTick, tickBegin - MinLoopRange); // ループ範囲の最小長を保持する
                }
                else //始点より右へ移動する場合
                {
                    tickEnd = System.Math.Max(posTick, tickBegin + MinLoopRange); // ループ範囲の最小長を保持する
                }
            }

            // Clamping runs after the minimum-gap step, so near the origin the range can come out
            // shorter than MinLoopRange: begin 100 with the end marker dragged to -1000 gives
            // Min(-1000, -380) = -1000, clamped to 0, so the result is 0..100.
            if (tickBegin < 0) // ループ範囲の始点が原点より前かどうかチェック
            {
                tickBegin = 0;
            }
            if (tickEnd < 0) // ループ範囲の終点が原点より前かどうかチェック
            {
                tickEnd = 0;
            }

            VSMLoopRange result;
            // The smaller tick always goes first; when begin equals end, as after a snap, the else
            // branch builds the same zero-length range.
            if (tickBegin < tickEnd)
            {
                result = new VSMLoopRange(tickBegin, tickEnd);
            }
            else
            {
                result = new VSMLoopRange(tickEnd, tickBegin);
            }

            return result;
        }
    }
}
