// The Lua manager of the editor (src/VOCALOID5/LuaManager.cs): it reads the singing-skill
// descriptions and the robot-voice scripts whose paths it later sets on MIDI effects. Under Mono
// the system data folder is the relative "VOCALOID5", so each test works in its own current
// directory.
using System;
using System.IO;
using Ralleria.VOCALOID.VOCALOID5;
using Ralleria.VOCALOID.VSM;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests change the process-wide current directory, so this collection must not run
    /// alongside others.
    /// </summary>
    [CollectionDefinition("current directory", DisableParallelization = true)]
    public class CurrentDirectoryCollection { }

    [Collection("current directory")]
    public class LuaManagerTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor changes it, and restored in Dispose.
        /// </summary>
        readonly string oldDir = Environment.CurrentDirectory;
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string skills;
        readonly string robot;

        public LuaManagerTests()
        {
            Directory.CreateDirectory(dir);
            // Set before any LuaManager is built, so its relative "VOCALOID5" resolves inside this
            // test's folder.
            Environment.CurrentDirectory = dir;
            skills = Path.Combine(dir, "VOCALOID5", "MIDIEffect", "SingingSkill");
            robot = Path.Combine(dir, "VOCALOID5", "MIDIEffect", "RobotVoice");
            Directory.CreateDirectory(skills);
            Directory.CreateDirectory(robot);
            // All three robot-voice scripts must exist; removing one makes construction throw (see
            // the last test).
            foreach (var mode in new[] { "ROBOTHAD", "ROBOTNML", "ROBOTSFT" })
                File.WriteAllText(Path.Combine(robot, mode + "-D8E4-44b8-939B-41CD101E08FD.lua"), "");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(dir, true);
        }

        void Skill(string file, string json)
        {
            File.WriteAllText(Path.Combine(skills, file + ".json"), json);
            File.WriteAllText(Path.Combine(skills, file + ".lua"), "");
        }

        [Fact]
        public void ReadsSkillsAndRobotVoiceScripts()
        {
            Skill("A", "{\"name\":\"Soft\",\"pluginID\":\"G1\",\"genres\":[\"pop\",\"rock\"],\"timing\":1}");
            Skill("B", "{\"name\":\"Hard\",\"pluginID\":\"G2\",\"genres\":[\"rock\",\"jazz\"]}");
            // Malformed JSON is skipped, not fatal to construction.
            Skill("C", "{\"name\":\"Broken\",");

            var lua = new LuaManager();

            Assert.Equal("G2", lua.GetGuidBySingingSkillName("Hard"));
            Assert.Equal("Soft", lua.GetSingingSkillNameByGuid("G1"));
            // pop, rock, jazz: the shared "rock" counts once and the broken file adds none.
            Assert.Equal(3, lua.GetGenreTags().Count);
            Assert.EndsWith("ROBOTNML-D8E4-44b8-939B-41CD101E08FD.lua", lua.GetRobotVoiceScriptPath(VSMRobotVoiceModeType.Normal));
            Assert.True(lua.HasRobotVoiceLuaFiles());
            Assert.False(lua.HasDefaultSingingSkillFiles());
        }

        [Fact]
        public void SkipsDescriptionWithoutPluginId()
        {
            Skill("A", "{\"name\":\"Soft\",\"genres\":[]}");

            var lua = new LuaManager();

            Assert.Empty(lua.GetSingingSkillNames());
            Assert.Null(lua.GetGuidBySingingSkillName("Soft"));
        }

        [Fact]
        public void GenreCheckOfUnknownSkillSucceedsWithoutTag()
        {
            Skill("A", "{\"name\":\"Soft\",\"pluginID\":\"G1\",\"genres\":[\"pop\"]}");
            var lua = new LuaManager();

            // An unknown skill still reports success, with the flag false.
            Assert.True(lua.HasSelectedGanreTag("Other", "pop", out bool has));
            Assert.False(has);
            Assert.True(lua.HasSelectedGanreTag("Soft", "pop", out has));
            Assert.True(has);
            // An empty tag reports failure even for a known skill.
            Assert.False(lua.HasSelectedGanreTag("Soft", "", out has));
        }

        [Theory]
        [InlineData("RobotVoice/ROBOTSFT-D8E4-44b8-939B-41CD101E08FD.lua")]
        [InlineData("SingingSkill")]
        public void MissingSystemScriptOrSkillFolderFailsConstruction(string missing)
        {
            string path = Path.Combine(dir, "VOCALOID5", "MIDIEffect", missing);
            // The data names either a folder or a file, so each is removed its own way.
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            else
                File.Delete(path);

            Assert.Throws<ApplicationException>(() => new LuaManager());
        }
    }
}
