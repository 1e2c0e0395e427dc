/*
 * Runtime form of a singing skill. Besides name, ID and genres it holds a Lua file path, and
 * Timing is a TimingType defaulting to Rendering rather than the JSON form's integer.
 */
using System.Collections.Generic;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class SingingSkill
    {
        // 名前
        public string Name { get; set; }

        // プラグインのID
        public string ID { get; set; }

        // MIDIエフェクトプラグインのパス
        public string LuaFilePath { get; set; }

        // Genreのリスト
        public List<string> GenreTags { get; set; } = new List<string>();

        // タイミング
        public TimingType Timing { get; set; } = TimingType.Rendering;
    }
}
