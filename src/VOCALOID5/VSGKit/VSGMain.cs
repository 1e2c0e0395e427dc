using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Ralleria.VOCALOID.VCSLib;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// Server-related preferences and the server API set-up shared by the update and contents
    /// checks.
    /// </summary>
    public static class VSGMain
    {
        public static void Initialize()
        {
            updateAPIServerTimeout();
        }

        public static bool readAppVersionCheckOnLaunching()
        {
            return Settings.Default.Server_AppVersionCheckOnLaunching;
        }

        public static void writeAppVersionCheckOnLaunching(bool value)
        {
            Settings.Default.Server_AppVersionCheckOnLaunching = value;
            Settings.Default.Save();
        }

        public static bool readContentCheckOnLaunching()
        {
            return Settings.Default.Server_ContentCheckOnLaunching;
        }

        /// <summary>
        /// Applies the preference's timeout in seconds to both server APIs.
        /// </summary>
        public static void updateAPIServerTimeout()
        {
            var timeout = TimeSpan.FromSeconds(Settings.Default.Server_ServerAPITimeout);
            VCSServerAPI.shared().timeout = timeout;
            VCSActivationAPI.shared().timeout = timeout;
        }

        /// <summary>
        /// key: content id, value: installed.
        /// </summary>
        public static Dictionary<string, bool> contentInstallListJSONToDic(string json)
        {
            return new JavaScriptSerializer().Deserialize<Dictionary<string, bool>>(json) ?? new Dictionary<string, bool>();
        }

        public static string contentInstallListDicToJSON(Dictionary<string, bool> dic)
        {
            return new JavaScriptSerializer().Serialize(dic);
        }
    }
}
