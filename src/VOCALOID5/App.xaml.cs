/*
 * Boots the editor's native modules in a fixed order and keeps them in static properties that the
 * rest of the program reads. CreateAndLoadResource builds or reuses the single Application and
 * sets the audio player. InitializeModule then creates the database manager, builds the component
 * lists from the registry and the voice banks, may revalidate serials online and rebuild, checks
 * licenses, and creates the DSE, sequence, style, media and Lua managers. InitEngine later adds
 * the effect and audio engines, and TerminateVST releases everything roughly in reverse order.
 * Splash messages are pumped through DoEvents so the window repaints during each long synchronous
 * step.
 */
using MetroRadiance.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Ralleria.VOCALOID.VCSLib;
using Ralleria.VOCALOID.VOCALOID5.VST;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Management;
using Ralleria.VOCALOID.VOCALOID5.VSGKit;
using Microsoft.Win32;
using System.IO.Compression;

namespace Ralleria.VOCALOID.VOCALOID5
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public class App : Application
	{
		#region Singleton
		/// <summary>
		/// Created with the VST lock key only in CreateAndLoadResource; an App built any other way
		/// keeps it null, and TryLock, Unlock and IsLocked then treat it as not locked.
		/// </summary>
		private SingletonLock _appLock;
		#endregion

		#region 公開変数
		/// <summary>
		/// VOCALOIDシーケンス
		/// <see cref="VocSequence"/>
		/// </summary>
		public VocSequence vocSequence;

		/// <summary>
		/// VSMのシーケンスを保持するラッパーメソッド
		/// </summary>
		public VSM.WIVSMSequence Sequence
		{
			get
			{
				// Null when no sequence is loaded, through the null-conditional access.
				return this.vocSequence?.sequence;
			}
		}
		#endregion

		#region 初期化あれこれ
		/// <summary>
		/// 唯一のApp
		/// </summary>
		/// <returns></returns>
		public static App Shared()
		{
			// Also yields null when the current Application is not this type, since the as-cast
			// gives null.
			if (Application.Current != null)
			{
				return Application.Current as App;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Process-wide flag with its own lock object, so single reads and writes from different
		/// threads see a consistent value; a read followed by a write is not made atomic by this.
		/// </summary>
		public static bool ContentRenderDone
		{
			get
			{
				lock (_contentRenderDoneLock)
				{
					return _contentRenderDone;
				}
			}
			set
			{
				lock (_contentRenderDoneLock)
				{
					_contentRenderDone = value;
				}
			}
		}
		/// <summary>
		/// Same pattern as ContentRenderDone, with a separate lock so the two flags never block
		/// each other.
		/// </summary>
		public static bool RunningCommand
		{
			get
			{
				lock (_runningCommandLock)
				{
					return _runningCommand;
				}
			}
			set
			{
				lock (_runningCommandLock)
				{
					_runningCommand = value;
				}
			}
		}

		/// <summary>
		/// 他のUI処理を実行してから帰ってくるように、現在のメッセージループ停止後の実行イベントを挿入します。
		/// </summary>
		public static void DoEvents()
		{
			// A nested frame is pushed and a Background-priority callback is queued to end it;
			// Background runs after input and render work, so PushFrame returns only after those
			// pending messages are handled, letting the splash text repaint.
			DispatcherFrame frame = new DispatcherFrame();
			DispatcherOperationCallback callback = (e) => { ((DispatcherFrame)e).Continue = false; return null; };
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, callback, frame);
			Dispatcher.PushFrame(frame);
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public App()
		{
			// Hooked in the constructor so exceptions left unhandled on any thread of the app
			// domain reach the handler, not only those on the dispatcher.
			AppDomain.CurrentDomain.UnhandledException += this.OnApplicationCurrentDomainUnhandledException;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			// Overriding the default metadata on DependencyObject turns input methods off for
			// every element unless a control sets IsInputMethodEnabled itself.
			InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(false));
		}

		/// <summary>
		/// Only informs the user through a modal box owned by MainWindow; nothing is saved or
		/// released here.
		/// </summary>
		private void OnApplicationCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			// The exception may come from another thread; the window is reached on its own.
			this.Dispatcher.Invoke(() => MessageBox.Show(
				this.MainWindow,
				"An unexpected error has occurred. VOCALOID5 Editor will close.",
				"UnhandledException",
				MessageBoxButton.OK,
				MessageBoxImage.Error));
		}

		/// <summary>
		/// 各モジュールを初期化します。
		/// </summary>
		/// <param name="splash"></param>
		/// <returns></returns>
		public ModuleResult InitializeModule(SplashWindow splash)
		{
			// Every step reports progress through the splash window, so without one startup fails
			// before any module is created.
			if (splash == null)
			{
				return ModuleResult.Fail;
			}

			VSGMain.Initialize();

			// Defaults to true so the later contents check can still run when the launch-time
			// update check is turned off; only a false result from executeAppVersionCheck
			// suppresses it.
			bool appVersionCheckResult = true;

			if (VSGMain.readAppVersionCheckOnLaunching())
			{
				// Check for software update.
				splash.Message = "Checking for software update ...";
				DoEvents();
				var appVersionManager = new VSGAppVersionManager();
				// The preference read and write methods are passed as delegates, so the manager
				// can both read and change the launch-check setting.
				appVersionManager.appVersionCheckOnLaunchingFromPreference = VSGMain.readAppVersionCheckOnLaunching;
				appVersionManager.writeAppVersionCheckOnLaunchingToPreference = VSGMain.writeAppVersionCheckOnLaunching;
				var lang = GetVCSLangFromCurrentCulture();
				appVersionCheckResult = appVersionManager.executeAppVersionCheck(VSGAppVersionManager.CheckType.launch, splash, lang);
			}

			// VDM
			splash.Message = "Initializing modules (VDM) ...";
			DoEvents();

			// Used by both database manager creations: a missing voice bank gets the no-voice
			// message, any other error gets the generic initialization message.
			Action<VDM.VDMError> notifyDatabaseErrorToUser = (error) => {
				if (error == VDM.VDMError.VoiceBankNotFound) { MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.VerifyLicense_NoVoice); }
				else { MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_DatabaseManagerInitialization_Error); }
			};

			VDM.VDMError err1 = VDM.VDMError.Unknown;
			// err1 starts as Unknown, so startup fails unless the call sets None; a null manager
			// or any other error aborts startup.
			DatabaseManager = VDM.DatabaseManagerIF.CreateDatabaseManager("voc5", ref err1);
			if (DatabaseManager == null || err1 != VDM.VDMError.None)
			{
				notifyDatabaseErrorToUser(err1);
				return ModuleResult.Fail;
			}

			// Components, DRPs and DictComponent read voice banks from the current
			// DatabaseManager, so they are built only after it exists.
			CreateComponents();

			// Validation
			if (ValidateAuthorization())
			{
				// 購入ステータスのキャッシュが更新された場合はDatabaseManagerを更新
				DatabaseManager.Dispose();

				// ValidateAuthorization returns true only after it deletes at least one per-user
				// component entry; the manager is then recreated so voice-bank licenses reflect
				// the removal, and the component lists are rebuilt from the new one.
				err1 = VDM.VDMError.Unknown;
				DatabaseManager = VDM.DatabaseManagerIF.CreateDatabaseManager("voc5", ref err1);
				if (DatabaseManager == null || err1 != VDM.VDMError.None)
				{
					notifyDatabaseErrorToUser(err1);
					return ModuleResult.Fail;
				}

				CreateComponents();
			}

			// DSE
			splash.Message = "Initializing modules (DSE) ...";
			DoEvents();

			// The DSE manager is built on the database manager, which TerminateModule therefore
			// disposes after DSE.
			DSE.DSEManager dseManager = DSE.DSEManagerIF.CreateManager(DatabaseManager);
			if (dseManager == null)
			{
				MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_DSEManagerInitialization_Error);
				return ModuleResult.Fail;
			}
			DSEManager = dseManager;

			// Requires a DVQM database whose component ID equals LicenseVoc4ComponentID and whose
			// ID is not negative; the search stops at the first database with that component ID,
			// so a negative ID there fails even if a later database would pass.
			if (!new Func<bool>(() =>
			{
				for (ulong j = 0; j < DatabaseManager.NumDvqmDBs; j++)
				{
					VDM.DvqmDB dvqmDB = DatabaseManager.GetDvqmDBByIndex(j);
					if (dvqmDB != null)
					{
						if (LicenseVoc4ComponentID == dvqmDB.CompID)
						{
							if (0 <= dvqmDB.ID)
							{
								return true;
							}
							else
							{
								return false;
							}
						}
					}
				}
				return false;
			}).Invoke())
			{
				MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_DSEManagerInitialization_Error);
				return ModuleResult.Fail;
			}

			// Stays Undefined when no application license carries the vocal application component
			// ID, which the switch below treats as not authorized.
			DSE.LicenseResult vocalApplicationLicenseResult = DSE.LicenseResult.Undefined;
			// Set by any voice license, authorized or not.
			bool hasVoicebanksApp = false;
			var unauthorizedVoiceLicenses = new System.Collections.Generic.List<DSE.License>();
			foreach (DSE.License license in DSEManager.GetLicenses())
			{
				switch (license.CompType)
				{
					case DSE.License.Type.Application:
						string vocalApplicationID = LicenseVocalApplicationComponentID;
						if (license.CompID == vocalApplicationID)
						{
							vocalApplicationLicenseResult = license.Result;
						}
						break;

					case DSE.License.Type.Voice:
						hasVoicebanksApp = true;
						// A voice counts as unauthorized when its result is neither ValidExpiryKey
						// nor NoError and its major version is 5 or higher; voices of older major
						// versions are never listed.
						var unauthedResults = new[]{
								DSE.LicenseResult.ValidExpiryKey,
								DSE.LicenseResult.NoError
						};
						if (!unauthedResults.Contains(license.Result) && 5 <= license.CompVersion.Major)
							unauthorizedVoiceLicenses.Add(license);
						break;
				}
			}
			// Starts the authorizer from the Program Files folder; a launch failure only shows an
			// error, and every caller still returns AuthorizationFail.
			Action showAuthorizer = () =>
			{
				var pi = new ProcessStartInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\VOCALOID5\\Authorizer\\VOCALOID Authorizer.exe");
				try
				{
					Process.Start(pi);
				}
				catch
				{
					string s = Ralleria.VOCALOID.VOCALOID5.Properties.Resources.VerifyLicense_FailedLaunchAuthorizer;
					MessageBoxDeliverer.GeneralError(splash, s);
				}
			};

			// NoError, ValidExpiryKey and Trial continue startup; any other result, including
			// Undefined, shows the not-authorized error, opens the authorizer and fails.
			switch (vocalApplicationLicenseResult)
			{
				case DSE.LicenseResult.NoError:
				case DSE.LicenseResult.ValidExpiryKey:
				case DSE.LicenseResult.Trial:
					// For a trial, Yes opens the authorizer and stops startup; No continues in
					// trial mode.
					if (vocalApplicationLicenseResult == DSE.LicenseResult.Trial)
					{
						string trialMessage = Ralleria.VOCALOID.VOCALOID5.Properties.Resources.VerifyLicense_EditorTrial;
						if (MessageBoxDeliverer.GeneralYesNoQuestion(splash, trialMessage) == MessageBoxResult.Yes)
						{
							showAuthorizer();
							return ModuleResult.AuthorizationFail;
						}
					}

					// With no voice license at all startup fails, while unauthorized voices only
					// prompt and answering No continues with the authorized rest.
					if (!hasVoicebanksApp)
					{
						string s = Ralleria.VOCALOID.VOCALOID5.Properties.Resources.VerifyLicense_NoVoice;
						MessageBoxDeliverer.GeneralError(splash, s);
						return ModuleResult.AuthorizationFail;
					}
					else if (0 < unauthorizedVoiceLicenses.Count)
					{
						string message = Ralleria.VOCALOID.VOCALOID5.Properties.Resources.VerifyLicense_VoiceNotAuthorized;
						message += "\n\n";
						for (int i = 0; i < unauthorizedVoiceLicenses.Count; i++)
						{
							// At most five names are listed, then one summary line gives the
							// remaining count; with 8 unauthorized voices, five names are shown
							// and the format receives 8 - 5 = 3.
							if (5 <= i)
							{
								string format = Ralleria.VOCALOID.VOCALOID5.Properties.Resources.VerifyLicense_Remaining;
								message += string.Format(format, unauthorizedVoiceLicenses.Count - i);
								message += "\n";
								break;
							}
							else
							{
								message += "- " + unauthorizedVoiceLicenses[i].CompName + "\n";
							}
						}
						message += "\n" + Ralleria.VOCALOID.VOCALOID5.Properties.Resources.VerifyLicense_EnterSerialNumber;
						if (MessageBoxDeliverer.GeneralYesNoQuestion(splash, message) == MessageBoxResult.Yes)
						{
							showAuthorizer();
							return ModuleResult.AuthorizationFail;
						}
					}

					// VSM
					splash.Message = "Initializing modules (VSM) ...";
					DoEvents();

					VSM.WIVSMSequenceManager seqManager = VSM.WVSMModuleIF.CreateManager("voc5");
					if (seqManager == null)
					{
						MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_VSMInitialization_Error);
						return ModuleResult.Fail;
					}
					// The sequence manager gets the already created database and DSE managers
					// before it is published in SequenceManager.
					seqManager.SetDatabaseManager(DatabaseManager);
					seqManager.SetDSEManager(DSEManager);
					SequenceManager = seqManager;

					// VSG
					splash.Message = "Initializing modules (VSStyle) ...";
					DoEvents();

					// The user preset folder is created if absent, since the style manager
					// receives both the system and the user preset paths.
					if (!System.IO.Directory.Exists(FolderLocation.PathUserStylePreset))
					{
						System.IO.Directory.CreateDirectory(FolderLocation.PathUserStylePreset);
					}

					VSStyle.VSStyleError serr1 = VSStyle.VSStyleError.None;
					VSStyle.StyleManager styleManager = VSStyle.StyleManagerIF.CreateStyleManager("voc5", FolderLocation.PathSystemStylePreset, FolderLocation.PathUserStylePreset, out serr1);
					if (styleManager == null || serr1 != VSStyle.VSStyleError.None)
					{
						MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_StyleManagerInitialization_Error);
						return ModuleResult.Fail;
					}
					StyleManager = styleManager;

					// VMM
					splash.Message = "Initializing modules (VMM) ...";
					DoEvents();

					if (!System.IO.Directory.Exists(FolderLocation.PathUserMedia))
					{
						System.IO.Directory.CreateDirectory(FolderLocation.PathUserMedia);
					}

					VMM.VMMError merr1 = VMM.VMMError.Unknown;
					VMM.MediaManager mediaManager = VMM.MediaManagerIF.CreateMediaManager("voc5",
						FolderLocation.PathSystemMedia, FolderLocation.PathUserMedia, ref merr1);
					// As with the database manager, merr1 starts as Unknown, so any result other
					// than an explicit None fails startup.
					if (mediaManager == null || merr1 != VMM.VMMError.None)
					{
						MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_MediaManagerInitialization_Error);
						return ModuleResult.Fail;
					}
					MediaManager = mediaManager;

					// VLC
					if (!InitializeLuaController())
					{
						// Covers both failing to open vlc.dll and failing to create the
						// controller.
						MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_LuaControllerInitialization_Error);
						return ModuleResult.Fail;
					}

					// Lua Manager
					try
					{
						// The constructor may throw ApplicationException, reported as a Lua
						// manager failure; afterwards startup also requires default singing skill
						// files and robot voice Lua files.
						LuaManager = new LuaManager();
					}
					catch (ApplicationException e)
					{
						MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_LuaManagerInitialization_Error);
						return ModuleResult.Fail;
					}

					if (LuaManager == null)
					{
						MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_LuaManagerInitialization_Error);
						return ModuleResult.Fail;
					}
					else if (!LuaManager.HasDefaultSingingSkillFiles())
					{
						MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_SingingSkill_DefaultSingingSkillNull);
						return ModuleResult.Fail;
					}
					else if (!LuaManager.HasRobotVoiceLuaFiles())
					{
						MessageBoxDeliverer.GeneralError(splash, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_RobotVoice_RobotVoicesNull);
						return ModuleResult.Fail;
					}

					// Check for contents update.
					if (VSGMain.readContentCheckOnLaunching() && appVersionCheckResult
						&& 0 < DRPs.Count)
					{
						// Runs only when the preference allows it, the update check did not return
						// false and at least one licensed DRP exists; a non-null returned list
						// replaces the stored contents list and is saved.
						splash.Message = "Checking for contents update ...";
						DoEvents();
						var contentsList = UserFileContents.shared().contentsList;
						var lang = GetVCSLangFromCurrentCulture();
						var contentsManager = new VSGContentsManager(contentsList, lang, DeviceID, DictComponent);
						contentsManager.executeContentsCheck(VSGContentsManager.CheckType.launch, DRPs, splash, (needResetup, list) => {
							if (list != null)
							{
								UserFileContents.shared().contentsList = list;
								UserFileContents.shared().save();
							}
						});
					}

					// load all style files.
					{
						splash.Message = "Loading style files ...";
						DoEvents();
						// System styles are read first, then user styles, through LoadStyle.
						var result = LoadStyle();
					}

					// load all clip files.
					{
						splash.Message = "Loading phrase files ...";
						DoEvents();

						var loadAllResult = (MediaManager?.ReadAllClipFiles() != VMM.VMMError.None);
					}

					DoEvents();

					// Success comes only from the NoError, ValidExpiryKey or Trial branch after
					// every module was created.
					return ModuleResult.Success;

				default:
					string s1 = Ralleria.VOCALOID.VOCALOID5.Properties.Resources.VerifyLicense_EditorNotAuthorized;
					MessageBoxDeliverer.GeneralError(splash, s1);
					showAuthorizer();
					return ModuleResult.AuthorizationFail;
			}
		}

		public bool LoadStyle()
		{
			var error = VSStyle.VSStyleError.None;
			// The user read runs even when the system read fails, so user styles still load; the
			// result is true only when both report None.
			error = StyleManager.ReadSystemStyles();
			var error2 = StyleManager.ReadUserStyles();
			return (error == VSStyle.VSStyleError.None && error2 == VSStyle.VSStyleError.None);
		}

		private void UpgradeAppSettings()
		{
			// While the saved flag is false, Upgrade pulls values from the previous settings
			// version; setting and saving the flag makes later starts skip this.
			if (!Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_Upgraded)
			{
				Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Upgrade();
				Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_Upgraded = true;
				Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Save();
			}
		}

		private void SetupAppLanguage()
		{
			// Accepts only culture names carried by the ItemName attributes of CultureKindEnum.
			Func<string, bool> isValidCultureName = (name) => {
				var valids = Enum.GetValues(typeof(CultureKindEnum));
				foreach (CultureKindEnum ckv in valids)
				{
					if (ckv.GetItemName() == name)
					{
						return true;
					}
				}
				return false;
			};

			// Any other UI culture, such as de-DE or plain ja, falls back to en-US; both the
			// current culture and the UI culture then use the chosen name.
			var cultureName = CultureInfo.CurrentUICulture.Name;
			if (!isValidCultureName(cultureName))
			{
				cultureName = CultureKindEnum.USEnglish.GetItemName();
			}
			CultureInfo.CurrentCulture = new CultureInfo(cultureName);
			CultureInfo.CurrentUICulture = new CultureInfo(cultureName);
		}

		public static void SetupDpiScaleFactor(Point scaleFactor)
		{
			// Kept static so code without a visual can scale by it; stays 1,1 until set.
			DpiScaleFactor = scaleFactor;
		}

		/// <summary>
		/// Sends licensed components to the validation API grouped by serial number and deletes the
		/// per-user registry entries of components reported invalid. Returns true only when at
		/// least one entry was deleted; with no serials, a failed request or nothing to delete it
		/// returns false and leaves the registry untouched.
		/// </summary>
		private bool ValidateAuthorization()
		{
			// Get component info list from the registry.
			var validationParam = new Func<VCSValidationParam>(() => {
				// serial number --> component ID list

				// 1つのシリアル番号に対応した、コンポーネントID列
				var dict =
				new Dictionary<string, List<string>>();
				foreach (var component in Components)
				{
					// Skips components below major version 5, without an ID, or without a real
					// serial; "default" is the placeholder CreateComponents sets when no per-user
					// serial exists.
					if (component.Version.Major < 5 || string.IsNullOrEmpty(component.SerialNumber) || component.SerialNumber == "default" ||
						string.IsNullOrEmpty(component.ID))
					{
						continue;
					}

					// Components sharing a serial are grouped, so two voices with one serial give
					// one entry with two IDs.
					if (false == dict.ContainsKey(component.SerialNumber))
					{
						dict.Add(component.SerialNumber, new List<string>());
					}

					dict[component.SerialNumber].Add(component.ID);
				}

				// as many as sn

				// シリアル番号の数だけ、単位パラメータを入れて渡す＋装置識別番号メンバ
				// コンポーネントIDはProductのほうに書く
				var products = new List<VCSValidationParamProduct>();
				foreach (var kv in dict)
				{
					// One product per serial number, each carrying the same DeviceID and detail
					// set to false.
					var product = new VCSValidationParamProduct();
					product.serialCode = kv.Key;
					product.componentIDs = kv.Value;
					product.macAddress = DeviceID;
					product.detail = false;
					products.Add(product);
				}
				var param = new VCSValidationParam(products);
				return param;
			}).Invoke();

			// 1つもシリアルが無い場合は、何もしない
			if (validationParam.products.Count <= 0)
			{
				// No qualifying serial means no request is sent.
				return false;
			}

			// Launch the web API to validate serial number and component ID list.
			var res = VCSActivationAPI.shared().sendValidateRequest(validationParam);
			// A failed request or an incomplete response keeps every registry entry.
			if (res.isSuccess == false)
			{
				return false;
			}
			if (res.response == null)
			{
				return false;
			}
			if (res.response.products == null)
			{
				return false;
			}

			// Delete serial number and component ID from the registry if needed.
			var deleteIDList = new List<string>();
			foreach (var product in res.response.products)
			{
				// Every result with validity false adds its component ID; a repeated ID is deleted
				// once, and the second attempt throws and is ignored.
				foreach (var result in product.results)
				{
					if (result.validity == false)
					{
						deleteIDList.Add(result.componentID);
					}
				}
			}

			if (deleteIDList.Count <= 0)
			{
				return false;
			}
			var dirty = false;
			// Opens the per-user components key writable; subkeys are named by component ID, the
			// same layout CreateComponents reads from.
			using (RegistryKey regkey = Registry.CurrentUser.OpenSubKey(
				"Software\\VOCALOID5\\Components", true))
			{
				if (regkey == null)
				{
					return false;
				}
				foreach (string keyName in deleteIDList)
				{
					try
					{
						// With throwOnMissingSubKey true, a missing or undeletable subkey throws
						// and is skipped without marking dirty.
						regkey.DeleteSubKeyTree(keyName, true);
						if (!dirty)
						{
							dirty = true;
						}
					}
					catch
					{
					}
				}
				regkey.Close();
			}
			return dirty;
		}

		/// <summary>
		/// Opens vlc.dll from the assembly folder through a new LuaControllerIF, then creates the
		/// controller; an open that throws or returns false, or a null controller, gives false.
		/// </summary>
		private bool InitializeLuaController()
		{
			LuaControllerIF = new VLC.LuaControllerIF();
			if (LuaControllerIF == null)
			{
				return false;
			}

			try
			{
				string luaVMLibPath = (Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "vlc.dll"));
				if (!LuaControllerIF.Open(luaVMLibPath))
				{
					// Turning a false Open into an exception lets the single catch handle both
					// failure forms.
					throw new ApplicationException();
				}
			}
			catch
			{
				return false;
			}

			LuaController = LuaControllerIF.CreateController("voc5");
			if (LuaController == null)
			{
				return false;
			}

			return true;
		}

		private void InitAudioEngine(Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode connectMode, Window window)
		{
			AudioEngine = new AudioEngine(connectMode, window);
		}

		private void InitEffectEngine()
		{
			// Resolving the relative folder against the assembly file URI replaces the file name,
			// giving the AudioEffects folder beside the assembly.
			EffectEngine = new VEM.WEffectManager((new Uri(new Uri(System.Reflection.Assembly.GetExecutingAssembly().Location), ".\\AudioEffects\\")).LocalPath);
		}

		/// <summary>
		/// VEM とオーディオエンジンを初期化します。
		/// </summary>
		/// <returns></returns>
		public int InitEngine(SplashWindow splash)
		{
			// Returns 0 on success and -1 if either engine throws; splash may be null, which only
			// skips the progress messages and passes null as the audio engine's window.
			try
			{
				if (splash != null)
				{
					splash.Message = "Initializing effect engine ...";
					DoEvents();
				}
				InitEffectEngine();

				if (splash != null)
				{
					splash.Message = "Initializing audio engine ...";
					DoEvents();
				}
				var v5CubaseConnectMode = Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VSTRequest;
				InitAudioEngine(v5CubaseConnectMode, splash);
			}
			catch (DllNotFoundException)
			{
				return (-1);
			}
			catch (ApplicationException)
			{
				return (-1);
			}
			catch (Exception)
			{
				return (-1);
			}
			return (0);
		}

		/// <summary>
		/// 各モジュールを終了します。
		/// </summary>
		private void TerminateModule()
		{
			// Releases the engines first, then destroys the controller through its interface
			// before disposing the interface, then media, style, sequence, DSE and finally the
			// database manager the others were built on.
			if (AudioEngine != null)
			{
				AudioEngine.Dispose();
			}

			if (EffectEngine != null)
			{
				EffectEngine.Dispose();
			}

			LuaManager = null;

			if (LuaControllerIF != null)
			{
				LuaControllerIF.DestroyController(LuaController);
				LuaControllerIF.Dispose();
			}
			LuaController = null;
			LuaControllerIF = null;

			MediaManager?.Dispose();

			StyleManager?.Destroy();
			StyleManager = null;

			SequenceManager?.Dispose();

			DSEManager?.Dispose();

			DatabaseManager?.Dispose();
		}

		/// <summary>
		/// レジストリとボイスバンクからコンポーネント情報を作成します。
		/// </summary>
		private void CreateComponents()
		{
			// Builds Components from one registry-based application entry plus one entry per voice
			// bank, then derives DRPs and DictComponent from it, so it must rerun whenever
			// DatabaseManager is replaced.
			Components = new Func<List<Component>>(() => {
				// application component from the registry
				var list = new Func<List<Component>>(() => {
					var appComponents = new List<Component>();
					var appComponent = new Component();
					appComponent.ID = LicenseVocalApplicationComponentID;
					string machineKeyPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\VOCALOID5\\Application\\Components\\" + appComponent.ID;
					appComponent.DRP = (string)Registry.GetValue(machineKeyPath, "DRP", null);
					// A missing value, or one not stored as an integer, becomes -1 and fails the
					// version check below.
					appComponent.Version.Major = Registry.GetValue(machineKeyPath + "\\Version", "Major", -1) as int? ?? -1;
					appComponent.Version.Minor = Registry.GetValue(machineKeyPath + "\\Version", "Minor", -1) as int? ?? -1;
					appComponent.Version.Revision = Registry.GetValue(machineKeyPath + "\\Version", "Revision", -1) as int? ?? -1;
					string userKeyPath = "HKEY_CURRENT_USER\\Software\\VOCALOID5\\Components\\" + appComponent.ID;
					appComponent.SerialNumber = Registry.GetValue(userKeyPath, "SerialNumber", null) as string;
					appComponent.Key = Registry.GetValue(userKeyPath, "Key", null) as string;
					// Without both a per-user serial and key, the serial becomes the placeholder
					// "default" and the key is read from the machine key instead.
					if (string.IsNullOrEmpty(appComponent.SerialNumber) || string.IsNullOrEmpty(appComponent.Key))
					{
						appComponent.SerialNumber = "default";
						appComponent.Key = (string)Registry.GetValue(machineKeyPath, "Key", null);
					}
					// The application entry is kept only with an ID, a DRP, a version of at least
					// 5.0.0 and a key.
					if (!string.IsNullOrEmpty(appComponent.ID) && !string.IsNullOrEmpty(appComponent.DRP) &&
						5 <= appComponent.Version.Major && 0 <= appComponent.Version.Minor && 0 <= appComponent.Version.Revision &&
						!string.IsNullOrEmpty(appComponent.Key))
					{
						appComponents.Add(appComponent);
					}
					return appComponents;
				}).Invoke();

				// voice bank components
				ulong numVoiceBanks = DatabaseManager.NumVoiceBanks;
				for (ulong i = 0; i < numVoiceBanks; i++)
				{
					VDM.VoiceBank voiceBank = DatabaseManager.GetVoiceBankByIndex(i);
					if (voiceBank == null)
					{
						continue;
					}

					var component = new Component();
					component.ID = voiceBank.CompID;
					component.DRP = voiceBank.Drp;
					ulong numLicenses = voiceBank.NumLicenses;
					// Keeps the first non-default license; if every license is default, the last
					// non-null one remains, and a bank with none keeps a null serial and key.
					for (ulong j = 0; j < numLicenses; j++)
					{
						VDM.License license = voiceBank.License(j);
						if (license != null)
						{
							component.SerialNumber = license.SerialNumber;
							component.Key = license.Key;
							if (component.SerialNumber != "default")
							{
								break;
							}
						}
					}
					voiceBank.Version(ref component.Version.Major, ref component.Version.Minor, ref component.Version.Revision);
					list.Add(component);
				}
				return list;
			}).Invoke();

			// Distinct DRPs of components at major version 5 or higher with a real serial and key;
			// two licensed voices on one DRP give a single entry.
			DRPs = new Func<List<string>>(() => {
				var drps = new List<string>();
				if (Components != null)
				{
					foreach (var component in Components)
					{
						if (component.Version.Major >= 5 && !drps.Contains(component.DRP) &&
							!string.IsNullOrEmpty(component.SerialNumber) && !string.IsNullOrEmpty(component.Key) &&
							component.SerialNumber != "default")
						{
							drps.Add(component.DRP);
						}
					}
				}
				return drps;
			}).Invoke();

			// Maps each DRP to the first qualifying component on it in Components order, pairing
			// its ID and serial for the contents manager.
			DictComponent = new Func<Dictionary<string, VSGContentsManager.Component>>(() => {
				var dict = new Dictionary<string, VSGContentsManager.Component>();
				foreach (string drp in DRPs)
				{
					foreach (var component in Components)
					{
						if (component.DRP == drp && !string.IsNullOrEmpty(component.SerialNumber) &&
							!string.IsNullOrEmpty(component.Key) && component.SerialNumber != "default")
						{
							dict[drp] = new VSGContentsManager.Component(component.ID, component.SerialNumber);
							break;
						}
					}
				}
				return dict;
			}).Invoke();
		}

		/// <summary>
		/// 現在のカルチャに対応する言語を返します。
		/// </summary>
		/// <returns></returns>
		public static VCSLang GetVCSLangFromCurrentCulture()
		{
			// Only an exact ja-JP culture maps to Japanese; every other name yields English.
			if (CultureInfo.CurrentCulture.Name == CultureKindEnum.Japanese.GetItemName())
			{
				return VCSLang.jp;
			}
			return VCSLang.en;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Module handles filled by InitializeModule and InitEngine; each stays null when startup
		/// stops before its step.
		/// </summary>
		public static VDM.DatabaseManager DatabaseManager { get; private set; } = null;
		public static DSE.DSEManager DSEManager { get; private set; } = null;
		public static VSM.WIVSMSequenceManager SequenceManager { get; private set; } = null;
		public static VSStyle.StyleManager StyleManager { get; private set; } = null;
		public static VMM.MediaManager MediaManager { get; private set; } = null;
		public static VLC.LuaControllerIF LuaControllerIF { get; private set; } = null;
		public static VLC.LuaController LuaController { get; private set; } = null;
		public static LuaManager LuaManager { get; private set; } = null;

		public static AudioEngine AudioEngine { get; private set; } = null;
		public static VEM.WEffectManager EffectEngine { get; private set; } = null;

		public static Document Document { get; private set; } = new Document();
		public static VST.VocAudioPlayer AudioPlayer { get; private set; } = null;

		public static Point DpiScaleFactor { get; private set; } = new Point(1, 1);

		public struct Version
		{
			public int Major;
			public int Minor;
			public int Revision;

			public Version(int major, int minor, int revision)
			{
				this.Major = major;
				this.Minor = minor;
				this.Revision = revision;
			}
		}
		/// <summary>
		/// Mutable struct, so an element read from Components is a copy and changing it leaves the
		/// list unchanged.
		/// </summary>
		public struct Component
		{

			public string ID;

			public string DRP;

			public string SerialNumber;

			public string Key;

			public Version Version;
		}

		public static List<Component> Components { get; private set; } = null;


		public static List<string> DRPs { get; private set; } = null;

		/// <summary>
		/// Computed once at type initialization through WMI: the system drive of the first OS
		/// instance, then that disk's volume serial number in lowercase, prefixed with fe00; empty
		/// when no serial is found. A WMI exception here surfaces as a type initialization failure.
		/// </summary>
		public static string DeviceID { get; } = new Func<string>(() => {
			string id = new Func<string>(() => {
				using (ManagementClass win32_os = new ManagementClass("Win32_OperatingSystem"))
				{
					foreach (ManagementObject os in win32_os.GetInstances())
					{
						string systemDrive = os["SystemDrive"].ToString();
						if (systemDrive != String.Empty)
						{
							using (ManagementObject disk = new ManagementObject(String.Format("Win32_LogicalDisk=\"{0}\"", systemDrive)))
							{
								if (disk == null)
									continue;
								return disk["VolumeSerialNumber"].ToString().ToLower();
							}
						}
					}
				}
				return string.Empty;
			})();
			if (!String.IsNullOrEmpty(id))
			{
				return "fe00" + id;
			}
			else
			{
				return string.Empty;
			}

		}).Invoke();

		public static Dictionary<string, VSGContentsManager.Component> DictComponent { get; private set; } = null;

		/// <summary>
		/// Folder of the executing assembly, or empty when the location or its parent is
		/// unavailable.
		/// </summary>
		public static string AssemblyDirPath { get; } = new Func<string>(() => {
			string fileLocation = Assembly.GetExecutingAssembly()?.Location;
			if (fileLocation != null)
			{
				DirectoryInfo directory = Directory.GetParent(fileLocation);
				if (directory != null)
				{
					return directory.FullName;
				}
			}
			return string.Empty;
		}).Invoke();
		#endregion

		#region Internal Functions
		/// <summary>
		/// Component IDs that pick the DVQM database and the application license out of the native
		/// managers' lists.
		/// </summary>
		private const string LicenseVoc4ComponentID = "BLNSLM55N4XN3LFK";
		private const string LicenseVocalApplicationComponentID = "BWMZBX5ALBWWZWEB";

		private static object _contentRenderDoneLock = new object();
		private static bool _contentRenderDone = false;
		private static object _runningCommandLock = new object();
		private static bool _runningCommand = false;
		/// <summary>
		/// When an Application already exists in this host process, only the audio player is
		/// swapped and the existing App is returned, so settings upgrade, language and theme are
		/// applied once. While an editor runs there, its player stays: Start refuses the new one.
		/// </summary>
		public static App CreateAndLoadResource(VocAudioPlayer player)
		{
			if (Application.Current != null)
			{
				if (!Shared().IsLaunching)
				{
					AudioPlayer = player;
				}

				return Application.Current as App;
			}
			// OnExplicitShutdown keeps the application alive when its windows close, so shutdown
			// must be requested explicitly.
			var app = new App
			{
				_appLock = new SingletonLock(SingletonLock.kVSTLockKey),
				ShutdownMode = ShutdownMode.OnExplicitShutdown
			};

			app.Resources.MergedDictionaries.Add(new ResourceDictionary
			{
				Source = new Uri("/VOCALOID5;component/Themes/Generic.xaml", UriKind.RelativeOrAbsolute)
			});

			// Theme and accent follow the Windows settings.
			MetroRadiance.UI.ThemeService.Current.Register(app, Theme.Windows, Accent.Windows);

			app.UpgradeAppSettings();
			app.SetupAppLanguage();

			AudioPlayer = player;

			return app;
		}

		public bool TryLock()
		{
			if (_appLock == null)
			{
				return false;
			}

			return _appLock.TryLock();
		}

		public void Unlock()
		{
			if (_appLock != null)
			{
				_appLock.SafeUnlock();
			}
		}

		/// <summary>
		/// True only while this App's lock object reports ownership; an App without one reports
		/// false.
		/// </summary>
		public bool IsLocked
		{
			get
			{
				if (_appLock == null)
				{
					return false;
				}
				return _appLock.OwnsLock;
			}
		}

		/// <summary>
		/// プログラムが起動中か否か
		/// (Lockを取得しているかでは、起動中かの判断ができないため)
		/// </summary>
		public bool IsLaunching { get; set; }

		/// <summary>
		/// VSTのメインプロセスを終了したとき
		/// </summary>
		public void TerminateVST()
		{
			// Modules are released before the document is cleared and the recent documents list is
			// saved.
			this.TerminateModule();
			App.Document.Clear();
			DocumentController.SaveRecentDocuments();
		}
		#endregion

		#region enum
		public enum ExitCode
		{
			Success = 0,
			Failure = 1,
		}

		/// <summary>
		/// モジュールの状態
		/// </summary>
		public enum ModuleResult
		{
			/// <summary>
			/// Negative values separate a module failure from an authorization failure, after which
			/// the authorizer may already have been opened.
			/// </summary>
			Success = 0,
			Fail = -1,
			AuthorizationFail = -2
		}

		/// <summary>
		/// 言語情報
		/// </summary>
		public enum CultureKindEnum
		{
			/// <summary>
			/// 日本語
			/// </summary>
			[EnumExtension.ItemName("ja-JP")]
			Japanese = 0,

			/// <summary>
			/// アメリカ英語
			/// </summary>
			[EnumExtension.ItemName("en-US")]
			USEnglish = 1
		}
		#endregion
	}
}
