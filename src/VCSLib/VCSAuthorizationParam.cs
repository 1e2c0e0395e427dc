/*
 * Holds the serial code, component ID list and MAC address sent for authorization, and renders
 * them as lines of text.
 */
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// 認証処理のパラメーター
    /// </summary>
    public class VCSAuthorizationParam
    {
        /// <summary>
        /// シリアルコード
        /// </summary>
        public string serialCode;

        /// <summary>
        /// コンポーネントIDのリスト
        /// </summary>
        public List<string> componentIDs;

        /// <summary>
        /// MACアドレス
        /// </summary>
        public string macAddress;


        /// <summary>
        /// Empty defaults keep ToString from meeting a null list or null strings.
        /// </summary>
        public VCSAuthorizationParam()
        {
            serialCode = "";
            componentIDs = new List<string>(0);
            macAddress = "";
        }

        public VCSAuthorizationParam(string serialCode, string[] componentIDs, string macAddress)
        {
            this.serialCode = serialCode;

            // The array is copied into a new list, so later changes to the caller's array do not
            // show here, and a null array makes AddRange throw.
            this.componentIDs = new List<string>(0);
            this.componentIDs.AddRange(componentIDs);
           
            this.macAddress = macAddress;
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        public override string ToString()
        {
            string ret = "";
            ret += "serialCode:" + serialCode + "\n";
            foreach (string cid in componentIDs)
            {
                // Each ID gets a trailing comma and no label, so ["A","B"] prints the line "A,B,".
                ret += cid + ",";
            }
            ret += "\n";
            ret += "macAddress:" + macAddress + "\n";
            return ret;
        }
    }
}
