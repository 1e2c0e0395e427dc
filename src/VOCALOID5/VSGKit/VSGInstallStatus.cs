namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// コンテンツ1件のインストール状態。reason は failed と skipped のときだけ入る
    /// </summary>
    public class VSGInstallStatus
    {
        public enum eVSGInstallStatus
        {
            notInstalled,
            installed,
            failed,
            skipped,
        }

        public eVSGInstallStatus value;
        public VSGFailReason reason;

        public VSGInstallStatus(eVSGInstallStatus value)
        {
            this.value = value;
        }

        public VSGInstallStatus(eVSGInstallStatus value, VSGFailReason reason)
        {
            this.value = value;
            this.reason = reason;
        }
    }
}
