/*
 * Holds one validation response read from a dynamic, dictionary-like JSON object and writes it
 * back as key:value text lines. The two count fields are optional and stay null when their keys
 * are absent. The other keys are read without any presence check.
 */
using System;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSValidationResult
    {
        public VCSValidationResult(dynamic json)
        {
            componentID = json["componentID"] as string;
            activatedTime = VCSDateTimeExtension.datetimeWithISO8601Extended(json["activatedTime"] as string);
            // Each count is cast to int only when its key exists, so a response without it leaves
            // the nullable field null.
            if (json.ContainsKey("remainingCount"))
            {
                remainingCount = (int)json["remainingCount"];
            }
            else
            {
                remainingCount = null;
            }
            if (json.ContainsKey("totalCount"))
            {
                totalCount = (int)json["totalCount"];
            }
            else
            {
                totalCount = null;
            }
            validity = (bool)json["validity"];
        }

        public override string ToString()
        {
            string result = "";
            result += "componentID:" + componentID + "\n";
            result += "activatedTime:" + VCSDateTimeExtension.ISO8601ExtendedRepresentation(activatedTime) + "\n";
            // Null counts are left out of the text entirely, matching their absence in the source
            // object.
            if (remainingCount != null)
            {
                result += "remainingCount:" + remainingCount + "\n";
            }
            if (totalCount != null)
            {
                result += "totalCount:" + totalCount + "\n";
            }
            result += "validity:" + validity.ToString() + "\n";
            return result;
        }

        public string componentID;
        public DateTime activatedTime;
        public int? remainingCount;
        public int? totalCount;
        public bool validity;
    }
}
