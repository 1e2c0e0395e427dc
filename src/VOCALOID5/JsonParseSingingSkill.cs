/*
 * Newtonsoft.Json mapping of a singing skill entry. When a key is absent, Timing stays -1 and
 * GenreTags stays an empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class JsonParseSingingSkill
    {
        // 名前
        [JsonProperty("name")]
        public string Name { get; set; }

        // プラグインのID
        [JsonProperty("pluginID")]
        public string PluginID { get; set; }

        // Genreのリスト
        [JsonProperty("genres")]
        public List<string> GenreTags { get; set; } = new List<string>();

        // タイミング
        [JsonProperty("timing")]
        public int Timing { get; set; } = -1;
    }
}
