namespace Ralleria.VOCALOID.VOCALOID5.MIDIInput
{
    // マルチメディア エラー (WINMM.DLLメソッド)
    public enum MMResult : uint
    {
        /// <summary>
        /// The numbers mirror the winmm MMSYSERR codes, so they must stay explicit and unchanged. 0
        /// is success, and MoreData is 21.
        /// </summary>
        NoError = 0, // 正常終了
        Error = 1, // 指定できないエラー
        BadDeviced = 2, // 無効なデバイス ID
        NotEnabled = 3, // ドライバは使用できない
        Allocated = 4, // ドライバは割り当て済み
        InvalHandle = 5, // 無効なハンドル
        NoDriver = 6, // ドライバがありません
        NoMmem = 7, // メモリが不十分
        NotSupported = 8, // サポートされない関数
        BadErrnum = 9, // 無効なエラー番号
        InvalFlag = 10, // 無効なフラグ
        InvalParam = 11, // 無効なパラメータ
        HandleBusy = 12, // 別のプロセスでハンドルを使用中
        InvalidAlias = 13, // レジストリにあるデバイスのエイリアスが正しくない
        BadDB = 14, // レジストリの破壊
        KeyNotFound = 15, // レジストリ キーがない
        ReadError = 16, // レジストリの読み込みエラー
        WriteError = 17, // レジストリの書き込みエラー
        DeleteError = 18, // レジストリ キーの削除エラー
        ValNotFound = 19, // レジストリ値がない
        NoDriverCB = 20, // ドライバコールバックがない
        MoreData = 21, // さらにデータあり
    }
}
