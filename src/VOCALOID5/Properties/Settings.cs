// The application's user settings, written by hand in the style of the settings designer's class:
// every setting the code reads, with Save and Upgrade coming from ApplicationSettingsBase.
namespace Ralleria.VOCALOID.VOCALOID5.Properties {
    
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// One instance shared by the whole application, wrapped by
        /// ApplicationSettingsBase.Synchronized so the wrapper synchronizes access to its values.
        /// Every read and write through Default reaches this object, and one Save on it writes all
        /// the user settings below.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Returns the same instance on every call, so a value set anywhere is what every later
        /// reader sees.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// User-scoped settings can be written and are saved per user; until a value is saved,
        /// reads return the attribute's default, here 0. The key string in the getter and setter
        /// must equal the property name, because the base indexer finds the setting by that name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Application_AudioTrackColor {
            get {
                // The indexer returns object, so each getter unboxes it to the property's own
                // type.
                return ((int)(this["Application_AudioTrackColor"]));
            }
            set {
                this["Application_AudioTrackColor"] = value;
            }
        }
        
        /// <summary>
        /// A string whose attribute default is empty; a reader must handle the case where nothing
        /// has been set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Application_DefaultVoiceCompID {
            get {
                return ((string)(this["Application_DefaultVoiceCompID"]));
            }
            set {
                this["Application_DefaultVoiceCompID"] = value;
            }
        }
        
        /// <summary>
        /// An int with default 0. Like every property here it keeps no field of its own: it reads
        /// and writes the base class's value store under its key.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Application_MeasureOffset {
            get {
                return ((int)(this["Application_MeasureOffset"]));
            }
            set {
                this["Application_MeasureOffset"] = value;
            }
        }
        
        /// <summary>
        /// The default text "False" is converted to false when no saved value exists; setting the
        /// property changes only the value held in memory until Save is called on Default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Application_UIIsDarkTheme {
            get {
                return ((bool)(this["Application_UIIsDarkTheme"]));
            }
            set {
                this["Application_UIIsDarkTheme"] = value;
            }
        }
        
        /// <summary>
        /// Reads false in a new user configuration until code assigns it and saves.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Application_Upgraded {
            get {
                return ((bool)(this["Application_Upgraded"]));
            }
            set {
                this["Application_Upgraded"] = value;
            }
        }
        
        /// <summary>
        /// An int with default 0, kept apart from the audio track colour, so the two track kinds
        /// hold independent values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Application_VOCALOIDTrackColor {
            get {
                return ((int)(this["Application_VOCALOIDTrackColor"]));
            }
            set {
                this["Application_VOCALOIDTrackColor"] = value;
            }
        }
        
        /// <summary>
        /// Kept as a string, not a number, with an empty default, so a reader has to parse it and
        /// handle the empty case.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Audio_BufferSize {
            get {
                return ((string)(this["Audio_BufferSize"]));
            }
            set {
                this["Audio_BufferSize"] = value;
            }
        }
        
        /// <summary>
        /// Stored as text rather than as a Guid, so a reader that needs a Guid must parse it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public string Audio_DeviceGuid {
            get {
                return ((string)(this["Audio_DeviceGuid"]));
            }
            set {
                this["Audio_DeviceGuid"] = value;
            }
        }
        
        /// <summary>
        /// Like the buffer size, a string with an empty default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Audio_SamplingRate {
            get {
                return ((string)(this["Audio_SamplingRate"]));
            }
            set {
                this["Audio_SamplingRate"] = value;
            }
        }
        
        /// <summary>
        /// A uint with default 0; its partner Audio_StereoOutR defaults to 1, so the two outputs
        /// start on different values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint Audio_StereoOutL {
            get {
                return ((uint)(this["Audio_StereoOutL"]));
            }
            set {
                this["Audio_StereoOutL"] = value;
            }
        }
        
        /// <summary>
        /// A uint with default 1. The getter's cast must match the uint type declared here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public uint Audio_StereoOutR {
            get {
                return ((uint)(this["Audio_StereoOutR"]));
            }
            set {
                this["Audio_StereoOutR"] = value;
            }
        }
        
        /// <summary>
        /// The key string matches this property's name exactly as spelled. Renaming only the
        /// property would make the indexer look up a setting that does not exist; renaming both
        /// would leave values saved under the old key unread.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint Auidio_DeviceType {
            get {
                return ((uint)(this["Auidio_DeviceType"]));
            }
            set {
                this["Auidio_DeviceType"] = value;
            }
        }
        
        /// <summary>
        /// The window's height, with default 0; a read of 0 can mean nothing has been saved yet, so
        /// a reader must not take it as a real size.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindow_LastHeight {
            get {
                return ((double)(this["MainWindow_LastHeight"]));
            }
            set {
                this["MainWindow_LastHeight"] = value;
            }
        }
        
        /// <summary>
        /// The left position, with default 0, saved together with the top, width and height.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindow_LastLeft {
            get {
                return ((double)(this["MainWindow_LastLeft"]));
            }
            set {
                this["MainWindow_LastLeft"] = value;
            }
        }
        
        /// <summary>
        /// The top position, with default 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindow_LastTop {
            get {
                return ((double)(this["MainWindow_LastTop"]));
            }
            set {
                this["MainWindow_LastTop"] = value;
            }
        }
        
        /// <summary>
        /// The width, with default 0, with the same unset case as the height.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindow_LastWidth {
            get {
                return ((double)(this["MainWindow_LastWidth"]));
            }
            set {
                this["MainWindow_LastWidth"] = value;
            }
        }
        
        /// <summary>
        /// A double with default 300, used unchanged until a value is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double MainWindow_LowerZone_Height {
            get {
                return ((double)(this["MainWindow_LowerZone_Height"]));
            }
            set {
                this["MainWindow_LowerZone_Height"] = value;
            }
        }
        
        /// <summary>
        /// Kept as text rather than as the enum; the default "Normal" is the name of a WPF
        /// WindowState member.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public string MainWindow_WindowState {
            get {
                return ((string)(this["MainWindow_WindowState"]));
            }
            set {
                this["MainWindow_WindowState"] = value;
            }
        }
        
        /// <summary>
        /// A double with default 200.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public double Musical_ControlParameter_Height {
            get {
                return ((double)(this["Musical_ControlParameter_Height"]));
            }
            set {
                this["Musical_ControlParameter_Height"] = value;
            }
        }
        
        /// <summary>
        /// A bool with default false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Musical_ControlParameter_Show {
            get {
                return ((bool)(this["Musical_ControlParameter_Show"]));
            }
            set {
                this["Musical_ControlParameter_Show"] = value;
            }
        }
        
        /// <summary>
        /// A ushort with default 0; the getter unboxes to ushort, so the stored value must be of
        /// that exact type.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public ushort Musical_ControlParameter_Type {
            get {
                return ((ushort)(this["Musical_ControlParameter_Type"]));
            }
            set {
                this["Musical_ControlParameter_Type"] = value;
            }
        }
        
        /// <summary>
        /// A zoom factor with default 1, so an unsaved value leaves the view unscaled.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double Musical_HorizontalZoom {
            get {
                return ((double)(this["Musical_HorizontalZoom"]));
            }
            set {
                this["Musical_HorizontalZoom"] = value;
            }
        }
        
        /// <summary>
        /// The vertical counterpart, also with default 1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double Musical_VerticalZoom {
            get {
                return ((double)(this["Musical_VerticalZoom"]));
            }
            set {
                this["Musical_VerticalZoom"] = value;
            }
        }
        
        /// <summary>
        /// A string with an empty default until a directory has been saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Path_LastAccessDir {
            get {
                return ((string)(this["Path_LastAccessDir"]));
            }
            set {
                this["Path_LastAccessDir"] = value;
            }
        }
        
        /// <summary>
        /// One of the few bools here with default true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Server_AppVersionCheckOnLaunching {
            get {
                return ((bool)(this["Server_AppVersionCheckOnLaunching"]));
            }
            set {
                this["Server_AppVersionCheckOnLaunching"] = value;
            }
        }
        
        /// <summary>
        /// Also defaults to true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Server_ContentCheckOnLaunching {
            get {
                return ((bool)(this["Server_ContentCheckOnLaunching"]));
            }
            set {
                this["Server_ContentCheckOnLaunching"] = value;
            }
        }
        
        /// <summary>
        /// An int with default 3.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int Server_ServerAPITimeout {
            get {
                return ((int)(this["Server_ServerAPITimeout"]));
            }
            set {
                this["Server_ServerAPITimeout"] = value;
            }
        }
        
        /// <summary>
        /// A zoom factor with default 1, independent of the Musical zoom settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double Track_HorizontalZoom {
            get {
                return ((double)(this["Track_HorizontalZoom"]));
            }
            set {
                this["Track_HorizontalZoom"] = value;
            }
        }
        
        /// <summary>
        /// A vertical zoom factor with default 1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double Track_VerticalZoom {
            get {
                return ((double)(this["Track_VerticalZoom"]));
            }
            set {
                this["Track_VerticalZoom"] = value;
            }
        }
    }
}
