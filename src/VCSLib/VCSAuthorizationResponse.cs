/*
 * Parses an authorization response JSON string, reading its "data" object into an optional time
 * limit and a list of detail entries, and prints them back as text. Missing keys leave timeLimit
 * null or the list empty.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    using System;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;

    /*
     * 認証情報のjsonで返ってくるレスポンスをクラスに変換したもの
     */
    public class VCSAuthorizationResponse
    {
        public DateTime? timeLimit;
        public System.Collections.Generic.List<VCSAuthorizationDetail> list;

        public VCSAuthorizationResponse (String jsonstring)
        {
            var serializer = new JavaScriptSerializer ();
            dynamic json   = serializer.DeserializeObject (jsonstring);
            var data       = json ["data"];
            // The list is created before parsing so it is empty, not null, when "data" has no
            // list.
            list = new List<VCSAuthorizationDetail> (0);
            if (data.ContainsKey ("timeLimit")) {
                var timelimitString = data ["timeLimit"];
                // An empty timeLimit string leaves timeLimit null, just like a missing key.
                if (timelimitString.Length > 0)
                    timeLimit = VCSDateTimeExtension.datetimeWithJPN (timelimitString);
            }
            if (data.ContainsKey ("list")) {
                foreach (var varAuthorization in data ["list"])
                    list.Add (new VCSAuthorizationDetail (varAuthorization));
            }
        }

        public override string ToString ()
        {
            String outputString = "";

            // The time limit line is written first, and only when it is set.
            if (timeLimit.HasValue)
                outputString += "timeLimit:"+((DateTime)(timeLimit)).ISO8601ExtendedRepresentation ()+"\n";
            foreach (var varAuthorization in list)
                outputString += varAuthorization.ToString ()+"\n";

            return outputString;
        }
    }
}
