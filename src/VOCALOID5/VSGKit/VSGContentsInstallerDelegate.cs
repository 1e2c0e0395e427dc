namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// Progress is a float fraction, so 0.5 means halfway; completion hands back the processed
    /// items as a List.
    /// </summary>
    public interface VSGContentsInstallerDelegate
    {
        /**
         * Installの進捗を返す
         * presenter installを行うクラスのインスタンス
         * progress   進捗状況。0.0(開始時) - 1.0(終了時)
        */
        void contentsInstallProgressNotification(VSGContentsInstaller presenter, float progress);

        /**
         * インストールが全て完了
         * presenter コンテンツインストールをチェックするクラスのインスタンス
         * items 処理したインストールデータ
         */
        void contentsInstallDidComplete(VSGContentsInstaller presenter, System.Collections.Generic.List<VSGInstallItem> items);

        /// <summary>
        /// d&p ファイルから、PackageID で パッケージを探して、 detail key を復元して返す。
        /// </summary>
        Ralleria.VOCALOID.VCSLib.VCSContentDetailKey contentsInstallGetDetailKey(string drp);
    }
}
