namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// None is 0, so a default-initialized value reads as no error.
    /// </summary>
    public enum WaveReadError
    {
        None,               // 異常なし
        FileNotExist,       // 指定したファイルが存在しない
        InvalidFormat,      // Wave 以外のファイル
        InvalidChannel,     // 指定したトラックにWave以外(MIDI 演奏中のトラックへのWave)
        OtherException,     // 上記以外
    }
}
