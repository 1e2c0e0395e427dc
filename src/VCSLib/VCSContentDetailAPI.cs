/*
 * Holds the parameters of a content-detail request: an integer id and a key made of three strings
 * (serial code, component id and hardware address). The parameterless constructors start from 0
 * and empty strings, not null, so a fresh instance can be printed at once.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    using System.Web;

    /// <summary>
    /// コンテンツ詳細のリクエスト
    /// </summary>
    public class VCSContentDetailParam
    {
        /// <summary>
        /// transaction_id
        /// </summary>
        public int id;
        public VCSContentDetailKey key;


        public VCSContentDetailParam()
        {
            id = 0;
            key = new VCSContentDetailKey();
        }

        public VCSContentDetailParam(int id, VCSContentDetailKey key)
        {
            this.id = id;
            this.key = key;
        }

        public override string ToString()
        {
            string text = "";
            // Prints only the key's three fields, not id, and reads key directly, so key must not
            // be null here.
            text += "serial_code:" + key.serial_code + "\n";
            text += "compoent_id:" + key.component_id + "\n";
            text += "hw_address:" + key.hw_address + "\n";
            return text;
        }
    }

    public class VCSContentDetailKey
    {
        public string serial_code = "";
        public string component_id = "";
        public string hw_address = "";

        public VCSContentDetailKey()
        {
        }

        public VCSContentDetailKey(string serial_code, string component_id, string hw_address)
        {
            this.serial_code = serial_code;
            this.component_id = component_id;
            this.hw_address = hw_address;
        }
    }
}
