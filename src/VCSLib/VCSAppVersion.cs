namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// アプリケーションバージョン情報
    /// </summary>
    /// <remarks>
    /// <para>
    /// アプリケーションのバージョンを表現するデータ。
    /// アプリケーションサーバーにおけるバージョン情報の要求／応答のパラメーター自体ではなく、応答のサブオブジェクトである。
    /// </para>
    /// </remarks>
    public class VCSAppVersion
    {
        /// <summary>
        /// メジャー・バージョン番号
        /// </summary>
        public int major;

        /// <summary>
        /// マイナー・バージョン番号
        /// </summary>
        public int minor;

        /// <summary>
        /// リビジョン番号
        /// </summary>
        public int revision;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="json">json解析済みシリアライズオブジェクト</param>
        public VCSAppVersion(dynamic json)
        {
            // Each member must be present and be a whole number, or the cast throws.
            major = (int)json["major"];
            minor = (int)json["minor"];
            revision = (int)json["revision"];
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="revision"></param>
        public VCSAppVersion(int major,int minor,int revision)
        {
            this.major = major;
            this.minor = minor;
            this.revision = revision;
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        public override string ToString()
        {
            string ret = "";
            ret += "major:" + major + "\n";
            ret += "minor:" + minor + "\n";
            ret += "revision:" + revision + "\n"; 
            return ret;
        }

        /// <summary>
        /// 等しいか
        /// </summary>
        /// <param name="v">比較するバージョン情報</param>
        public bool Equal(VCSAppVersion v)
        {
            // All three parts must match; a null argument throws rather than returning false.
            return major == v.major && minor == v.minor && revision == v.revision;
        }

        /// <summary>
        /// 自分のバージョンが指定したバージョンよりも小さいか
        /// </summary>
        /// <param name="v">比較するべき新バージョン情報</param>
        public bool Less(VCSAppVersion v)
        {
            // Compares major first, then minor, then revision, so 1.9.9 is less than 2.0.0 and
            // 2.1.0 is less than 2.1.3. Equal versions return false.
            if (major < v.major) return true;
            if (major == v.major && minor < v.minor) return true;
            if (major == v.major && minor == v.minor && revision < v.revision) return true;
            return false;
        }
    }
}
