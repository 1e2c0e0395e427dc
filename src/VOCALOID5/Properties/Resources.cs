/*
 * Exposes the assembly's embedded string table as one static, read-only string property per
 * resource key, all served by a single ResourceManager that is created lazily. The first read of
 * any string property goes through the ResourceManager getter. That getter builds the manager over
 * the "Ralleria.VOCALOID.VOCALOID5.Properties.Resources" base name in this assembly and keeps it
 * in a static field for reuse. Every string getter then passes its own key and the shared
 * resourceCulture field, so a value assigned through Culture changes the language of all later
 * lookups, on every thread. While Culture is null, each calling thread's CurrentUICulture decides
 * which localized value comes back.
 */
namespace Ralleria.VOCALOID.VOCALOID5.Properties {
    /// <summary>
    ///   厳密に型指定されたリソース クラスなどを検索するためのメソッドを統一的に備えるクラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        /// <summary>
        /// Holds the manager once it exists. It stays null until the ResourceManager getter first
        /// runs, and only that getter assigns it. After that, every lookup reuses the same
        /// instance, along with the resource sets that instance has already loaded and cached per
        /// culture.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture override shared by every string getter. It starts null, and GetString treats a
        /// null culture as the current thread's CurrentUICulture, so until Culture is set each
        /// thread receives strings in its own UI language. The field is static rather than per
        /// thread, so one assignment affects lookups made from any thread afterwards.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor is internal and empty. Every member shown is static, so an instance
        /// would carry no state, and code outside this assembly cannot create one. The suppression
        /// attribute silences the analyzer rule about code that has no callers.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            // Creates the manager on first access and returns the stored instance on every later
            // access, with no further allocation.
            get {
                // ReferenceEquals compares the reference with null directly. The check runs on
                // each access, but only the first access finds null. There is no lock, so two
                // threads arriving together may each see null and build a manager. The later store
                // is the one kept, and both instances read the same embedded resources.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the manifest name of the embedded .resources data
                    // in this assembly. If the namespace or resource file is renamed without
                    // updating this string, the constructor still succeeds. The first GetString
                    // call then throws MissingManifestResourceException, because the neutral
                    // resources cannot be found. Satellite assemblies for other cultures are
                    // located relative to the assembly passed here.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ralleria.VOCALOID.VOCALOID5.Properties.Resources", typeof(Resources).Assembly);
                    // The manager is built in a local first, so the field only ever receives a
                    // completely constructed instance, in a single store.
                    resourceMan = temp;
                }
                // Returns the cached manager. Callers that use it directly, for example
                // ResourceManager.GetString("Window_Title", someCulture), bypass the
                // resourceCulture override entirely.
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            // Returns the override exactly as last assigned, or null if it was never set. Reading
            // it does not consult CurrentUICulture.
            get {
                return resourceCulture;
            }
            // Setting, for example, new CultureInfo("ja-JP") makes every later property read
            // request that culture. The manager then tries the ja-JP set, then the ja set, then
            // the neutral resources in the main assembly, and returns the first value found.
            // Assigning null restores per-thread CurrentUICulture. Strings that callers already
            // read and stored are not refreshed and keep their old language.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Every string property follows this shape. The property name and the key string passed to
        /// GetString are written separately, and the key string must match the entry name in the
        /// resource file exactly. Renaming the property only changes what callers compile against.
        /// Changing the key string without changing the resource entry makes the getter return null
        /// instead of text.
        /// </summary>
        public static string AboutDlg_Title {
            get {
                // The lookup runs on every read, and nothing is cached in the property itself. If
                // Culture changes between two reads, they can return two different strings.
                // GetString returns null when no culture along the fallback chain holds this key.
                // It throws InvalidOperationException when the entry under this key is not a
                // string.
                return ResourceManager.GetString("AboutDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The properties from here to AddVocaloidPartToMediaDlg_Title form one prefix group. Each
        /// property reads only its own entry. Editing one value in the resource file therefore
        /// leaves the others unchanged, even where two values read alike in some language.
        /// </summary>
        public static string AddAudioPartToMediaDlg_Title {
            get {
                return ResourceManager.GetString("AddAudioPartToMediaDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is the whole underscore-joined name. The manager treats it as one flat
        /// identifier, so the nested AddNewTagDlg segment implies no hierarchy or shared lookup
        /// with the StyleSaveAsDlg_AddNewTagDlg keys further down. Each of those pairs resolves to
        /// its own entry.
        /// </summary>
        public static string AddPartToMediaDlg_AddNewTagDlg_TagName {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_AddNewTagDlg_TagName", resourceCulture);
            }
        }
        
        public static string AddPartToMediaDlg_AddNewTagDlg_Title {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_AddNewTagDlg_Title", resourceCulture);
            }
        }
        
        public static string AddPartToMediaDlg_Button_AddNewGenre {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_Button_AddNewGenre", resourceCulture);
            }
        }
        
        public static string AddPartToMediaDlg_Button_AddNewType {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_Button_AddNewType", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter hands back the stored text unchanged and does no formatting. If a caller
        /// passes the value to string.Format, any braces in the localized text must match the
        /// arguments that caller supplies. Nothing in this class checks them, and a mismatch only
        /// shows when the format call runs.
        /// </summary>
        public static string AddPartToMediaDlg_CannotSave {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_CannotSave", resourceCulture);
            }
        }
        
        public static string AddPartToMediaDlg_MediaName {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_MediaName", resourceCulture);
            }
        }
        
        public static string AddVocaloidPartToMediaDlg_Title {
            get {
                return ResourceManager.GetString("AddVocaloidPartToMediaDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The AudioMixdownDlg keys run through AudioMixdownDlg_TrackSelection. They are distinct
        /// from the AudioMixdownPartDlg and AudioMixdownProgressDlg keys that follow, even though
        /// the prefixes overlap. Lookup matches whole keys only, so a shared prefix has no effect
        /// on which value is returned.
        /// </summary>
        public static string AudioMixdownDlg_AudioEngineOutput {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_AudioEngineOutput", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_BitDepth {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_BitDepth", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_BypassEffectPlugins {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_BypassEffectPlugins", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_MasterTrack {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_MasterTrack", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_Multichannel {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_Multichannel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every entry, this value can differ per culture. A translation that exists only in
        /// the neutral resources is returned for every culture that lacks its own entry under this
        /// key.
        /// </summary>
        public static string AudioMixdownDlg_OverwriteInfo {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_OverwriteInfo", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_SamplingRate {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_SamplingRate", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_Title {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_Title", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_TrackSelection {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_TrackSelection", resourceCulture);
            }
        }
        
        public static string AudioMixdownPartDlg_Title {
            get {
                return ResourceManager.GetString("AudioMixdownPartDlg_Title", resourceCulture);
            }
        }
        
        public static string AudioMixdownProgressDlg_Title {
            get {
                return ResourceManager.GetString("AudioMixdownProgressDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// Button_Cancel and Button_OK carry no dialog prefix. A single entry therefore feeds every
        /// caller that reads the property, and changing its text in the resource file changes it
        /// everywhere that property is used.
        /// </summary>
        public static string Button_Cancel {
            get {
                return ResourceManager.GetString("Button_Cancel", resourceCulture);
            }
        }
        
        public static string Button_OK {
            get {
                return ResourceManager.GetString("Button_OK", resourceCulture);
            }
        }
        
        /// <summary>
        /// CheckInstallStatus_Title is a separate key from MainMenu_Help_CheckInstallStatus_Header.
        /// The two resolve independently and may hold different text.
        /// </summary>
        public static string CheckInstallStatus_Title {
            get {
                return ResourceManager.GetString("CheckInstallStatus_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The CheckUpdate keys run through CheckUpdate_Waiting. The _Button_No and _Button_Yes
        /// entries are separate from Button_Cancel and Button_OK, so editing the generic buttons
        /// leaves these untouched.
        /// </summary>
        public static string CheckUpdate_Button_No {
            get {
                return ResourceManager.GetString("CheckUpdate_Button_No", resourceCulture);
            }
        }
        
        public static string CheckUpdate_Button_Yes {
            get {
                return ResourceManager.GetString("CheckUpdate_Button_Yes", resourceCulture);
            }
        }
        
        public static string CheckUpdate_CheckBox_DontCheckOnStartup {
            get {
                return ResourceManager.GetString("CheckUpdate_CheckBox_DontCheckOnStartup", resourceCulture);
            }
        }
        
        /// <summary>
        /// CheckUpdate_Description1 and CheckUpdate_Description2 are two independent entries. Each
        /// getter returns only its own text, and nothing here joins them, so any combining happens
        /// in whatever code reads both.
        /// </summary>
        public static string CheckUpdate_Description1 {
            get {
                return ResourceManager.GetString("CheckUpdate_Description1", resourceCulture);
            }
        }
        
        public static string CheckUpdate_Description2 {
            get {
                return ResourceManager.GetString("CheckUpdate_Description2", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key and the property name share this exact spelling. Changing the spelling of only
        /// the key string makes the getter return null. Changing only the property name breaks
        /// compilation at call sites. The two must change together, along with the resource entry.
        /// </summary>
        public static string CheckUpdate_GettingInfomation_Error {
            get {
                return ResourceManager.GetString("CheckUpdate_GettingInfomation_Error", resourceCulture);
            }
        }
        
        public static string CheckUpdate_Title {
            get {
                return ResourceManager.GetString("CheckUpdate_Title", resourceCulture);
            }
        }
        
        public static string CheckUpdate_UpToDate {
            get {
                return ResourceManager.GetString("CheckUpdate_UpToDate", resourceCulture);
            }
        }
        
        public static string CheckUpdate_Waiting {
            get {
                return ResourceManager.GetString("CheckUpdate_Waiting", resourceCulture);
            }
        }
        
        /// <summary>
        /// ContentList_GettingInfomation_Error and CheckUpdate_GettingInfomation_Error differ only
        /// in prefix, yet they are separate entries. A translation added for one does not fill in
        /// the other.
        /// </summary>
        public static string ContentList_GettingInfomation_Error {
            get {
                return ResourceManager.GetString("ContentList_GettingInfomation_Error", resourceCulture);
            }
        }
        
        public static string ContentList_Waiting {
            get {
                return ResourceManager.GetString("ContentList_Waiting", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ContextMenu keys run through ContextMenu_StartMarker_Move_Header. Several mirror
        /// MainMenu_Edit keys, for example ContextMenu_Copy_Header and MainMenu_Edit_Copy_Header.
        /// They remain distinct entries, so keeping their texts consistent is up to the resource
        /// file.
        /// </summary>
        public static string ContextMenu_AddAudioPartToMediaFiles {
            get {
                return ResourceManager.GetString("ContextMenu_AddAudioPartToMediaFiles", resourceCulture);
            }
        }
        
        public static string ContextMenu_AddAudioTrack_Header {
            get {
                return ResourceManager.GetString("ContextMenu_AddAudioTrack_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_AddVocaloidPartToMediaFiles {
            get {
                return ResourceManager.GetString("ContextMenu_AddVocaloidPartToMediaFiles", resourceCulture);
            }
        }
        
        public static string ContextMenu_AddVocaloidTrack_Header {
            get {
                return ResourceManager.GetString("ContextMenu_AddVocaloidTrack_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Arrow_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Arrow_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_AudioEffect_AddEffect {
            get {
                return ResourceManager.GetString("ContextMenu_AudioEffect_AddEffect", resourceCulture);
            }
        }
        
        public static string ContextMenu_AudioEffect_DelEffect {
            get {
                return ResourceManager.GetString("ContextMenu_AudioEffect_DelEffect", resourceCulture);
            }
        }
        
        public static string ContextMenu_AudioMixdownPart_Header {
            get {
                return ResourceManager.GetString("ContextMenu_AudioMixdownPart_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_ChangePhoneticSymbolProtect_Header {
            get {
                return ResourceManager.GetString("ContextMenu_ChangePhoneticSymbolProtect_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_CloseParameterControl_Header {
            get {
                return ResourceManager.GetString("ContextMenu_CloseParameterControl_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Copy_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Copy_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Cut_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Cut_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Delete_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Delete_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// ContextMenu_Double_Tempo and ContextMenu_Half_Tempo lack the _Header suffix that most
        /// neighbouring keys carry. The suffix is simply part of the key string, and adding it to
        /// the key here without changing the resource entry makes the lookup return null.
        /// </summary>
        public static string ContextMenu_Double_Tempo {
            get {
                return ResourceManager.GetString("ContextMenu_Double_Tempo", resourceCulture);
            }
        }
        
        public static string ContextMenu_EndMarker_Move_Header {
            get {
                return ResourceManager.GetString("ContextMenu_EndMarker_Move_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Half_Tempo {
            get {
                return ResourceManager.GetString("ContextMenu_Half_Tempo", resourceCulture);
            }
        }
        
        public static string ContextMenu_JointSelectedParts_Header {
            get {
                return ResourceManager.GetString("ContextMenu_JointSelectedParts_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_LyricMoveLeft_Header {
            get {
                return ResourceManager.GetString("ContextMenu_LyricMoveLeft_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_LyricMoveRight_Header {
            get {
                return ResourceManager.GetString("ContextMenu_LyricMoveRight_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key matching is case-sensitive, because IgnoreCase is never set on this manager. The
        /// capitalization of segments such as Media here and MIDITrack in the next key must match
        /// the resource entry character for character.
        /// </summary>
        public static string ContextMenu_Media_DeletePhrase {
            get {
                return ResourceManager.GetString("ContextMenu_Media_DeletePhrase", resourceCulture);
            }
        }
        
        public static string ContextMenu_MIDITrack_AddMIDIPart_Header {
            get {
                return ResourceManager.GetString("ContextMenu_MIDITrack_AddMIDIPart_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_MSDandWavExport_Header {
            get {
                return ResourceManager.GetString("ContextMenu_MSDandWavExport_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_New_Header {
            get {
                return ResourceManager.GetString("ContextMenu_New_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_NormalizeWave_Header {
            get {
                return ResourceManager.GetString("ContextMenu_NormalizeWave_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Paste_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Paste_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Pencil_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Pencil_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_RenamePart_Header {
            get {
                return ResourceManager.GetString("ContextMenu_RenamePart_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key keeps its exact spelling in both the property name and the key string. As with
        /// every entry, the two must change together with the resource file.
        /// </summary>
        public static string ContextMenu_Repeate_Playback_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Repeate_Playback_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_ResetLyrics_Header {
            get {
                return ResourceManager.GetString("ContextMenu_ResetLyrics_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Scissors_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Scissors_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAll_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAll_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAllControlParameters_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAllControlParameters_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAllMasterVolumes_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAllMasterVolumes_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAllNotes_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAllNotes_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAllTempos_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAllTempos_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAllTimeSigs_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAllTimeSigs_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_StartMarker_Move_Header {
            get {
                return ResourceManager.GetString("ContextMenu_StartMarker_Move_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// CustomizeShortcutsDlg_Title and MainMenu_Settings_CustomizeShortcuts_Header are separate
        /// entries with no link between them.
        /// </summary>
        public static string CustomizeShortcutsDlg_Title {
            get {
                return ResourceManager.GetString("CustomizeShortcutsDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The DownloadContent keys run through DownloadContent_Title. Each read performs a fresh
        /// lookup, so a status string such as _Completed or _Stopped follows the current Culture at
        /// the moment it is read.
        /// </summary>
        public static string DownloadContent_Completed {
            get {
                return ResourceManager.GetString("DownloadContent_Completed", resourceCulture);
            }
        }
        
        public static string DownloadContent_Description {
            get {
                return ResourceManager.GetString("DownloadContent_Description", resourceCulture);
            }
        }
        
        public static string DownloadContent_Stopped {
            get {
                return ResourceManager.GetString("DownloadContent_Stopped", resourceCulture);
            }
        }
        
        public static string DownloadContent_Title {
            get {
                return ResourceManager.GetString("DownloadContent_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The value returned can differ per culture. With Culture null, two threads with different
        /// CurrentUICulture values can receive two different strings from the same read.
        /// </summary>
        public static string File_DefaultName {
            get {
                return ResourceManager.GetString("File_DefaultName", resourceCulture);
            }
        }
        
        /// <summary>
        /// The FileDlg filter keys run through FileDlg_Wave_Filter. The getter does no parsing or
        /// validation and returns each value as stored. If a caller passes the value to a file
        /// dialog Filter property, it must already hold the description and pattern pairs in the
        /// format that property requires, in every culture.
        /// </summary>
        public static string FileDlg_SMF_Filter {
            get {
                return ResourceManager.GetString("FileDlg_SMF_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_SMFVSQX_Filter {
            get {
                return ResourceManager.GetString("FileDlg_SMFVSQX_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_V5Proj_Filter {
            get {
                return ResourceManager.GetString("FileDlg_V5Proj_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_VSQ_Filter {
            get {
                return ResourceManager.GetString("FileDlg_VSQ_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_Wave_Filter {
            get {
                return ResourceManager.GetString("FileDlg_Wave_Filter", resourceCulture);
            }
        }
        
        /// <summary>
        /// InsertLyricsDlg_NumNote_Caption and InsertLyricsDlg_NumNote_Unit are two separate
        /// entries. Each is localized on its own, so their relative word order in a given language
        /// is fixed only by the code that places them.
        /// </summary>
        public static string InsertLyricsDlg_NumNote_Caption {
            get {
                return ResourceManager.GetString("InsertLyricsDlg_NumNote_Caption", resourceCulture);
            }
        }
        
        public static string InsertLyricsDlg_NumNote_Unit {
            get {
                return ResourceManager.GetString("InsertLyricsDlg_NumNote_Unit", resourceCulture);
            }
        }
        
        public static string InsertLyricsDlg_Title {
            get {
                return ResourceManager.GetString("InsertLyricsDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The MainMenu keys run through MainMenu_View_ShowTimeSigTrack_Header. They are grouped by
        /// the second segment: Edit, File, Help, Job, Settings and View. Lookup ignores that
        /// grouping and matches only the full key.
        /// </summary>
        public static string MainMenu_Edit_AddAudioTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_AddAudioTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_AddVocaloidTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_AddVocaloidTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Copy_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Copy_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Cut_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Cut_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Delete_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Delete_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// MainMenu_Edit_Header sorts among its item keys, because the listing follows key order.
        /// Its position carries no meaning for lookup.
        /// </summary>
        public static string MainMenu_Edit_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_JointSelectedParts_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_JointSelectedParts_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Paste_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Paste_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Redo_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Redo_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_SelectAll_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_SelectAll_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Undo_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Undo_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_AppExit_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_AppExit_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// MainMenu_File_AudioMixDown_Header and MainMenu_Job_PartAudioMixDown_Header use "MixDown"
        /// with a capital D, while the AudioMixdownDlg keys use "Mixdown". Lookup is
        /// case-sensitive, so each key keeps its own capitalization.
        /// </summary>
        public static string MainMenu_File_AudioMixDown_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_AudioMixDown_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Export_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Export_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Import_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Import_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_New_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_New_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Open_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Open_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_OpenRecent_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_OpenRecent_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Save_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Save_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_SaveAs_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_SaveAs_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_About_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_About_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_CheckInstallStatus_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_CheckInstallStatus_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// The MainMenu_Help keys run through MainMenu_Help_OpenTutorial_Header. The text returned
        /// here is independent of the String_Open… values near the end of the class, which are
        /// separate entries.
        /// </summary>
        public static string MainMenu_Help_CheckUpdate_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_CheckUpdate_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_DownloadContents_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_DownloadContents_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_OpenManual_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_OpenManual_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_OpenNews_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_OpenNews_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_OpenOfficialSite_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_OpenOfficialSite_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_OpenTutorial_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_OpenTutorial_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// The MainMenu_Job keys run through MainMenu_Job_PartAudioMixDown_Header. The two
        /// LyricInputMode item keys extend MainMenu_Job_LyricInputMode_Header with a further
        /// segment, but each of the three is still a flat, independent key.
        /// </summary>
        public static string MainMenu_Job_AddAudioPartToMediaFiles_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_AddAudioPartToMediaFiles_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_AddVocaloidPartToMediaFiles_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_AddVocaloidPartToMediaFiles_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_ConvertPhoneticSymbols_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_ConvertPhoneticSymbols_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_ImportTempoAndSignature_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_ImportTempoAndSignature_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_InsertLyrics_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_InsertLyrics_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_LyricInputMode_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_LyricInputMode_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_LyricInputMode_Letter_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_LyricInputMode_Letter_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_LyricInputMode_PhoneticSymbol_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_LyricInputMode_PhoneticSymbol_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_NormalizeWave_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_NormalizeWave_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_PartAudioMixDown_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_PartAudioMixDown_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// The MainMenu_Settings and MainMenu_View keys follow the same pattern as the rest. Each
        /// property performs one GetString call on the shared manager, using the shared culture.
        /// </summary>
        public static string MainMenu_Settings_CustomizeShortcuts_Header {
            get {
                return ResourceManager.GetString("MainMenu_Settings_CustomizeShortcuts_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Settings_Header {
            get {
                return ResourceManager.GetString("MainMenu_Settings_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Settings_Preferences_Header {
            get {
                return ResourceManager.GetString("MainMenu_Settings_Preferences_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_CloseLowerZone_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_CloseLowerZone_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ShowMasterTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ShowMasterTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ShowTempoTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ShowTempoTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ShowTimeSigTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ShowTimeSigTrack_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key ends in "Tooltip", while the ToolBar keys end in "ToolTip". Lookup is
        /// case-sensitive, so each spelling must match its own resource entry exactly.
        /// </summary>
        public static string Media_KeySetting_Tooltip {
            get {
                return ResourceManager.GetString("Media_KeySetting_Tooltip", resourceCulture);
            }
        }
        
        public static string Media_PartKey_None {
            get {
                return ResourceManager.GetString("Media_PartKey_None", resourceCulture);
            }
        }
        
        /// <summary>
        /// Properties appear in case-insensitive alphabetical order of their keys:
        /// Media_PartKey_None sorts before MIDIPartPropertyDlg_PartName_Caption, although an
        /// ordinal sort would reverse them. The order has no effect on lookup.
        /// </summary>
        public static string MIDIPartPropertyDlg_PartName_Caption {
            get {
                return ResourceManager.GetString("MIDIPartPropertyDlg_PartName_Caption", resourceCulture);
            }
        }
        
        public static string MIDIPartPropertyDlg_Title {
            get {
                return ResourceManager.GetString("MIDIPartPropertyDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The MsgBox keys run through MsgBox_Wave_TimeStretch_Error. Many follow a
        /// verb_object_Error pattern, such as Add, Delete, Duplicate, Move and Resize paired with
        /// Tempo, TimeSig and so on. Each is a separate entry, and a missing translation for one
        /// falls back on its own along the culture chain.
        /// </summary>
        public static string MsgBox_Activate_Products {
            get {
                return ResourceManager.GetString("MsgBox_Activate_Products", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_AudioPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_AudioPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_AudioTrack_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_AudioTrack_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_ControlParameter_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_ControlParameter_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_MasterVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_MasterVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_MIDIPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_MIDIPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_MIDITrack_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_MIDITrack_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_Note_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_Note_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_Panpot_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_Panpot_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_Tempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_Tempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_TimeSig_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_TimeSig_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_Track_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_Track_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_TrackVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_TrackVolume_Error", resourceCulture);
            }
        }
        
        /// <summary>
        /// MsgBox_App_MultipleStartup, MsgBox_DoubleStart_Error and MsgBox_DoubleStart_Title_Error
        /// are three independent keys. The getter for each returns only its own entry, with no
        /// shared text.
        /// </summary>
        public static string MsgBox_App_MultipleStartup {
            get {
                return ResourceManager.GetString("MsgBox_App_MultipleStartup", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioDevice_DeviceChanged {
            get {
                return ResourceManager.GetString("MsgBox_AudioDevice_DeviceChanged", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioDevice_FailedToSet {
            get {
                return ResourceManager.GetString("MsgBox_AudioDevice_FailedToSet", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioDevice_NotFound {
            get {
                return ResourceManager.GetString("MsgBox_AudioDevice_NotFound", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioEngineInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_AudioEngineInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_FailedMixdown {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_FailedMixdown", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_FailedMixdownMulti {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_FailedMixdownMulti", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_FailedMixdownPart {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_FailedMixdownPart", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three AudioMixdown message keys that begin here are returned as stored. If a caller
        /// inserts a path or file name into one of them with formatting, the localized text must
        /// carry matching placeholders, since no substitution happens in this class.
        /// </summary>
        public static string MsgBox_AudioMixdown_FailedToExportAudioFileThisPlace {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_FailedToExportAudioFileThisPlace", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_TheFileNameContainsInvalidCharacters {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_TheFileNameContainsInvalidCharacters", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_ThePathNameIsTooLong {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_ThePathNameIsTooLong", resourceCulture);
            }
        }
        
        public static string MsgBox_CannotMoreTrack_Error {
            get {
                return ResourceManager.GetString("MsgBox_CannotMoreTrack_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Copy_Error {
            get {
                return ResourceManager.GetString("MsgBox_Copy_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Cut_Error {
            get {
                return ResourceManager.GetString("MsgBox_Cut_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DatabaseManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_DatabaseManagerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_ControlParameter_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_ControlParameter_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_MasterVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_MasterVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_Panpot_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_Panpot_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_Tempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_Tempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_TrackVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_TrackVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DialogsOpened_Info {
            get {
                return ResourceManager.GetString("MsgBox_DialogsOpened_Info", resourceCulture);
            }
        }
        
        /// <summary>
        /// MsgBox_Discard_Confirmation and MsgBox_Save_Confirmation further down are separate
        /// entries. Each follows the current Culture at the moment it is read.
        /// </summary>
        public static string MsgBox_Discard_Confirmation {
            get {
                return ResourceManager.GetString("MsgBox_Discard_Confirmation", resourceCulture);
            }
        }
        
        public static string MsgBox_Divide_AudioPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Divide_AudioPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Divide_MIDIPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Divide_MIDIPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DoubleStart_Error {
            get {
                return ResourceManager.GetString("MsgBox_DoubleStart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DoubleStart_Title_Error {
            get {
                return ResourceManager.GetString("MsgBox_DoubleStart_Title_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DoubleTempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_DoubleTempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DSEManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_DSEManagerInitialization_Error", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Duplicate_* keys from here through MsgBox_Duplicate_TrackVolume_Error pair with the
        /// Add_*, Delete_* and Move_* keys by object name. The pairing exists only in the naming,
        /// and no lookup links them.
        /// </summary>
        public static string MsgBox_Duplicate_AudioPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_AudioPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_MasterVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_MasterVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_MIDIPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_MIDIPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_Panpot_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_Panpot_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_Tempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_Tempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_TimeSig_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_TimeSig_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_Track_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_Track_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_TrackVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_TrackVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Edit_ControlParameter_Error {
            get {
                return ResourceManager.GetString("MsgBox_Edit_ControlParameter_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Edit_Note_Error {
            get {
                return ResourceManager.GetString("MsgBox_Edit_Note_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_HalfTempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_HalfTempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_ImportFile_Load_Error {
            get {
                return ResourceManager.GetString("MsgBox_ImportFile_Load_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_ImportTempoAndBeat {
            get {
                return ResourceManager.GetString("MsgBox_ImportTempoAndBeat", resourceCulture);
            }
        }
        
        public static string MsgBox_Load_WavFile_Error {
            get {
                return ResourceManager.GetString("MsgBox_Load_WavFile_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_LuaControllerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_LuaControllerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_LuaManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_LuaManagerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Media_DeleteInfo {
            get {
                return ResourceManager.GetString("MsgBox_Media_DeleteInfo", resourceCulture);
            }
        }
        
        public static string MsgBox_Media_FailedToDeleteMedia {
            get {
                return ResourceManager.GetString("MsgBox_Media_FailedToDeleteMedia", resourceCulture);
            }
        }
        
        public static string MsgBox_MediaManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_MediaManagerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_AudioPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_AudioPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_MasterVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_MasterVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_MIDIPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_MIDIPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_Panpot_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_Panpot_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_Tempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_Tempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_TimeSig_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_TimeSig_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_Track_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_Track_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_TrackVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_TrackVolume_Error", resourceCulture);
            }
        }
        
        /// <summary>
        /// MsgBox_Name_ContainsSpace, MsgBox_Name_Invalid and MsgBox_Name_Null are three separate
        /// messages. Each getter returns exactly one of them and performs no check on any name
        /// itself.
        /// </summary>
        public static string MsgBox_Name_ContainsSpace {
            get {
                return ResourceManager.GetString("MsgBox_Name_ContainsSpace", resourceCulture);
            }
        }
        
        public static string MsgBox_Name_Invalid {
            get {
                return ResourceManager.GetString("MsgBox_Name_Invalid", resourceCulture);
            }
        }
        
        public static string MsgBox_Name_Null {
            get {
                return ResourceManager.GetString("MsgBox_Name_Null", resourceCulture);
            }
        }
        
        public static string MsgBox_NoTrackSelected {
            get {
                return ResourceManager.GetString("MsgBox_NoTrackSelected", resourceCulture);
            }
        }
        
        public static string MsgBox_Open_Sequence_Error {
            get {
                return ResourceManager.GetString("MsgBox_Open_Sequence_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Paste_Error {
            get {
                return ResourceManager.GetString("MsgBox_Paste_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_PrmChanged_PageMove {
            get {
                return ResourceManager.GetString("MsgBox_PrmChanged_PageMove", resourceCulture);
            }
        }
        
        public static string MsgBox_Resize_AudioPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Resize_AudioPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Resize_MIDIPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Resize_MIDIPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Resize_Part_Error {
            get {
                return ResourceManager.GetString("MsgBox_Resize_Part_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_RobotVoice_RobotVoicesNull {
            get {
                return ResourceManager.GetString("MsgBox_RobotVoice_RobotVoicesNull", resourceCulture);
            }
        }
        
        public static string MsgBox_Save_Confirmation {
            get {
                return ResourceManager.GetString("MsgBox_Save_Confirmation", resourceCulture);
            }
        }
        
        public static string MsgBox_Save_Media_Error {
            get {
                return ResourceManager.GetString("MsgBox_Save_Media_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Save_Sequence_Error {
            get {
                return ResourceManager.GetString("MsgBox_Save_Sequence_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Save_Style_Error {
            get {
                return ResourceManager.GetString("MsgBox_Save_Style_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Set_LoopRange_Error {
            get {
                return ResourceManager.GetString("MsgBox_Set_LoopRange_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_SingingSkill_DefaultSingingSkillNull {
            get {
                return ResourceManager.GetString("MsgBox_SingingSkill_DefaultSingingSkillNull", resourceCulture);
            }
        }
        
        public static string MsgBox_StyleManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_StyleManagerInitialization_Error", resourceCulture);
            }
        }
        
        /// <summary>
        /// Whatever limit this warning describes is not stored in this class. The getter returns
        /// only the text, so any number a caller shows with it comes from elsewhere.
        /// </summary>
        public static string MsgBox_Track_Count_Limit_Warning {
            get {
                return ResourceManager.GetString("MsgBox_Track_Count_Limit_Warning", resourceCulture);
            }
        }
        
        public static string MsgBox_VSMInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_VSMInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Wave_PitchShift_Error {
            get {
                return ResourceManager.GetString("MsgBox_Wave_PitchShift_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Wave_Reverse_Error {
            get {
                return ResourceManager.GetString("MsgBox_Wave_Reverse_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Wave_TimeStretch_Error {
            get {
                return ResourceManager.GetString("MsgBox_Wave_TimeStretch_Error", resourceCulture);
            }
        }
        
        /// <summary>
        /// NotFoundAudioFilesDlg_Msg and NotFoundAudioFilesDlg_Title are independent entries, each
        /// looked up with the shared culture on every read.
        /// </summary>
        public static string NotFoundAudioFilesDlg_Msg {
            get {
                return ResourceManager.GetString("NotFoundAudioFilesDlg_Msg", resourceCulture);
            }
        }
        
        public static string NotFoundAudioFilesDlg_Title {
            get {
                return ResourceManager.GetString("NotFoundAudioFilesDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The PreferencesDlg_Audio keys run through PreferencesDlg_Audio_Tab_Header. Several come
        /// in _Caption and _ConnectingTo… variants for the same setting. Each variant is its own
        /// key, and the getters do not choose between them; any choice is made by whichever caller
        /// reads one or the other.
        /// </summary>
        public static string PreferencesDlg_Audio_AudioDevice_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_AudioDevice_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_AudioDevice_ConnectingToReWire {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_AudioDevice_ConnectingToReWire", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_Bit_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_Bit_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_BufferSize_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_BufferSize_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_BufferSize_ConnectingToReWire {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_BufferSize_ConnectingToReWire", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_Button_DevicePanel {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_Button_DevicePanel", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_MIDIDevice_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_MIDIDevice_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_SamplingRate_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_SamplingRate_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_StereoOutL_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_StereoOutL_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_StereoOutL_ConnectingToReWire {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_StereoOutL_ConnectingToReWire", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_StereoOutR_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_StereoOutR_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_StereoOutR_ConnectingToReWire {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_StereoOutR_ConnectingToReWire", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_Tab_Header {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_Tab_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// The PreferencesDlg_Setting keys run through PreferencesDlg_Setting_Tab_Header. The tab
        /// header key shares the prefix with its item keys, but lookup matches whole names only.
        /// </summary>
        public static string PreferencesDlg_Setting_APIServerTimeOut_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Setting_APIServerTimeOut_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key keeps this exact spelling in both the property name and the key string. The
        /// resource entry must use the identical spelling.
        /// </summary>
        public static string PreferencesDlg_Setting_ContensUpdates_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Setting_ContensUpdates_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Setting_DefaultVoice_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Setting_DefaultVoice_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Setting_EditorUpdates_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Setting_EditorUpdates_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Setting_ReturntoStart_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Setting_ReturntoStart_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Setting_SoundPreview_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Setting_SoundPreview_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Setting_Tab_Header {
            get {
                return ResourceManager.GetString("PreferencesDlg_Setting_Tab_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every string here, this message is resolved at read time. If Culture is changed
        /// just before the message is read, the message appears in the new culture, while texts
        /// already read remain in the old one.
        /// </summary>
        public static string PreferencesDlg_SettingsChangedMsg {
            get {
                return ResourceManager.GetString("PreferencesDlg_SettingsChangedMsg", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Title {
            get {
                return ResourceManager.GetString("PreferencesDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The labels naming each language are themselves localized. With Culture set to Japanese,
        /// PreferencesDlg_View_CultureKind_USEnglish returns the Japanese resource's text for that
        /// key, and the neutral text when no such entry exists.
        /// </summary>
        public static string PreferencesDlg_View_CultureKind_Japanese {
            get {
                return ResourceManager.GetString("PreferencesDlg_View_CultureKind_Japanese", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_View_CultureKind_USEnglish {
            get {
                return ResourceManager.GetString("PreferencesDlg_View_CultureKind_USEnglish", resourceCulture);
            }
        }
        
        /// <summary>
        /// PreferencesDlg_View_DefaultTrackColor_Audio_Caption and
        /// PreferencesDlg_View_DefaultTrackColor_MIDI_Caption are two captions only. No color
        /// values are stored or returned by this class.
        /// </summary>
        public static string PreferencesDlg_View_DefaultTrackColor_Audio_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_View_DefaultTrackColor_Audio_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_View_DefaultTrackColor_MIDI_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_View_DefaultTrackColor_MIDI_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_View_MeasureOffset_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_View_MeasureOffset_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_View_Tab_Header {
            get {
                return ResourceManager.GetString("PreferencesDlg_View_Tab_Header", resourceCulture);
            }
        }
        
        /// <summary>
        /// The String_Open… keys run through String_OpenTutorialURL. Their values are resolved per
        /// culture like any other text, so each language's resources can hold a different value.
        /// The getter returns the string without checking its form.
        /// </summary>
        public static string String_OpenManualURL {
            get {
                return ResourceManager.GetString("String_OpenManualURL", resourceCulture);
            }
        }
        
        public static string String_OpenOfficialSiteURL {
            get {
                return ResourceManager.GetString("String_OpenOfficialSiteURL", resourceCulture);
            }
        }
        
        public static string String_OpenTutorialURL {
            get {
                return ResourceManager.GetString("String_OpenTutorialURL", resourceCulture);
            }
        }
        
        /// <summary>
        /// The StyleSaveAsDlg keys run through StyleSaveAsDlg_UserStyleOverwriteInfo. The
        /// AddNewTagDlg and Button_AddNew… entries here are separate from the AddPartToMediaDlg
        /// keys with the same endings near the top of the class.
        /// </summary>
        public static string StyleSaveAsDlg_AddNewTagDlg_TagName {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_AddNewTagDlg_TagName", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_AddNewTagDlg_Title {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_AddNewTagDlg_Title", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_Button_AddNewColor {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_Button_AddNewColor", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_Button_AddNewGenre {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_Button_AddNewGenre", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_Button_AddNewType {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_Button_AddNewType", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_NewStylePresetName {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_NewStylePresetName", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_SavedStylePreset {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_SavedStylePreset", resourceCulture);
            }
        }
        
        /// <summary>
        /// StyleSaveAsDlg_StyleIsNotSelected and StyleSaveAsDlg_SystemStyleCannotOverwrite are
        /// message texts only. Any condition under which they are shown is decided by the callers,
        /// not here.
        /// </summary>
        public static string StyleSaveAsDlg_StyleIsNotSelected {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_StyleIsNotSelected", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_SystemStyleCannotOverwrite {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_SystemStyleCannotOverwrite", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_Title {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_Title", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_UserStyleOverwriteInfo {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_UserStyleOverwriteInfo", resourceCulture);
            }
        }
        
        /// <summary>
        /// The StyleSearch keys form their own prefix group of two entries. They are unrelated to
        /// the StyleSaveAsDlg keys apart from the shared leading word.
        /// </summary>
        public static string StyleSearch_ContextMenu_DeleteUserStylePreset {
            get {
                return ResourceManager.GetString("StyleSearch_ContextMenu_DeleteUserStylePreset", resourceCulture);
            }
        }
        
        public static string StyleSearch_MsgBox_DeleteInfo {
            get {
                return ResourceManager.GetString("StyleSearch_MsgBox_DeleteInfo", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ToolBar keys run through ToolBar_Stop_ToolTip. ToolBar_Arrow_ToolTip,
        /// ToolBar_Pencil_ToolTip and ToolBar_Scissors_ToolTip are separate from the ContextMenu
        /// entries with the same tool names, so the two sets can hold different wording.
        /// </summary>
        public static string ToolBar_Arrow_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Arrow_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_AttackReleaseEffect_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_AttackReleaseEffect_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_AutoScroll_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_AutoScroll_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Breath_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Breath_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Emotion_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Emotion_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Media_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Media_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Metronome_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Metronome_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Mixer_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Mixer_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Pencil_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Pencil_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Play_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Play_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Quantize_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Quantize_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Record_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Record_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Repeat_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Repeat_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Scissors_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Scissors_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Stop_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Stop_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        /// The VerifyLicense keys run through VerifyLicense_VoiceNotAuthorized. These getters
        /// return only message text, and no licence state is read or stored in this class.
        /// </summary>
        public static string VerifyLicense_EditorNotAuthorized {
            get {
                return ResourceManager.GetString("VerifyLicense_EditorNotAuthorized", resourceCulture);
            }
        }
        
        public static string VerifyLicense_EditorTrial {
            get {
                return ResourceManager.GetString("VerifyLicense_EditorTrial", resourceCulture);
            }
        }
        
        public static string VerifyLicense_EnterSerialNumber {
            get {
                return ResourceManager.GetString("VerifyLicense_EnterSerialNumber", resourceCulture);
            }
        }
        
        public static string VerifyLicense_FailedLaunchAuthorizer {
            get {
                return ResourceManager.GetString("VerifyLicense_FailedLaunchAuthorizer", resourceCulture);
            }
        }
        
        public static string VerifyLicense_NoVoice {
            get {
                return ResourceManager.GetString("VerifyLicense_NoVoice", resourceCulture);
            }
        }
        
        /// <summary>
        /// If this text is combined with a count or duration by a caller, the position of that
        /// value in each language depends on the localized string. The getter performs no
        /// substitution.
        /// </summary>
        public static string VerifyLicense_Remaining {
            get {
                return ResourceManager.GetString("VerifyLicense_Remaining", resourceCulture);
            }
        }
        
        public static string VerifyLicense_VoiceNotAuthorized {
            get {
                return ResourceManager.GetString("VerifyLicense_VoiceNotAuthorized", resourceCulture);
            }
        }
        
        /// <summary>
        /// The VoiceChangedDlg keys run through VoiceChangedDlg_Title. VoiceChangedDlg_Msg1 and
        /// VoiceChangedDlg_Msg2 are independent entries, so each can be translated and updated
        /// separately.
        /// </summary>
        public static string VoiceChangedDlg_ListTitle_NewVoice {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_ListTitle_NewVoice", resourceCulture);
            }
        }
        
        public static string VoiceChangedDlg_ListTitle_OriginalVoice {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_ListTitle_OriginalVoice", resourceCulture);
            }
        }
        
        public static string VoiceChangedDlg_Msg1 {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_Msg1", resourceCulture);
            }
        }
        
        public static string VoiceChangedDlg_Msg2 {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_Msg2", resourceCulture);
            }
        }
        
        public static string VoiceChangedDlg_Title {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The VSGFailReason keys run through VSGFailReason_Server, with one entry each for API,
        /// Network, Other and Server. The getters only return text, so mapping any failure to one
        /// of them happens in calling code.
        /// </summary>
        public static string VSGFailReason_API {
            get {
                return ResourceManager.GetString("VSGFailReason_API", resourceCulture);
            }
        }
        
        public static string VSGFailReason_Network {
            get {
                return ResourceManager.GetString("VSGFailReason_Network", resourceCulture);
            }
        }
        
        public static string VSGFailReason_Other {
            get {
                return ResourceManager.GetString("VSGFailReason_Other", resourceCulture);
            }
        }
        
        public static string VSGFailReason_Server {
            get {
                return ResourceManager.GetString("VSGFailReason_Server", resourceCulture);
            }
        }
        
        /// <summary>
        /// The last property follows the same path as every other: the first read builds the
        /// manager if needed, then GetString looks up "Window_Title" under resourceCulture. It
        /// returns null only when no culture along the fallback chain holds the key.
        /// </summary>
        public static string Window_Title {
            get {
                return ResourceManager.GetString("Window_Title", resourceCulture);
            }
        }
    }
}
