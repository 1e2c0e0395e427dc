using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VOCALOID5.VST
{
    /// <summary>
    /// Managed Interface
    /// </summary>
    [ComVisible(true)]
    [Guid("D70C1841-FC68-40B6-A633-1263E27CE4E9")]
    public interface IVocAudioPlayer
    {
        // 初期化
        void Initialize(VocVstiContext context, ref int state);

        // 終了
        void Terminate();

        // ウィンドウを最前面に表示
        void ShowMainWindow();

        // 非表示
        void DestroyMainWindow();

        // プロセスが有効/無効
        void NotifyProcessActive(Int16 enabled);

        // プロセス情報が変わった
        void NotifyProcessInfo(VocVstiProcessInfo info);

        // ビンポートから受信
        void NotifyEventInfo(VocVstiEventInfo info);

        // ホスト情報が変わった
        void NotifyHostInfo(VocVstiHostInfo info);

        // 完了処理
        void PostProcess();

        // サンプルレート変更通知
        void VRWPDidSetSampleRate(int sampleRate);

        // カーソル位置通知
        void VRWPDidSetCurrentPosition(Int32 tick, UInt32 tempo, UInt32 playMode);

        // 再生、停止開始を通知する
        void VRWPDidPlayback(Int16 startStop);

        // 再生設定を通知する
        void VRWPDidChangedLoopEnabled(Int16 enabled, Int32 startTick, Int32 endTick);

        // ビンポートから受信
        Int16 VRWPRenderWaveData(IntPtr data, Int32 dataSize);

        // プリセット読み込み（読み込んだバイト数 を返す）
        Int32 ReadState(IntPtr buffer, Int32 numBytes);

        // プリセット書き出し準備（必要なバッファサイズを返す）
        Int32 WriteStatePrepare(ref Int32 bufSize);

        // プリセット書き出し（書き出したバイト数を返す）
        Int32 WriteState(IntPtr buffer, Int32 bufSize, ref Int32 numBytes);

        // プロセス開始前通知
        void NotifyParent(IntPtr ptr);

        // 処理開始前通知
        Int32 SetupProcessing(); // HRESULT

        // プロセス有効/無効通知
        Int32 SetActive(Int16 state); // HRESULT

        // レンダリング進捗取得 0｜1
        void GetRenderProgress(ref Int32 done);
    }
}
