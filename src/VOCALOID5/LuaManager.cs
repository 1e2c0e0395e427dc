/*
 * Loads singing-skill descriptors from the JSON files in the system and user singing-skill folders
 * into a list of SingingSkill entries, each holding a name, plugin ID, genre tags, timing and the
 * path of the .lua script beside its JSON, and it also collects the three robot-voice script
 * paths. The constructor runs both loads and throws ApplicationException if either one fails, so
 * every later call works on that loaded state; readSingingSkillFiles can be called again to reload
 * the list. Query methods look skills up by name, ID or genre tag. The two
 * Set...ToMidiEffectSingingSkill methods read the GUID stored in a singing-skill MIDI effect and
 * write the matching script path and timing onto that effect.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// <para>コーラスフレーズ/特殊ハモリ/モードMで使用するスクリプト(.lua)の管理</para>
    /// </summary>
    public class LuaManager
    {
        #region Static

        /// <summary>
        /// <para>ロボットボイス：ハード/ノーマル/ソフト</para>
        /// </summary>
        private static readonly List<string> _robotVoiceGuid = new List<string>()
        {
            "ROBOTHAD-D8E4-44b8-939B-41CD101E08FD",
            "ROBOTNML-D8E4-44b8-939B-41CD101E08FD",
            "ROBOTSFT-D8E4-44b8-939B-41CD101E08FD"
        };

        #endregion // Static

        #region Variables/Properties    

        /// <summary>
        /// Serves two purposes: it is the search pattern for descriptor files, and it is the text
        /// replaced by _luaStr to get each skill's script path.
        /// </summary>
        private const string _jsonStr = ".json";
        private const string _luaStr = ".lua";

        /// <summary>
        /// HasDefaultSingingSkillFiles uses this GUID as the base file name it checks in the system
        /// folder. ComplementParameters in ReplaceVoiceHelper writes it into effects whose stored
        /// skill cannot be resolved.
        /// </summary>
        private const string _defaultSingingSkillGuid = "75F04D2B-D8E4-44b8-939B-41CD101E08FD";
        /// <summary>
        /// <para>歌唱スキル：デフォルト</para>
        /// </summary>
        public string DefaultSingingSkillGuid
        {
            get { return _defaultSingingSkillGuid; }
        }
        /// <summary>
        /// <para>インストールされている歌唱スキルの情報</para>
        /// </summary>
        private List<SingingSkill> _singingSkillList = new List<SingingSkill>();

        /// <summary>
        /// <para>ロボットボイス用スクリプトのパス（順番は常にハード/ノーマル/ソフトの並びになる）</para>
        /// </summary>
        private List<string> _robotVoiceLuaPathList = new List<string>();

        #endregion // Variables/Properties

        #region Constructor/Destructor    

        /// <summary>
        /// Constructor
        /// </summary>
        public LuaManager()
        {
            // Skills are loaded before the robot-voice scripts. A failure in either step aborts
            // construction, so an instance only exists when the system skill folder was found and
            // all three robot-voice scripts existed at that moment.
            if (readSingingSkillFiles() == false)
            {
                throw new ApplicationException("failed to read singing skill files");
            }

            if (InitializeForRobotVoice() == false)
            {
                throw new ApplicationException("ロボットボイスのための初期化に失敗した");
            }
        }

        #endregion // Constructor/Destructor

        #region Methods    

        /// <summary>
        /// <para>デフォルトの歌唱スキルのファイル（.lua/.json）があるかどうか</para>
        /// </summary>
        public bool HasDefaultSingingSkillFiles()
        {
            try
            {
                // Both the .lua and the .json named after the default GUID must exist in the
                // system folder. Any exception raised while building or checking the paths is
                // reported as false.
                return File.Exists(System.IO.Path.Combine(FolderLocation.PathSystemMESingingSkill, _defaultSingingSkillGuid + _luaStr))
                    && File.Exists(System.IO.Path.Combine(FolderLocation.PathSystemMESingingSkill, _defaultSingingSkillGuid + _jsonStr));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// <para>全てのジャンルタグを取得する</para>
        /// </summary>
        public List<string> GetGenreTags()
        {
            // Collects distinct tags in order of first appearance. For example, skills tagged [A,
            // B] and [B, C] give [A, B, C]. If any skill has a null tag list or an empty tag, the
            // whole result is null rather than a partial list.
            var genreTagList = new List<string>();
            if (_singingSkillList == null)
            {
                return null;
            }

            for (int i = 0; i < _singingSkillList.Count; i++)
            {
                var genreTagsList = _singingSkillList[i].GenreTags;
                if (genreTagsList == null)
                {
                    return null;
                }

                for (int j = 0; j < genreTagsList.Count; j++)
                {
                    var genreTag = genreTagsList[j];
                    if (string.IsNullOrEmpty(genreTag))
                    {
                        return null;
                    }

                    bool isFound = false;
                    foreach (var t in genreTagList)
                    {
                        if (string.IsNullOrEmpty(t))
                        {
                            return null;
                        }

                        if (genreTag == t)
                        {
                            isFound = true;
                            break;
                        }
                    }

                    if (isFound == false)
                    {
                        genreTagList.Add(genreTag);
                    }
                }
            }

            return genreTagList;
        }

        /// <summary>
        /// <para>全ての歌唱スキル名を取得する</para>
        /// </summary>
        public List<string> GetSingingSkillNames()
        {
            // Follows the same pattern as GetGenreTags. A name that appears in both the system and
            // user folders is listed once, and one empty name makes the whole result null.
            var singingSkillNameList = new List<string>();
            if (_singingSkillList == null)
            {
                return null;
            }

            for (int i = 0; i < _singingSkillList.Count; i++)
            {
                var singingSkillName = _singingSkillList[i].Name;
                if (string.IsNullOrEmpty(singingSkillName))
                {
                    return null;
                }

                bool isFound = false;
                foreach (var t in singingSkillNameList)
                {
                    if (string.IsNullOrEmpty(t))
                    {
                        return null;
                    }

                    if (singingSkillName == t)
                    {
                        isFound = true;
                        break;
                    }
                }

                if (isFound == false)
                {
                    singingSkillNameList.Add(singingSkillName);
                }
            }

            return singingSkillNameList;
        }

        /// <summary>
        /// <para>歌唱スキルが指定されたジャンルタグを持っているかどうか</para>
        /// </summary>
        /// <param name="singingSkillName">歌唱スキル名</param>
        /// <param name="selectedGenreTag">判定用のジャンルタグ</param>
        /// <param name="hasSelectedGenreTag">判定結果（ジャンルタグを持っていたらtrue）</param>
        public bool HasSelectedGanreTag(string singingSkillName, string selectedGenreTag, out bool hasSelectedGenreTag)
        {
            // The return value tells whether the check could run, and the out value holds the
            // answer. The method returns false for empty arguments, or for a null or unnamed skill
            // met before a match. It returns true with the out value false when no skill of that
            // name has the tag. The scan keeps going after a same-named skill that lacks the tag,
            // so a later duplicate can still supply it.
            hasSelectedGenreTag = false;

            if (string.IsNullOrEmpty(singingSkillName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(selectedGenreTag))
            {
                return false;
            }

            foreach (var singingSkill in _singingSkillList)
            {
                if (singingSkill == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(singingSkill.Name))
                {
                    return false;
                }

                if (singingSkillName == singingSkill.Name)
                {
                    if (singingSkill.GenreTags == null)
                    {
                        return false;
                    }

                    foreach (var t in singingSkill.GenreTags)
                    {
                        if (string.IsNullOrEmpty(t))
                        {
                            return false;
                        }

                        if (selectedGenreTag == t)
                        {
                            hasSelectedGenreTag = true;
                            return true;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// <para>歌唱スキル名をGUIDから取得する</para>
        /// </summary>
        public string GetSingingSkillNameByGuid(string guid)
        {
            // Returns the name of the first skill whose ID equals the GUID. A null skill or an
            // empty ID met before the match ends the search with null, and so does a match that
            // has an empty name.
            if (string.IsNullOrEmpty(guid))
            {
                return null;
            }

            foreach (var singingSkill in _singingSkillList)
            {
                if (singingSkill == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(singingSkill.ID))
                {
                    return null;
                }

                if (guid == singingSkill.ID)
                {
                    if (string.IsNullOrEmpty(singingSkill.Name))
                    {
                        return null;
                    }

                    return singingSkill.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// <para>GUIDを歌唱スキル名から取得する</para>
        /// </summary>
        public string GetGuidBySingingSkillName(string name)
        {
            // Mirror of GetSingingSkillNameByGuid. It matches the first skill with this exact
            // name, so when names are duplicated, the entry loaded earlier (system folder first)
            // decides the GUID.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (var singingSkill in _singingSkillList)
            {
                if (singingSkill == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(singingSkill.Name))
                {
                    return null;
                }

                if (name == singingSkill.Name)
                {
                    if (string.IsNullOrEmpty(singingSkill.ID))
                    {
                        return null;
                    }

                    return singingSkill.ID;
                }
            }

            return null;
        }

        /// <summary>
        /// <para>歌唱スキル：スクリプトファイル（.luaのフルパス）設定</para>
        /// </summary>
        public bool SetScriptFilePathToMidiEffectSingingSkill(WIVSMMidiEffect midiEffect)
        {
            // Returns null unless the effect is the part's singing-skill effect and holds a
            // non-empty string GUID; in that case nothing is written.
            var guid = GetSingingSkillGuid(midiEffect);
            if (string.IsNullOrEmpty(guid))
            {
                return false;
            }

            // If no loaded skill has this GUID, luaPath stays null and null is written to
            // ScriptFilePath while the method still returns true.
            string luaPath = null;
            foreach (var singingSkill in _singingSkillList)
            {
                if (guid == singingSkill.ID)
                {
                    luaPath = singingSkill.LuaFilePath;
                    break;
                }
            }

            if (string.IsNullOrEmpty(luaPath) == false)
            {
                // A skill that matched but whose script file is missing returns false before the
                // effect is touched.
                if (File.Exists(luaPath) == false)
                {
                    return false;
                }
            }

            // ファイルがなかった場合や取得に失敗した場合はデフォルトへ
            midiEffect.ScriptFilePath = luaPath;
            return true;
        }

        /// <summary>
        /// <para>歌唱スキル：タイミング設定</para>
        /// </summary>
        public bool SetTimingToMidiEffectSingingSkill(WIVSMMidiEffect midiEffect)
        {
            // Commit maps to BeforeCommitting and Rendering maps to BeforeRendering. Any other
            // Timing value on a matching skill returns false and leaves Timing as it was.
            var guid = GetSingingSkillGuid(midiEffect);
            if (string.IsNullOrEmpty(guid))
            {
                return false;
            }

            foreach (var singingSkill in _singingSkillList)
            {
                if (guid == singingSkill.ID)
                {
                    switch (singingSkill.Timing)
                    {
                        case TimingType.Commit:
                            midiEffect.Timing = VSMMidiEffectTiming.BeforeCommitting;
                            break;
                        case TimingType.Rendering:
                            midiEffect.Timing = VSMMidiEffectTiming.BeforeRendering;
                            break;
                        default:
                            return false;
                    }
                    return true;
                }
            }

            // GUIDにマッチしたものがなかった場合はデフォルト
            midiEffect.Timing = VSMMidiEffectTiming.Undefined;

            return true;
        }

        /// <summary>
        /// <para>歌唱スキル情報をjsonファイルから読み込む</para>
        /// </summary>
        public bool readSingingSkillFiles()
        {
            // The list is cleared first, so a second call reloads instead of appending. The method
            // returns false only when the file enumeration fails. Individual unreadable or
            // incomplete files are skipped, so true can come with an empty list.
            _singingSkillList.Clear();

            var jsonFilePathList = GetJsonFilePaths();
            if (jsonFilePathList == null)
            {
                return false;
            }

            // Paths arrive with system-folder files first, then user-folder files. Lookups that
            // take the first match therefore prefer system entries when names or IDs repeat.
            foreach (var jsonFilePath in jsonFilePathList)
            {
                if (string.IsNullOrEmpty(jsonFilePath))
                {
                    continue;
                }

                var singingSkill = GetSingingSkill(jsonFilePath);
                if (singingSkill == null)
                {
                    // 取得失敗したらスキップ
                    continue;
                }

                _singingSkillList.Add(singingSkill);
            }

            return true;
        }

        #endregion  // Methods    

        #region Methods/Robot Voice  

        /// <summary>
        /// <para>ロボットボイス用スクリプトが揃っているかどうか</para>
        /// </summary>
        public bool HasRobotVoiceLuaFiles()
        {
            // Checks again at call time that each collected script still exists on disk. An empty
            // list passes the loop and returns true.
            if (_robotVoiceLuaPathList == null)
            {
                return false;
            }

            foreach (var luaPath in _robotVoiceLuaPathList)
            {
                if (string.IsNullOrEmpty(luaPath))
                {
                    return false;
                }

                if (File.Exists(luaPath) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// <para>ロボットボイス用スクリプトパスを取得</para>
        /// </summary>
        /// <param name="mode">ロボットボイスのタイプ（ハード/ノーマル/ソフト）</param>
        public string GetRobotVoiceScriptPath(VSMRobotVoiceModeType mode)
        {
            // The mode's integer value is the index into a list built in _robotVoiceGuid order:
            // hard, normal, soft. A value outside 0 to 2 throws ArgumentOutOfRangeException.
            return _robotVoiceLuaPathList[(int)mode];
        }

        #endregion  // Methods/Robot Voice    

        #region Methods/Implementation   

        /// <summary>
        /// The system folder is required: if it is missing, the method returns null and the load
        /// fails. The user folder is optional. Only top-level *.json files are taken, system paths
        /// before user paths.
        /// </summary>
        private List<string> GetJsonFilePaths()
        {
            var jsonFilePathList = new List<string>();

            if (Directory.Exists(FolderLocation.PathSystemMESingingSkill))
            {
                foreach (var jsonFilePath in Directory.GetFiles(FolderLocation.PathSystemMESingingSkill, "*" + _jsonStr, SearchOption.TopDirectoryOnly))
                {
                    if (string.IsNullOrEmpty(jsonFilePath))
                    {
                        return null;
                    }

                    jsonFilePathList.Add(jsonFilePath);
                }
            }
            else
            {
                return null;
            }

            if (Directory.Exists(FolderLocation.PathUserMESingingSkill))
            {
                foreach (var jsonFilePath in Directory.GetFiles(FolderLocation.PathUserMESingingSkill, "*" + _jsonStr, SearchOption.TopDirectoryOnly))
                {
                    if (string.IsNullOrEmpty(jsonFilePath))
                    {
                        return null;
                    }

                    jsonFilePathList.Add(jsonFilePath);
                }
            }

            return jsonFilePathList;
        }

        private SingingSkill GetSingingSkill(string jsonFilePath)
        {
            if (string.IsNullOrEmpty(jsonFilePath))
            {
                return null;
            }

            if (File.Exists(jsonFilePath) == false)
            {
                return null;
            }

            // A file that cannot be read or parsed is dropped like any other bad file.
            JsonParseSingingSkill jsonParseSingingSkill;
            // A file that cannot be read, is empty, or fails to deserialize is dropped by
            // returning null, without raising an error.
            try
            {
                var jsonString = File.ReadAllText(jsonFilePath);
                if (string.IsNullOrEmpty(jsonString))
                {
                    return null;
                }

                jsonParseSingingSkill = JsonConvert.DeserializeObject<JsonParseSingingSkill>(jsonString);
            }
            catch (Exception)
            {
                return null;
            }
            if (jsonParseSingingSkill == null)
            {
                return null;
            }

            SingingSkill singingSkill = new SingingSkill();

            // A descriptor is kept only if it has a non-empty Name and PluginID and a non-null
            // GenreTags array. The PluginID becomes the skill's ID that effects refer to.
            if (string.IsNullOrEmpty(jsonParseSingingSkill.Name))
            {
                return null;
            }
            singingSkill.Name = jsonParseSingingSkill.Name;

            if (string.IsNullOrEmpty(jsonParseSingingSkill.PluginID))
            {
                return null;
            }
            singingSkill.ID = jsonParseSingingSkill.PluginID;

            if (jsonParseSingingSkill.GenreTags == null)
            {
                return null;
            }
            singingSkill.GenreTags.AddRange(jsonParseSingingSkill.GenreTags);

            // 1 = c, 0 = r
            if (jsonParseSingingSkill.Timing == 1)
            {
                singingSkill.Timing = TimingType.Commit;
            }
            else
            {
                singingSkill.Timing = TimingType.Rendering;
            }

            // The script is expected beside the descriptor with the same base name, for example
            // Skill.json gives Skill.lua. Replace acts on every ".json" in the full path, not only
            // the extension.
            singingSkill.LuaFilePath = jsonFilePath.Replace(_jsonStr, _luaStr);

            return singingSkill;
        }

        /// <summary>
        /// The effect counts only if its Id equals the ID its parent manager reports for the
        /// SingingSkill type. An effect with no parent compares against null and fails. The GUID is
        /// the raw string of the parameter named for the skill's Name slot, and a value of any
        /// non-string type is rejected.
        /// </summary>
        private string GetSingingSkillGuid(WIVSMMidiEffect midiEffect)
        {
            if (string.IsNullOrEmpty(midiEffect?.Id))
            {
                return null;
            }

            WIVSMEffectManager manager = midiEffect.Parent;
            string singingSkillID = manager?.GetMidiEffectID(VSMMidiEffectType.SingingSkill);
            if (midiEffect.Id != singingSkillID)
            {
                return null;
            }

            string nameStr = midiEffect.GetParameterNameSingingSkill(VSMSingingSkillParameterType.Name);
            if (string.IsNullOrEmpty(nameStr))
            {
                return null;
            }

            WIVSMEffectValue value = midiEffect.GetValueByName(nameStr);
            if (value == null)
            {
                return null;
            }

            if (value.Type != VSMEffectValueType.String)
            {
                return null;
            }

            string guid = value.RawString;
            if (string.IsNullOrEmpty(guid))
            {
                return null;
            }

            return guid;
        }

        /// <summary>
        /// <para>
        /// ロボットボイス用スクリプトファイル（.luaのフルパス）取得
        /// </para>
        /// </summary>
        private bool InitializeForRobotVoice()
        {
            // Each script path is the robot-voice folder combined with a GUID, with ".lua"
            // appended. The first missing file returns false, and the scripts already collected
            // stay in the list.
            var luaPath = FolderLocation.PathSystemMERobotVoice;
            if (Directory.Exists(luaPath) == false)
            {
                return false;
            }

            _robotVoiceLuaPathList.Clear();

            foreach (var path in _robotVoiceGuid)
            {
                var fullPath = Path.Combine(luaPath, path) + _luaStr;
                if (string.IsNullOrEmpty(fullPath))
                {
                    return false;
                }

                if (File.Exists(fullPath) == false)
                {
                    return false;
                }

                _robotVoiceLuaPathList.Add(fullPath);
            }

            return true;
        }

        #endregion   // Methods/Implementation    
    }
}
