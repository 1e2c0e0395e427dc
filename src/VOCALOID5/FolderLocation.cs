using System;
using System.IO;
using Ralleria.VOCALOID.VOCALOID5;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Builds fixed folder paths once at type load; the folders are not created or checked here.
    /// </summary>
    public static class FolderLocation
    {
        #region Private Variables
        /// <summary>
        /// VOCALOIDの各フォルダが入っているフォルダ名
        /// </summary>
        private const string fNameApp = "VOCALOID5";

        /// <summary>
        /// StylePresetフォルダ名
        /// </summary>
        private const string fNameStylePreset = "StylePreset";

        /// <summary>
        /// Mediaフォルダ名
        /// </summary>
        private const string fNameMedia = "Media";

        /// <summary>
        /// MIDIEffectフォルダ名
        /// </summary>
        private const string fNameMidiEffect = "MIDIEffect";

        /// <summary>
        /// SingingSkillフォルダ名
        /// </summary>
        private const string fNameSingingSkill = "SingingSkill";

        /// <summary>
        /// RobotVoiceフォルダ名
        /// </summary>
        private const string fNameRobotVoice = "RobotVoice";

        /// <summary>
        /// Voicelibフォルダ名
        /// </summary>
        private const string fNameVoicelib = "Voicelib";

        /// <summary>
        /// AttackReleaselibフォルダ名
        /// </summary>
        private const string fNameAttackReleaselib = "AttackReleaselib";

        /// <summary>
        /// Explibフォルダ名
        /// </summary>
        private const string fNameExplib = "Explib";

        /// <summary>
        /// Resourceフォルダ名
        /// </summary>
        private const string fNameResource = "Resource";

        /// <summary>
        /// Voiceフォルダ名
        /// </summary>
        private const string fNameVoice = "Voice";

        /// <summary>
        /// AttackReleaseフォルダ名
        /// </summary>
        private const string fNameAttackRelease = "AttackRelease";

        /// <summary>
        /// Iconフォルダ名
        /// </summary>
        private const string fNameIcon = "Icon";

        /// <summary>
        /// Previewフォルダ名
        /// </summary>
        private const string fNamePreview = "Preview";

        /// <summary>
        /// Udic フォルダ名
        /// </summary>
        private const string fNameUdic = "Udic";

        /// <summary>
        /// Shortcut フォルダ名
        /// </summary>
        private const string fNameShortcut = "Shortcut";

        /// <summary>
        /// Contents List フォルダ名
        /// </summary>
        private const string fNameContentsList = "Contents";

        /// <summary>
        /// VOCALOIDが使用するCommon Filesフォルダのパス
        /// </summary>
        private static readonly string PathSystemData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), fNameApp);

        /// <summary>
        /// VOCALOIDが使用するApplicationDataフォルダのパス
        /// </summary>
        private static readonly string PathUserData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), fNameApp);
        #endregion

        #region Public Variables
        /// <summary>
        /// Common Files フォルダ配下の Style Preset フォルダパス.
        /// eg: C:/Program Files/Common Files/
        /// </summary>
        public static readonly string PathSystemStylePreset = Path.Combine(PathSystemData, fNameStylePreset);

        /// <summary>
        /// Common Files フォルダ配下の Media フォルダパス.
        /// eg: C:/Program Files/Common Files/
        /// </summary>
        public static readonly string PathSystemMedia = Path.Combine(PathSystemData, fNameMedia);

        /// <summary>
        /// Common Files フォルダ配下の Singing Skill フォルダパス.
        /// eg: C:/Program Files/Common Files/
        /// </summary>
        public static readonly string PathSystemMESingingSkill = Path.Combine(PathSystemData, fNameMidiEffect, fNameSingingSkill);

        /// <summary>
        /// Common Files フォルダ配下の Robot Voice フォルダパス.
        /// eg: C:/Program Files/Common Files/
        /// </summary>
        public static readonly string PathSystemMERobotVoice = Path.Combine(PathSystemData, fNameMidiEffect, fNameRobotVoice);

        /// <summary>
        /// Common Files フォルダ配下の Voice Library フォルダパス.
        /// eg: C:/Program Files/Common Files/
        /// </summary>
        public static readonly string PathSystemVoicelib = Path.Combine(PathSystemData, fNameVoicelib);

        /// <summary>
        /// Common Files フォルダ配下の Attack/Release Library フォルダパス.
        /// eg: C:/Program Files/Common Files/
        /// </summary>
        public static readonly string PathSystemAttackReleaselib = Path.Combine(PathSystemData, fNameAttackReleaselib);

        /// <summary>
        /// Common Files フォルダ配下の Expression Library フォルダパス.
        /// eg: C:/Program Files/Common Files/
        /// </summary>
        public static readonly string PathSystemExplib = Path.Combine(PathSystemData, fNameExplib);

        /// <summary>
        /// Common Files フォルダ配下の Resource >> Voice フォルダパス.
        /// eg: C:/Program Files/Common Files/
        /// </summary>
        public static readonly string PathSystemRscVoice = Path.Combine(PathSystemData, fNameResource, fNameVoice);

        /// <summary>
        /// Common Files フォルダ配下の Resource >> AttackRelease >> Icon フォルダパス.
        /// eg: C:/Program Files/Common Files/
        /// </summary>
        public static readonly string PathSystemRscARIcon = Path.Combine(PathSystemData, fNameResource, fNameAttackRelease, fNameIcon);

        /// <summary>
        /// Common Files フォルダ配下の Resource >> AttackRelease >> Preview フォルダパス.
        /// eg: C:/Program Files/Common Files/
        /// </summary>
        public static readonly string PathSystemRscARPreview = Path.Combine(PathSystemData, fNameResource, fNameAttackRelease, fNamePreview);


        /// <summary>
        /// Application Data フォルダ配下の Style Preset フォルダパス.
        /// eg: C:/Users/[ユーザー名]/AppData/Roaming/
        /// </summary>
        public static readonly string PathUserStylePreset = Path.Combine(PathUserData, fNameStylePreset);

        /// <summary>
        /// Application Data フォルダ配下の Media フォルダパス.
        /// eg: C:/Users/[ユーザー名]/AppData/Roaming/
        /// </summary>
        public static readonly string PathUserMedia = Path.Combine(PathUserData, fNameMedia);

        /// <summary>
        /// Application Data フォルダ配下の Singing Skill フォルダパス.
        /// eg: C:/Users/[ユーザー名]/AppData/Roaming/
        /// </summary>
        public static readonly string PathUserMESingingSkill = Path.Combine(PathUserData, fNameMidiEffect, fNameSingingSkill);

        /// <summary>
        /// Application Data フォルダ配下の User Dictionary フォルダパス.
        /// Application Fataフォルダは VEngine で、User Dicitonaryを CSV で書き出せないといけないので、
        /// C:/Users/[ユーザー名]/Appliation Data/ に保存が必要.
        /// </summary>
        public static readonly string PathUserUdic = Path.Combine(PathUserData, fNameUdic);

        /// <summary>
        /// Application Data フォルダ配下の Shortcut フォルダパス.
        /// VEngineがxml(ショートカット情報)を保存できる場所で,UACの影響を受けない
        /// </summary>
        public static readonly string PathUserShortcut = Path.Combine(PathUserData, fNameShortcut);

        /// <summary>
        /// Application Data フォルダ『配下の Contents List フォルダパス.
        /// C:/Users/[ユーザー名]/AppData/Roaming
        /// Environment.SpecialFolder.ApplicationData のサブフォルダ
        /// </summary>
        public static readonly string PathUserContentsList = Path.Combine(PathUserData, fNameContentsList);
        #endregion
    }
}
