/*
 * Copies one authorization entry from an already-deserialized JSON object into four public fields,
 * and prints them back as "name:value" lines; the response class builds one of these for each
 * element of its list.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    using System;

    /*
     * 認証情報のjsonで返ってくるレスポンスの一行分をクラスに変換したもの
     */
    public class VCSAuthorizationDetail
    {
        public string componentID;
        public string registrationKey;
        public int    remainingCount;
        public int    totalCount;

        public VCSAuthorizationDetail (dynamic json)
        {
            componentID = json ["componentID"];
            registrationKey = json ["registrationKey"];
            // The counts are cast to int, so these JSON values must convert to int, while the two
            // strings are assigned as they come.
            remainingCount = (int)json ["remainingCount"];
            totalCount = (int)json ["totalCount"];
        }

        public override string ToString ()
        {
            String outputString = "";

            outputString += "componentID:"+componentID+"\n";
            outputString += "registrationKey:"+registrationKey+"\n";
            outputString += "remainingCount:"+remainingCount+"\n";
            outputString += "totalCount:"+totalCount+"\n";

            return outputString;
        }
    }
}
