namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// インストール失敗の理由。message はステータスコードや例外の文字列
    /// </summary>
    public class VSGFailReason
    {
        public enum eVSGFailReason
        {
            network,
            api,
            server,
            other,
        }

        public eVSGFailReason value;
        public string message;

        public VSGFailReason(eVSGFailReason value, string message)
        {
            this.value = value;
            this.message = message;
        }
    }
}
