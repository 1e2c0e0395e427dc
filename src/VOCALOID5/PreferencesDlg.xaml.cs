/*
 * Implements a tabbed preferences dialog whose controls bind to the dependency properties declared
 * here, and whose event handlers write each change straight into the application's settings store.
 * Every edit ends in UpdateUserSettings. It picks one setting by PreferenceItemType, assigns it
 * only if it differs from the dialog value, and then calls Save. The audio handlers reconfigure
 * the shared AudioDeviceManager and rebuild the combo-box lists. Its AcceptComboBoxIndexChange
 * flag makes the selection events raised by those rebuilds return early, and playback is restarted
 * if it was running. The constructor loads the XAML, removes the audio tab, selects the view tab
 * and fills the view and setting tabs from the saved settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.AudioEngine;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VOCALOID5.Controls;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VOCALOID5.VSGKit;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{

	/// <summary>
	/// Dialog code-behind that also implements IComponentConnector, so the XAML loader can hand it
	/// named elements through Connect.
	/// </summary>
	public class PreferencesDlg : DialogBase, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Each audio item is exposed as a triple of properties: the list of choices, the selected
		/// text, and a flag that enables the pulldown. The Update*ComboBox methods always set all
		/// three together, list first.
		/// </summary>
		public List<string> AudioDeviceList
		{
			get
			{
				return (List<string>)GetValue(PreferencesDlg.AudioDeviceListProperty);
			}
			set
			{
				SetValue(PreferencesDlg.AudioDeviceListProperty, value);
			}
		}

		public string AudioDevice
		{
			get
			{
				return (string)GetValue(PreferencesDlg.AudioDeviceProperty);
			}
			set
			{
				SetValue(PreferencesDlg.AudioDeviceProperty, value);
			}
		}

		public bool IsEnabledAudioDevicePulldown
		{
			get
			{
				return (bool)GetValue(PreferencesDlg.IsEnabledAudioDevicePulldownProperty);
			}
			set
			{
				SetValue(PreferencesDlg.IsEnabledAudioDevicePulldownProperty, value);
			}
		}

		public List<string> StereoOutLeftList
		{
			get
			{
				return (List<string>)GetValue(PreferencesDlg.StereoOutLeftListProperty);
			}
			set
			{
				SetValue(PreferencesDlg.StereoOutLeftListProperty, value);
			}
		}

		public string StereoOutLeft
		{
			get
			{
				return (string)GetValue(PreferencesDlg.StereoOutLeftProperty);
			}
			set
			{
				SetValue(PreferencesDlg.StereoOutLeftProperty, value);
			}
		}

		public bool IsEnabledStereoOutLeftPulldown
		{
			get
			{
				return (bool)GetValue(PreferencesDlg.IsEnabledStereoOutLeftPulldownProperty);
			}
			set
			{
				SetValue(PreferencesDlg.IsEnabledStereoOutLeftPulldownProperty, value);
			}
		}

		public List<string> StereoOutRightList
		{
			get
			{
				return (List<string>)GetValue(PreferencesDlg.StereoOutRightListProperty);
			}
			set
			{
				SetValue(PreferencesDlg.StereoOutRightListProperty, value);
			}
		}

		public string StereoOutRight
		{
			get
			{
				return (string)GetValue(PreferencesDlg.StereoOutRightProperty);
			}
			set
			{
				SetValue(PreferencesDlg.StereoOutRightProperty, value);
			}
		}

		public bool IsEnabledStereoOutRightPulldown
		{
			get
			{
				return (bool)GetValue(PreferencesDlg.IsEnabledStereoOutRightPulldownProperty);
			}
			set
			{
				SetValue(PreferencesDlg.IsEnabledStereoOutRightPulldownProperty, value);
			}
		}

		public List<string> BufferSizeList
		{
			get
			{
				return (List<string>)GetValue(PreferencesDlg.BufferSizeListProperty);
			}
			set
			{
				SetValue(PreferencesDlg.BufferSizeListProperty, value);
			}
		}

		public string BufferSize
		{
			get
			{
				return (string)GetValue(PreferencesDlg.BufferSizeProperty);
			}
			set
			{
				SetValue(PreferencesDlg.BufferSizeProperty, value);
			}
		}

		public bool IsEnabledBufferSizePulldown
		{
			get
			{
				return (bool)GetValue(PreferencesDlg.IsEnabledBufferSizePulldownProperty);
			}
			set
			{
				SetValue(PreferencesDlg.IsEnabledBufferSizePulldownProperty, value);
			}
		}

		public List<string> SamplingRateList
		{
			get
			{
				return (List<string>)GetValue(PreferencesDlg.SamplingRateListProperty);
			}
			set
			{
				SetValue(PreferencesDlg.SamplingRateListProperty, value);
			}
		}

		public string SamplingRate
		{
			get
			{
				return (string)GetValue(PreferencesDlg.SamplingRateProperty);
			}
			set
			{
				SetValue(PreferencesDlg.SamplingRateProperty, value);
			}
		}

		public bool IsEnabledSamplingRatePulldown
		{
			get
			{
				return (bool)GetValue(PreferencesDlg.IsEnabledSamplingRatePulldownProperty);
			}
			set
			{
				SetValue(PreferencesDlg.IsEnabledSamplingRatePulldownProperty, value);
			}
		}

		public List<string> MidiDeviceNames
		{
			get
			{
				return (List<string>)GetValue(PreferencesDlg.MidiDeviceNamesProperty);
			}
			set
			{
				SetValue(PreferencesDlg.MidiDeviceNamesProperty, value);
			}
		}

		/// <summary>
		/// Holds the choices for the UI language value; nothing in this class assigns it, so its
		/// content comes from outside this code.
		/// </summary>
		public IEnumerable CultureKindList
		{
			get
			{
				return (IEnumerable)GetValue(PreferencesDlg.CultureKindListProperty);
			}
			set
			{
				SetValue(PreferencesDlg.CultureKindListProperty, value);
			}
		}

		public App.CultureKindEnum CultureKind
		{
			get
			{
				return (App.CultureKindEnum)GetValue(PreferencesDlg.CultureKindProperty);
			}
			set
			{
				SetValue(PreferencesDlg.CultureKindProperty, value);
			}
		}

		public int VOCALOIDTrackColorIndex
		{
			get
			{
				return (int)GetValue(PreferencesDlg.VOCALOIDTrackColorIndexProperty);
			}
			set
			{
				SetValue(PreferencesDlg.VOCALOIDTrackColorIndexProperty, value);
			}
		}

		public int AudioTrackColorIndex
		{
			get
			{
				return (int)GetValue(PreferencesDlg.AudioTrackColorIndexProperty);
			}
			set
			{
				SetValue(PreferencesDlg.AudioTrackColorIndexProperty, value);
			}
		}

		/// <summary>
		/// Setting this flag to true is how the mouse handlers open the colour popup; the popup's
		/// Closed event then drives saving.
		/// </summary>
		public bool IsOpenVOCALOIDTrackColorSelectPopup
		{
			get
			{
				return (bool)GetValue(PreferencesDlg.IsOpenVOCALOIDTrackColorSelectPopupProperty);
			}
			set
			{
				SetValue(PreferencesDlg.IsOpenVOCALOIDTrackColorSelectPopupProperty, value);
			}
		}

		public bool IsOpenAudioTrackColorSelectPopup
		{
			get
			{
				return (bool)GetValue(PreferencesDlg.IsOpenAudioTrackColorSelectPopupProperty);
			}
			set
			{
				SetValue(PreferencesDlg.IsOpenAudioTrackColorSelectPopupProperty, value);
			}
		}

		/// <summary>
		/// Text form of the measure offset. It is the value that is parsed and saved, while
		/// xTextBoxMeasureOffset holds what the user is typing.
		/// </summary>
		public string MeasureOffsetString
		{
			get
			{
				return (string)GetValue(PreferencesDlg.MeasureOffsetStringProperty);
			}
			set
			{
				SetValue(PreferencesDlg.MeasureOffsetStringProperty, value);
			}
		}

		public List<VoiceBank> AllVoiceList
		{
			get
			{
				return (List<VoiceBank>)GetValue(PreferencesDlg.AllVoiceListProperty);
			}
			set
			{
				SetValue(PreferencesDlg.AllVoiceListProperty, value);
			}
		}
		public VoiceBank DefaultVoice
		{
			get
			{
				return (VoiceBank)GetValue(PreferencesDlg.DefaultVoiceProperty);
			}
			set
			{
				SetValue(PreferencesDlg.DefaultVoiceProperty, value);
			}
		}
		public bool IsCheckedContentUpdate
		{
			get
			{
				return (bool)GetValue(PreferencesDlg.IsCheckedContentUpdateProperty);
			}
			set
			{
				SetValue(PreferencesDlg.IsCheckedContentUpdateProperty, value);
			}
		}

		public bool IsCheckedEditorUpdate
		{
			get
			{
				return (bool)GetValue(PreferencesDlg.IsCheckedEditorUpdateProperty);
			}
			set
			{
				SetValue(PreferencesDlg.IsCheckedEditorUpdateProperty, value);
			}
		}

		/// <summary>
		/// The choices offered by the timeout pulldown. UpdateAPIServerTimeOutPullDown fills it
		/// from _APIServerTimeOutSecList.
		/// </summary>
		public int[] APIServerTimeOutSecList
		{
			get
			{
				return (int[])GetValue(PreferencesDlg.APIServerTimeOutSecListProperty);
			}
			set
			{
				SetValue(PreferencesDlg.APIServerTimeOutSecListProperty, value);
			}
		}

		public int APIServerTimeOutSec
		{
			get
			{
				return (int)GetValue(PreferencesDlg.APIServerTimeOutSecProperty);
			}
			set
			{
				SetValue(PreferencesDlg.APIServerTimeOutSecProperty, value);
			}
		}

		/// <summary>
		/// The default list in the metadata is one instance shared by every dialog instance until a
		/// new list is assigned. The update methods call Clear on the current list before replacing
		/// it.
		/// </summary>
		public static readonly DependencyProperty AudioDeviceListProperty = DependencyProperty.Register("AudioDeviceList", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

		public static readonly DependencyProperty AudioDeviceProperty = DependencyProperty.Register("AudioDevice", typeof(string), typeof(PreferencesDlg));

		public static readonly DependencyProperty IsEnabledAudioDevicePulldownProperty = DependencyProperty.Register("IsEnabledAudioDevicePulldown", typeof(bool), typeof(PreferencesDlg));

		public static readonly DependencyProperty StereoOutLeftListProperty = DependencyProperty.Register("StereoOutLeftList", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

		public static readonly DependencyProperty StereoOutLeftProperty = DependencyProperty.Register("StereoOutLeft", typeof(string), typeof(PreferencesDlg));

		public static readonly DependencyProperty IsEnabledStereoOutLeftPulldownProperty = DependencyProperty.Register("IsEnabledStereoOutLeftPulldown", typeof(bool), typeof(PreferencesDlg));

		public static readonly DependencyProperty StereoOutRightListProperty = DependencyProperty.Register("StereoOutRightList", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

		public static readonly DependencyProperty StereoOutRightProperty = DependencyProperty.Register("StereoOutRight", typeof(string), typeof(PreferencesDlg));

		public static readonly DependencyProperty IsEnabledStereoOutRightPulldownProperty = DependencyProperty.Register("IsEnabledStereoOutRightPulldown", typeof(bool), typeof(PreferencesDlg));

		public static readonly DependencyProperty BufferSizeListProperty = DependencyProperty.Register("BufferSizeList", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

		public static readonly DependencyProperty BufferSizeProperty = DependencyProperty.Register("BufferSize", typeof(string), typeof(PreferencesDlg));

		public static readonly DependencyProperty IsEnabledBufferSizePulldownProperty = DependencyProperty.Register("IsEnabledBufferSizePulldown", typeof(bool), typeof(PreferencesDlg));

		public static readonly DependencyProperty SamplingRateListProperty = DependencyProperty.Register("SamplingRateList", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

		public static readonly DependencyProperty SamplingRateProperty = DependencyProperty.Register("SamplingRate", typeof(string), typeof(PreferencesDlg));

		public static readonly DependencyProperty IsEnabledSamplingRatePulldownProperty = DependencyProperty.Register("IsEnabledSamplingRatePulldown", typeof(bool), typeof(PreferencesDlg));

		public static readonly DependencyProperty MidiDeviceNamesProperty = DependencyProperty.Register("MidiDeviceNames", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

		public static readonly DependencyProperty CultureKindListProperty = DependencyProperty.Register("CultureKindList", typeof(IEnumerable), typeof(PreferencesDlg));

		public static readonly DependencyProperty CultureKindProperty = DependencyProperty.Register("CultureKind", typeof(App.CultureKindEnum), typeof(PreferencesDlg));

		/// <summary>
		/// Index into TrackColorTable, and -1 means no colour. The popup handlers reset it to the
		/// saved setting before opening and read it back on close.
		/// </summary>
		public static readonly DependencyProperty VOCALOIDTrackColorIndexProperty = DependencyProperty.Register("VOCALOIDTrackColorIndex", typeof(int), typeof(PreferencesDlg));

		public static readonly DependencyProperty AudioTrackColorIndexProperty = DependencyProperty.Register("AudioTrackColorIndex", typeof(int), typeof(PreferencesDlg));

		public static readonly DependencyProperty IsOpenVOCALOIDTrackColorSelectPopupProperty = DependencyProperty.Register("IsOpenVOCALOIDTrackColorSelectPopup", typeof(bool), typeof(PreferencesDlg));

		public static readonly DependencyProperty IsOpenAudioTrackColorSelectPopupProperty = DependencyProperty.Register("IsOpenAudioTrackColorSelectPopup", typeof(bool), typeof(PreferencesDlg));

		public static readonly DependencyProperty MeasureOffsetStringProperty = DependencyProperty.Register("MeasureOffsetString", typeof(string), typeof(PreferencesDlg));

		public static readonly DependencyProperty AllVoiceListProperty = DependencyProperty.Register("AllVoiceList", typeof(List<VoiceBank>), typeof(PreferencesDlg), new PropertyMetadata(new List<VoiceBank>()));
		public static readonly DependencyProperty DefaultVoiceProperty = DependencyProperty.Register("DefaultVoice", typeof(VoiceBank), typeof(PreferencesDlg));

		public static readonly DependencyProperty IsCheckedContentUpdateProperty = DependencyProperty.Register("IsCheckedContentUpdate", typeof(bool), typeof(PreferencesDlg));

		public static readonly DependencyProperty IsCheckedEditorUpdateProperty = DependencyProperty.Register("IsCheckedEditorUpdate", typeof(bool), typeof(PreferencesDlg));

		public static readonly DependencyProperty APIServerTimeOutSecListProperty = DependencyProperty.Register("APIServerTimeOutSecList", typeof(int[]), typeof(PreferencesDlg));

		public static readonly DependencyProperty APIServerTimeOutSecProperty = DependencyProperty.Register("APIServerTimeOutSec", typeof(int), typeof(PreferencesDlg));

		private const int _measureOffsetMin = -5000;

		private const int _measureOffsetMax = 5000;

		private const int _measureOffsetDef = 0;

		/// <summary>
		/// A single-character class, so IsMatch succeeds when any character of the typed text is a
		/// digit.
		/// </summary>
		private readonly Regex _measureOffsetRegexNum = new Regex("[0-9]");

		/// <summary>
		/// Matches when the typed text contains a plus or minus sign. PreviewTextInput accepts a
		/// sign only at the start or when it replaces the whole text.
		/// </summary>
		private readonly Regex _measureOffsetRegexSign = new Regex("[+-]");

		private const int _APIServerTimeOutSecDef = 3;

		/// <summary>
		/// The only timeout values offered. SetAPIServerTimeOutSec replaces any saved value not
		/// found here with 3.
		/// </summary>
		private readonly int[] _APIServerTimeOutSecList = new int[]
		{
				3,
				10,
				20
		};

		/// <summary>
		/// Audio device manager shared with the engine, read once when the field is initialised.
		/// Its AcceptComboBoxIndexChange flag acts as a re-entrancy guard for the audio selection
		/// handlers.
		/// </summary>
		private AudioDeviceManager _adm = App.AudioEngine.adm;

		/// <summary>
		/// Resolved in the constructor from the application's main window. _vm is that window's
		/// DataContext and is used to find the default voice and to announce measure-offset
		/// changes.
		/// </summary>
		private MainWindow _mainwin;

		private MainViewModel _vm;
		/// <summary>
		/// Named XAML elements, filled by Connect while InitializeComponent loads the markup; they
		/// are null before that.
		/// </summary>
		internal PreferencesDlg xPreferencesDlg;
		internal TabControl xTabControl;
		internal TabItem xAudioTab;
		internal ComboBox xCmbAudioDevice;
		internal Button xBtnDevicePanel;
		internal ComboBox xCmbStereoOutL;
		internal ComboBox xCmbStereoOutR;
		internal ComboBox xCmbBufferSize;
		internal ComboBox xCmbSamplingRate;
		internal TabItem xViewTab;
		internal Border xBorderDefMIDIColor;
		internal DefaultColorSelectPopup xMIDITrackColorSelectPopup;
		internal Border xBorderDefAudioColor;
		internal DefaultColorSelectPopup xAudioTrackColorSelectPopup;
		internal TextBox xTextBoxMeasureOffset;
		internal Button xMeasureOffsetUpButton;
		internal Button xMeasureOffsetDownButton;
		internal TabItem xSettingTab;
		internal ComboBox xCmbDefaultVoice;
		internal CheckBox xCheckBox_ContentUpdates;
		internal CheckBox xCheckBox_EditorUpdates;
		internal ComboBox xCmbDAPIServerTimeOut;
		/// <summary>
		/// Makes InitializeComponent load the markup only once per instance.
		/// </summary>
		private bool _contentLoaded;

		/// <summary>
		/// Selects one branch of UpdateUserSettings, meaning which setting is compared, assigned
		/// and saved.
		/// </summary>
		public enum PreferenceItemType
		{
			Audio_Device,
			Audio_StereoOutLeft,
			Audio_StereoOutRight,
			Audio_BufferSize,
			Audio_SamplingRate,
			View_VOCALOIDTrackColor,
			View_AudioTrackColor,
			View_MeasureOffset,
			Setting_DefaultVoice,
			Setting_ContentsUpdate,
			Setting_EditorUpdate,
			Setting_ServerTimeout
		}
		/// <summary>
		/// InitializeComponent must run first, because the named fields and event hooks only exist
		/// after Connect has run for each element.
		/// </summary>
		public PreferencesDlg()
		{
			InitializeComponent();

			// Loads the window icon from a pack URI inside the application's own assembly
			// resources.
			Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico"));

			_mainwin = Application.Current?.MainWindow as MainWindow;
			_vm = _mainwin?.DataContext as MainViewModel;

			// Removes the audio tab from the tab control and selects the view tab instead. The
			// audio combo boxes still exist and keep their handlers.
			if (xTabControl != null && xAudioTab != null && xViewTab != null)
			{
				xTabControl.Items?.Remove(xAudioTab);
				xViewTab.IsSelected = true;
			}

			// The view tab is filled first. Both tab initialisers write values back through
			// UpdateUserSettings, so opening the dialog can already save settings, and a saved
			// timeout outside the offered list is replaced here.
			InitializeViewTab();

			InitializeSettingTab();

		}

		/// <summary>
		/// Every change is saved as it happens, so closing has nothing to commit. DialogResult is
		/// forced to true however the dialog is closed.
		/// </summary>
		private void xPreferencesDlg_Closing(object sender, CancelEventArgs args)
		{
			DialogResult = new bool?(true);
		}

		/// <summary>
		/// One handler serves all five audio combo boxes and tells them apart by x:Name, so these
		/// strings must match the markup. A SelectedIndex of -1, seen while a list is being
		/// replaced, is ignored. Each branch first reconfigures the device and then persists the
		/// item. The persist step runs even when the device handler returned early because of the
		/// guard flag.
		/// </summary>
		private void AudioCmbSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			ComboBox cmb = sender as ComboBox;
			if (cmb != null)
			{
				if (cmb.SelectedIndex == -1)
				{
					return;
				}
				string name = cmb.Name;
				if (!(name == "xCmbAudioDevice"))
				{
					if (!(name == "xCmbStereoOutL"))
					{
						if (!(name == "xCmbStereoOutR"))
						{
							if (!(name == "xCmbBufferSize"))
							{
								if (name == "xCmbSamplingRate")
								{
									SamplingRateSelectionChanged(cmb.SelectedIndex);
									UpdateUserSettings(PreferencesDlg.PreferenceItemType.Audio_SamplingRate);
								}
							}
							else
							{
								BufferSizeSelectionChanged(cmb.SelectedIndex);
								UpdateUserSettings(PreferencesDlg.PreferenceItemType.Audio_BufferSize);
							}
						}
						else
						{
							StereoOutRSelectionChanged(cmb.SelectedIndex);
							UpdateUserSettings(PreferencesDlg.PreferenceItemType.Audio_StereoOutRight);
						}
					}
					else
					{
						StereoOutLSelectionChanged(cmb.SelectedIndex);
						UpdateUserSettings(PreferencesDlg.PreferenceItemType.Audio_StereoOutLeft);
					}
				}
				else
				{
					AudioDeviceSelectionChanged(cmb.SelectedIndex);
					UpdateUserSettings(PreferencesDlg.PreferenceItemType.Audio_Device);
				}
			}
		}

		/// <summary>
		/// Stops playback when VECIsPlaying reports non-zero before showing the device control
		/// panel. Playback is not restarted afterwards.
		/// </summary>
		private void OnPanelButtonClick(object sender, RoutedEventArgs args)
		{
			if (VEC.VECIsPlaying() != 0)
			{
				VEC.VECPlayStop();
			}
			VEC.VECShowControlPanel();
		}

		/// <summary>
		/// Resets the popup's index to the saved colour before opening, so the popup starts from
		/// the stored value. Handled stops the click from bubbling to parent elements.
		/// </summary>
		protected void xBorderDefMIDIColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (xMIDITrackColorSelectPopup == null)
			{
				return;
			}
			VOCALOIDTrackColorIndex = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_VOCALOIDTrackColor;
			IsOpenVOCALOIDTrackColorSelectPopup = true;
			args.Handled = true;
		}

		protected void xBorderDefAudioColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (xAudioTrackColorSelectPopup == null)
			{
				return;
			}
			AudioTrackColorIndex = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_AudioTrackColor;
			IsOpenAudioTrackColorSelectPopup = true;
			args.Handled = true;
		}

		/// <summary>
		/// On close, the index chosen in the popup repaints the border, and
		/// UpdateTrackColorBorderByColorIndex already saves it. The second UpdateUserSettings call
		/// then finds the values equal and only runs Save again. An index of -1 skips both steps.
		/// </summary>
		private void xMIDITrackColorSelectPopup_Closed(object sender, EventArgs args)
		{
			if (!UpdateTrackColorBorderByColorIndex(VOCALOIDTrackColorIndex, VSMTrackType.Midi))
			{
				return;
			}
			UpdateUserSettings(PreferencesDlg.PreferenceItemType.View_VOCALOIDTrackColor);
		}

		private void xAudioTrackColorSelectPopup_Closed(object sender, EventArgs args)
		{
			if (!UpdateTrackColorBorderByColorIndex(AudioTrackColorIndex, VSMTrackType.Audio))
			{
				return;
			}
			UpdateUserSettings(PreferencesDlg.PreferenceItemType.View_AudioTrackColor);
		}

		/// <summary>
		/// Filters typed characters; setting Handled to true rejects the input. Input is accepted
		/// when it contains a digit, or when a sign is typed at caret position 0 into text with no
		/// sign yet. A sign is also accepted when the selection is as long as MeasureOffsetString,
		/// so it replaces the whole value. Example: with "12" and the caret at 0, "-" is accepted
		/// and gives "-12". With "-12" and the caret at 0, "+" is rejected unless all of the text
		/// is selected.
		/// </summary>
		private void xTextBoxMeasureOffset_PreviewTextInput(object sender, TextCompositionEventArgs args)
		{
			if (xTextBoxMeasureOffset?.Text == null || MeasureOffsetString == null)
				return;

			if (_measureOffsetRegexNum.IsMatch(args.Text))
				return;
			if (_measureOffsetRegexSign.IsMatch(args.Text) && xTextBoxMeasureOffset.SelectionStart == 0 && !xTextBoxMeasureOffset.Text.Contains("+") && !xTextBoxMeasureOffset.Text.Contains("-"))
				return;
			if (_measureOffsetRegexSign.IsMatch(args.Text) && xTextBoxMeasureOffset.SelectionLength != 0 && MeasureOffsetString.Length == xTextBoxMeasureOffset.SelectionLength)
				return;

			args.Handled = true;
		}

		/// <summary>
		/// Return only moves focus to the next control. Leaving the box raises LostFocus, which
		/// parses, clamps and saves the value.
		/// </summary>
		private void xTextBoxMeasureOffset_KeyDown(object sender, KeyEventArgs args)
		{
			if (xTextBoxMeasureOffset?.Text == null || MeasureOffsetString == null)
				return;
			if (args.Key == Key.Return)
			{
				xTextBoxMeasureOffset.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		/// <summary>
		/// Parses and commits the typed value. The box text is first copied into
		/// MeasureOffsetString so that what is shown is what gets parsed. Text that int.TryParse
		/// rejects, such as "abc", a lone "-" or a number beyond the int range, becomes 0.
		/// SetMeasureOffsetText then clamps the value, so "7000" is stored as 5000. After saving,
		/// the view model is notified with UpdateViewModelKind.MeasureOffset.
		/// </summary>
		private void xTextBoxMeasureOffset_LostFocus(object sender, RoutedEventArgs args)
		{
			int value = 0;
			if (xTextBoxMeasureOffset?.Text == null || MeasureOffsetString == null)
				return;
			if (MeasureOffsetString != xTextBoxMeasureOffset.Text)
			{
				MeasureOffsetString = xTextBoxMeasureOffset.Text;
			}

			if (!int.TryParse(MeasureOffsetString, out value))
			{
				value = 0;
			}

			if (!SetMeasureOffsetText(value))
			{
				// Reached only when SetMeasureOffsetText returns false, that is when its own
				// re-parse fails or UpdateUserSettings rejects the item.
				throw new ApplicationException("小節数オフセットのテキストの設定に失敗");
			}
			_vm.UpdateViewModel?.Invoke(UpdateViewModelKind.MeasureOffset, null);

		}

		/// <summary>
		/// The up and down buttons share this handler and are told apart by Name. The step starts
		/// from MeasureOffsetString, not from the box text. If that string does not parse, nothing
		/// happens. Example: "5000" plus one gives 5001, which is clamped back to 5000, yet it is
		/// still saved and the view model is still notified.
		/// </summary>
		private void xMeasureOffsetButton_Click(object sender, RoutedEventArgs args)
		{
			int value = 0;
			if (xMeasureOffsetUpButton == null || xMeasureOffsetDownButton == null || xTextBoxMeasureOffset == null)
				return;
			if (MeasureOffsetString == null)
				return;
			if (string.IsNullOrEmpty(xTextBoxMeasureOffset.Text))
				return;
			Button btn = sender as Button;
			if (btn == null)
				return;
			if (btn.Name != xMeasureOffsetUpButton.Name && btn.Name != xMeasureOffsetDownButton.Name)
			{
				return;
			}
			if (!int.TryParse(MeasureOffsetString, out value))
			{
				return;
			}
			if (btn.Name == xMeasureOffsetUpButton.Name)
			{
				value++;
			}
			else
			{
				value--;
			}
			if (!SetMeasureOffsetText(value))
			{
				return;
			}
			_vm.UpdateViewModel?.Invoke(UpdateViewModelKind.MeasureOffset, null);
		}

		/// <summary>
		/// Persists only when both the combo box's SelectedItem and the bound DefaultVoice are set
		/// and the voice has a non-empty CompID. UpdateUserSettings reads the bound property, not
		/// SelectedItem.
		/// </summary>
		private void xCmbDefaultVoice_SelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			if (xCmbDefaultVoice?.SelectedItem == null || DefaultVoice == null)
				return;

			if (string.IsNullOrEmpty(DefaultVoice.CompID))
			{
				return;
			}

			UpdateUserSettings(PreferencesDlg.PreferenceItemType.Setting_DefaultVoice);
		}

		/// <summary>
		/// Hooked to both Checked and Unchecked. UpdateUserSettings reads IsCheckedContentUpdate,
		/// so the bound property must hold the new state when this runs.
		/// </summary>
		private void xCheckBox_ContentUpdates_IsCheckedChanged(object sender, RoutedEventArgs args)
		{
			if (xCheckBox_ContentUpdates == null)
				return;

			UpdateUserSettings(PreferencesDlg.PreferenceItemType.Setting_ContentsUpdate);

		}

		/// <summary>
		/// Same pattern as the content checkbox, but it saves IsCheckedEditorUpdate into the
		/// editor-version check setting.
		/// </summary>
		private void xCheckBox_EditorUpdates_IsCheckedChanged(object sender, RoutedEventArgs args)
		{
			if (xCheckBox_EditorUpdates == null)
				return;

			UpdateUserSettings(PreferencesDlg.PreferenceItemType.Setting_EditorUpdate);

		}

		/// <summary>
		/// The saved number is APIServerTimeOutSec, not the SelectedItem. SelectedItem only gates
		/// the call.
		/// </summary>
		private void xCmbDAPIServerTimeOut_SelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			if (xCmbDAPIServerTimeOut?.SelectedItem == null)
				return;
			UpdateUserSettings(PreferencesDlg.PreferenceItemType.Setting_ServerTimeout);

		}

		/// <summary>
		/// Runs when the engine reports an audio device update. The guard is cleared first, so the
		/// combo-box rebuilds below do not re-enter the selection handlers and reconfigure the
		/// device again. Each rebuild runs in non-initialise mode, so each one also persists its
		/// item.
		/// </summary>
		private void CallbackUpdateAsioDeviceSettings()
		{
			this._adm.AcceptComboBoxIndexChange = false;
			this.UpdateAudioDeviceComboBox(false);
			this.UpdateControlPanelButton();
			this.UpdateBufferSizeComboBox(false);
			this.UpdateSamplingRateComboBox(false);
			this.UpdateStereoOutComboBox(false);
			this._adm.AcceptComboBoxIndexChange = true;
		}

		private void InitializeAudioTab()
		{
			this._adm.AcceptComboBoxIndexChange = false;
			App.AudioEngine.AsioAudioDeviceUpdated += new AsioAudioDeviceUpdatedEventHandler(this.CallbackUpdateAsioDeviceSettings);
			if (this._adm.IsNoDevice())
			{
				this.xCmbAudioDevice.IsEnabled = false;
				this.xCmbStereoOutL.IsEnabled = false;
				this.xCmbStereoOutR.IsEnabled = false;
				this.xCmbSamplingRate.IsEnabled = false;
				this.xCmbBufferSize.IsEnabled = false;
				this.xBtnDevicePanel.IsEnabled = false;
			}
			if (App.AudioEngine != null && App.AudioEngine.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
			{
				this.xCmbAudioDevice.IsEnabled = false;
				this.xCmbStereoOutL.IsEnabled = false;
				this.xCmbStereoOutR.IsEnabled = false;
				this.xCmbSamplingRate.IsEnabled = false;
				this.xCmbBufferSize.IsEnabled = false;
				this.xBtnDevicePanel.IsEnabled = false;
			}
			if (App.AudioEngine != null && App.AudioEngine.ConnectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
			{
				this._adm.ReloadAudioDeviceList();
				if (0 < this._adm.GetAudioDeviceCount() && this._adm.IsNoDevice())
				{
					this._adm.AutoSelectDevice(null, true);
				}
			}
			this.UpdateAudioDeviceComboBox(true);
			this.UpdateControlPanelButton();
			this.UpdateStereoOutComboBox(true);
			this.UpdateBufferSizeComboBox(true);
			this.UpdateSamplingRateComboBox(true);
			this._adm.AcceptComboBoxIndexChange = true;
			this.MidiDeviceNames = MIDIInputDevice.DeviceNames;
		}

		private void InitializeViewTab()
		{
			VOCALOIDTrackColorIndex = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_VOCALOIDTrackColor;
			if (!UpdateTrackColorBorder(VSMTrackType.Midi))
			{
				return;
			}
			AudioTrackColorIndex = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_AudioTrackColor;
			if (!UpdateTrackColorBorder(VSMTrackType.Audio))
			{
				return;
			}
			UpdateMeasureOffsetText();
		}

		private void InitializeSettingTab()
		{
			// If the default voice cannot be resolved, the update checkboxes and the timeout
			// pulldown are still initialised.
			UpdateDefaultVoicePullDown();
			UpdateContentsUpdateCheckBox();
			UpdateEditorUpdateCheckBox();
			UpdateAPIServerTimeOutPullDown();
		}

		/// <summary>
		/// Returns false without saving when the needed dialog value is null or unusable. Otherwise
		/// it writes the setting only if it differs and then calls Save, even when nothing changed.
		/// The four channel, buffer and sampling cases write only in StandAlone mode and in other
		/// modes just save. Audio_Device returns false for a null AudioDevice in any mode.
		/// </summary>
		private bool UpdateUserSettings(PreferencesDlg.PreferenceItemType itemType)
		{
			switch (itemType)
			{
				case PreferencesDlg.PreferenceItemType.Audio_Device:
					{
						if (AudioDevice == null)
							return false;

						if (App.AudioEngine.ConnectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
						{
							if (this._adm.IsNoDevice())
							{
								return false;
							}
							// The device stored is the manager's current device, not the text
							// selected in the combo box.
							Ralleria.VOCALOID.AudioEngine.VEC.VEAudioDevice currentAudioDevice = this._adm.GetCurrentAudioDevice();
							if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Auidio_DeviceType != currentAudioDevice.device_type)
							{
								Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Auidio_DeviceType = currentAudioDevice.device_type;
							}
							// Rebuilds a System.Guid from the device's native GUID fields. In the
							// default unchecked context the casts to int and short keep the bit
							// pattern. The GUID is stored in its ToString form.
							Guid guid = new Guid((int)currentAudioDevice.guid.Data1, (short)currentAudioDevice.guid.Data2, (short)currentAudioDevice.guid.Data3, currentAudioDevice.guid.Data4);
							string text = guid.ToString();
							if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_DeviceGuid != text)
							{
								Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_DeviceGuid = text;
							}
						}
						break;
					}
				case PreferencesDlg.PreferenceItemType.Audio_StereoOutLeft:
					if (App.AudioEngine.ConnectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
					{
						if (StereoOutLeft == null)
							return false;

						// StereoOutChannelIndex(0) and (1) read the channels routed to the left
						// and right master outputs from the manager, not from the combo-box text.
						if ((long)Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_StereoOutL != this._adm.StereoOutChannelIndex(0))
						{
							Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_StereoOutL = (uint)this._adm.StereoOutChannelIndex(0);
						}
					}
					break;
				case PreferencesDlg.PreferenceItemType.Audio_StereoOutRight:
					if (App.AudioEngine.ConnectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
					{
						if (StereoOutRight == null)
							return false;
						if ((long)Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_StereoOutR != this._adm.StereoOutChannelIndex(1))
						{
							Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_StereoOutR = (uint)this._adm.StereoOutChannelIndex(1);
						}
					}
					break;
				case PreferencesDlg.PreferenceItemType.Audio_BufferSize:
					if (App.AudioEngine.ConnectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
					{
						if (BufferSize == null)
							return false;

						if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_BufferSize != BufferSize)
						{
							Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_BufferSize = BufferSize;
						}
					}
					break;
				case PreferencesDlg.PreferenceItemType.Audio_SamplingRate:
					if (App.AudioEngine.ConnectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
					{
						if (SamplingRate == null)
							return false;
						if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_SamplingRate != SamplingRate)
						{
							Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Audio_SamplingRate = SamplingRate;
						}
					}
					break;
				case PreferencesDlg.PreferenceItemType.View_VOCALOIDTrackColor:
					if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_VOCALOIDTrackColor != VOCALOIDTrackColorIndex)
					{
						Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_VOCALOIDTrackColor = VOCALOIDTrackColorIndex;
					}
					break;
				case PreferencesDlg.PreferenceItemType.View_AudioTrackColor:
					if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_AudioTrackColor != AudioTrackColorIndex)
					{
						Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_AudioTrackColor = AudioTrackColorIndex;
					}
					break;
				case PreferencesDlg.PreferenceItemType.View_MeasureOffset:
					{
						int v = 0;
						if (int.TryParse(MeasureOffsetString, out v))
						{
							if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_MeasureOffset != v)
							{
								Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_MeasureOffset = v;
							}
						}
						break;
					}
				// The new CompID is assigned before SetDefault is called. If SetDefault returns
				// false, the method returns before Save, so the assignment stays in memory until a
				// later Save writes it.
				case PreferencesDlg.PreferenceItemType.Setting_DefaultVoice:
					{
						if (DefaultVoice == null)
							return false;

						if (string.IsNullOrEmpty(DefaultVoice.CompID))
						{
							return false;
						}
						if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_DefaultVoiceCompID != DefaultVoice.CompID)
						{
							Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_DefaultVoiceCompID = DefaultVoice.CompID;

							if (!DefaultVoice.SetDefault())
								return false;
						}
						break;
					}
				case PreferencesDlg.PreferenceItemType.Setting_ContentsUpdate:
					if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Server_ContentCheckOnLaunching != IsCheckedContentUpdate)
					{
						Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Server_ContentCheckOnLaunching = IsCheckedContentUpdate;
					}
					break;
				case PreferencesDlg.PreferenceItemType.Setting_EditorUpdate:
					if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Server_AppVersionCheckOnLaunching != IsCheckedEditorUpdate)
					{
						Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Server_AppVersionCheckOnLaunching = IsCheckedEditorUpdate;
					}
					break;
				case PreferencesDlg.PreferenceItemType.Setting_ServerTimeout:
					if (Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Server_ServerAPITimeout != APIServerTimeOutSec)
					{
						Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Server_ServerAPITimeout = APIServerTimeOutSec;
						// Runs only when the saved timeout actually changes.
						VSGMain.updateAPIServerTimeout();
					}
					break;
				default:
					return false;
			}
			Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Save();
			return true;
		}

		/// <summary>
		/// Builds the device list by connect mode. ReWireSlave shows one resource string and VST or
		/// VSTWithReWire show one fixed entry; both are disabled. StandAlone with devices lists
		/// every DisplayName, selects the current device and enables the pulldown. Otherwise
		/// StandAlone shows a disabled "No Device". Any other mode leaves the list empty and
		/// AudioDevice null, so the persist step below returns false.
		/// </summary>
		private void UpdateAudioDeviceComboBox(bool isInitialize = false)
		{
			string selected = null;
			bool isEnabled = false;
			List<string> list = new List<string>();
			Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode connectMode = App.AudioEngine.ConnectMode;
			if (connectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.ReWireSlave)
			{
				if (connectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VST || connectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VSTWithReWire)
				{
					string text = string.Format("", Array.Empty<object>());
					list.Add(text);
					selected = text;
					isEnabled = false;
				}
				else
				{
					if (connectMode == Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
					{
						bool flag = false;
						if (0 < this._adm.GetAudioDeviceCount() && !this._adm.IsNoDevice())
						{
							flag = true;
						}
						if (flag)
						{
							for (int i = 0; i < this._adm.GetAudioDeviceCount(); i++)
							{
								string item = this._adm.GetAudioDevice(i).DisplayName();
								list.Add(item);
							}
							selected = this._adm.GetCurrentAudioDevice().DisplayName();
							isEnabled = true;
						}
						else
						{
							string item2 = "No Device";
							list.Add(item2);
							selected = item2;
							isEnabled = false;
						}
					}
				}
			}
			else
			{
				string item3 = string.Format("{0}", Ralleria.VOCALOID.VOCALOID5.Properties.Resources.PreferencesDlg_Audio_AudioDevice_ConnectingToReWire);
				list.Add(item3);
				selected = item3;
				isEnabled = false;
			}
			// A new list is assigned instead of editing the bound one, so the property change is
			// seen. The selection is set afterwards, so it can match an item in the new list.
			this.AudioDeviceList.Clear();
			this.AudioDeviceList = list;
			this.IsEnabledAudioDevicePulldown = isEnabled;
			this.AudioDevice = selected;
			if (!isInitialize)
			{
				this.UpdateUserSettings(PreferencesDlg.PreferenceItemType.Audio_Device);
			}
		}

		/// <summary>
		/// Enables the panel button when the manager reports AudioDevicePanelEnabled.
		/// </summary>
		private void UpdateControlPanelButton()
		{
			this.xBtnDevicePanel.IsEnabled = this._adm.AudioDevicePanelEnabled();
		}

		/// <summary>
		/// Both pulldowns offer the same channel names. Each is enabled only when the manager finds
		/// a channel routed to its side, meaning StereoOutChannelIndex does not return -1.
		/// </summary>
		private void UpdateStereoOutComboBox(bool isInitialize = false)
		{
			this.StereoOutLeftList.Clear();
			this.StereoOutLeftList = this._adm.StereoOutChannelNames();
			this.IsEnabledStereoOutLeftPulldown = (this._adm.StereoOutChannelIndex(0) != -1);
			this.StereoOutLeft = this._adm.StereoOutChannelName(0);
			this.StereoOutRightList.Clear();
			this.StereoOutRightList = this._adm.StereoOutChannelNames();
			this.IsEnabledStereoOutRightPulldown = (this._adm.StereoOutChannelIndex(1) != -1);
			this.StereoOutRight = this._adm.StereoOutChannelName(1);
			if (!isInitialize)
			{
				this.UpdateUserSettings(PreferencesDlg.PreferenceItemType.Audio_StereoOutLeft);
				this.UpdateUserSettings(PreferencesDlg.PreferenceItemType.Audio_StereoOutRight);
			}
		}

		/// <summary>
		/// Outside StandAlone, or with no device, shows a disabled "-". For device_type 1 it offers
		/// every DSBufferSizes entry and selects the one equal to buffer_sample. If none matches,
		/// BufferSize stays null and persisting returns false. Any other device type shows only the
		/// current buffer_sample, disabled.
		/// </summary>
		private void UpdateBufferSizeComboBox(bool isInitialize = false)
		{
			string selected = null;
			bool isEnabled = false;
			List<string> list = new List<string>();
			if (App.AudioEngine.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
			{
				string item = "-";
				list.Add(item);
				selected = item;
				isEnabled = false;
			}
			else if (this._adm.IsNoDevice())
			{
				string item2 = "-";
				list.Add(item2);
				selected = item2;
				isEnabled = false;
			}
			else if (this._adm.AudioDeviceConfig.device_type == 1u)
			{
				for (int i = 0; i < AudioDeviceManager.DSBufferSizes.Length; i++)
				{
					string text = string.Format("{0}", AudioDeviceManager.DSBufferSizes[i]);
					list.Add(text);
					if (this._adm.AudioDeviceConfig.buffer_sample == AudioDeviceManager.DSBufferSizes[i])
					{
						selected = text;
					}
				}
				isEnabled = true;
			}
			else
			{
				string item3 = string.Format("{0}", this._adm.AudioDeviceConfig.buffer_sample);
				list.Add(item3);
				selected = item3;
				isEnabled = false;
			}
			this.BufferSizeList.Clear();
			this.BufferSizeList = list;
			this.IsEnabledBufferSizePulldown = isEnabled;
			this.BufferSize = selected;
			if (!isInitialize)
			{
				this.UpdateUserSettings(PreferencesDlg.PreferenceItemType.Audio_BufferSize);
			}
		}

		/// <summary>
		/// Outside StandAlone, shows the configured rate, disabled. In StandAlone with a device
		/// reporting at least one rate, it lists each rate from GetCurrentDeviceSamplingRate.
		/// Example: rates 44100 and 48000 with a configured 48000 give two entries with "48000"
		/// selected. A configured rate not in the list leaves SamplingRate null.
		/// </summary>
		private void UpdateSamplingRateComboBox(bool isInitialize = false)
		{
			string selected = null;
			bool isEnabled = false;
			List<string> list = new List<string>();
			if (App.AudioEngine.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.StandAlone)
			{
				string item = string.Format("{0}", this._adm.AudioDeviceConfig.sample_rate);
				list.Add(item);
				selected = item;
				isEnabled = false;
			}
			else if (!this._adm.IsNoDevice() && this._adm.GetCurrentAudioDevice().sri.sample_rate_count > 0u)
			{
				for (int i = 0; i < this._adm.GetCurrentAudioDevice().sri.sample_rate_count; i++)
				{
					uint currentDeviceSamplingRate = this._adm.GetCurrentDeviceSamplingRate(i);
					string text = string.Format("{0}", currentDeviceSamplingRate);
					list.Add(text);
					if (this._adm.AudioDeviceConfig.sample_rate == currentDeviceSamplingRate)
					{
						selected = text;
					}
				}
				isEnabled = true;
			}
			else
			{
				string item2 = "-";
				list.Add(item2);
				selected = item2;
				isEnabled = false;
			}
			this.SamplingRateList.Clear();
			this.SamplingRateList = list;
			this.IsEnabledSamplingRatePulldown = isEnabled;
			this.SamplingRate = selected;
			if (!isInitialize)
			{
				this.UpdateUserSettings(PreferencesDlg.PreferenceItemType.Audio_SamplingRate);
			}
		}

		/// <summary>
		/// Ignores an index outside the device count and calls during a guarded rebuild. The first
		/// config read is kept so it can be restored if applying the new device fails. The play
		/// state is sampled, so playback restarts at the end if it was running.
		/// </summary>
		private void AudioDeviceSelectionChanged(int index)
		{
			if (index == -1 || this._adm.GetAudioDeviceCount() <= index)
			{
				return;
			}
			if (!this._adm.AcceptComboBoxIndexChange)
			{
				return;
			}
			// Device info for the chosen index is reloaded before the config is read and edited.
			this._adm.ReloadAudioDeviceInfo(index);
			this._adm.AcceptComboBoxIndexChange = false;
			Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig audioDeviceConfig = this._adm.AudioDeviceConfig;
			int num = VEC.VECIsPlaying();
			Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig audioDeviceConfig2 = this._adm.AudioDeviceConfig;
			// The working config takes the chosen device's type and GUID. SetupDefaultChannel
			// resets its channel layout. For device_type 1 the buffer is also set to the fourth
			// DSBufferSizes entry.
			audioDeviceConfig2.device_type = this._adm.GetAudioDevice(index).device_type;
			audioDeviceConfig2.guid = this._adm.GetAudioDevice(index).guid;
			AudioDeviceManager.SetupDefaultChannel(ref audioDeviceConfig2);
			if (audioDeviceConfig2.device_type == 1u)
			{
				audioDeviceConfig2.buffer_sample = AudioDeviceManager.DSBufferSizes[3];
			}
			this._adm.AudioDeviceConfig = audioDeviceConfig2;
			// On failure an error box is shown, the saved config is restored and the device list
			// is rebuilt. The dependent combo boxes below are rebuilt on either path.
			if (!this._adm.UpdateSamplingRateAndSetDeviceConfig())
			{
				MessageBoxDeliverer.GeneralError(this, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_AudioDevice_FailedToSet);
				this._adm.AudioDeviceConfig = audioDeviceConfig;
				this.UpdateAudioDeviceComboBox(false);
			}
			this.UpdateControlPanelButton();
			this.UpdateStereoOutComboBox(false);
			this.UpdateSamplingRateComboBox(false);
			this.UpdateBufferSizeComboBox(false);
			if (num != 0)
			{
				VEC.VECPlayStart();
			}
			this._adm.AcceptComboBoxIndexChange = true;
		}

		/// <summary>
		/// Routes the chosen channel to the left output by swapping sources. The channel currently
		/// on the left takes the chosen channel's old source, and the chosen channel gets source 0.
		/// Example: ch0 has source 0 and ch1 has source 1; picking index 1 gives ch1 source 0 and
		/// ch0 source 1, so left and right swap. Picking the channel already on the left changes
		/// nothing.
		/// </summary>
		private void StereoOutLSelectionChanged(int index)
		{
			if (index < 0)
			{
				return;
			}
			if (!this._adm.AcceptComboBoxIndexChange)
			{
				return;
			}
			this._adm.AcceptComboBoxIndexChange = false;
			int num = VEC.VECIsPlaying();
			// num2 stays 0 when no channel is on the left. Then channel 0, if present, takes the
			// displaced source.
			int indexWithMasterLR = this._adm.AudioDeviceConfig.ci.GetIndexWithMasterLR(0);
			uint num2 = 0u;
			if (indexWithMasterLR != -1)
			{
				num2 = this._adm.AudioDeviceConfig.ci.channels[indexWithMasterLR].channel_index;
			}
			uint channel_source = 0u;
			int indexWithChannelIndex = this._adm.AudioDeviceConfig.ci.GetIndexWithChannelIndex((uint)index);
			if (indexWithChannelIndex != -1)
			{
				channel_source = this._adm.AudioDeviceConfig.ci.channels[indexWithChannelIndex].channel_source;
				this._adm.AudioDeviceConfig.ci.channels[indexWithChannelIndex].channel_source = 0u;
			}
			int indexWithChannelIndex2 = this._adm.AudioDeviceConfig.ci.GetIndexWithChannelIndex(num2);
			if (indexWithChannelIndex2 != -1)
			{
				this._adm.AudioDeviceConfig.ci.channels[indexWithChannelIndex2].channel_source = channel_source;
			}
			// The combo boxes are rebuilt from the applied config only if SetDeviceConfig
			// succeeds.
			if (this._adm.SetDeviceConfig())
			{
				this.UpdateStereoOutComboBox(false);
			}
			else
			{
				return;
			}
			if (num != 0)
			{
				VEC.VECPlayStart();
			}
			this._adm.AcceptComboBoxIndexChange = true;
		}

		/// <summary>
		/// Mirror of the left-channel handler. It looks up the right master through
		/// GetIndexWithMasterLR(1) and gives the chosen channel source 1. The rebuild and playback
		/// restart follow whatever SetDeviceConfig returns.
		/// </summary>
		private void StereoOutRSelectionChanged(int index)
		{
			if (index < 0)
			{
				return;
			}
			if (!this._adm.AcceptComboBoxIndexChange)
			{
				return;
			}
			this._adm.AcceptComboBoxIndexChange = false;
			int num = VEC.VECIsPlaying();
			uint num2 = 0u;
			int indexWithMasterLR = this._adm.AudioDeviceConfig.ci.GetIndexWithMasterLR(1);
			if (indexWithMasterLR != -1)
			{
				num2 = this._adm.AudioDeviceConfig.ci.channels[indexWithMasterLR].channel_index;
			}
			uint channel_source = 0u;
			int indexWithChannelIndex = this._adm.AudioDeviceConfig.ci.GetIndexWithChannelIndex((uint)index);
			if (indexWithChannelIndex != -1)
			{
				channel_source = this._adm.AudioDeviceConfig.ci.channels[indexWithChannelIndex].channel_source;
				this._adm.AudioDeviceConfig.ci.channels[indexWithChannelIndex].channel_source = 1u;
			}
			int indexWithChannelIndex2 = this._adm.AudioDeviceConfig.ci.GetIndexWithChannelIndex(num2);
			if (indexWithChannelIndex2 != -1)
			{
				this._adm.AudioDeviceConfig.ci.channels[indexWithChannelIndex2].channel_source = channel_source;
			}
			if (this._adm.SetDeviceConfig())
			{
				this.UpdateStereoOutComboBox(false);
			}
			if (num != 0)
			{
				VEC.VECPlayStart();
			}
			this._adm.AcceptComboBoxIndexChange = true;
		}

		/// <summary>
		/// Does nothing for device_type 0. The combo index is used directly into DSBufferSizes, so
		/// it relies on the list order built by UpdateBufferSizeComboBox for device_type 1.
		/// </summary>
		private void BufferSizeSelectionChanged(int index)
		{
			if (index < 0)
			{
				return;
			}
			if (!this._adm.AcceptComboBoxIndexChange)
			{
				return;
			}
			if (this._adm.AudioDeviceConfig.device_type == 0u)
			{
				return;
			}
			this._adm.AcceptComboBoxIndexChange = false;
			int num = VEC.VECIsPlaying();
			Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig audioDeviceConfig = this._adm.AudioDeviceConfig;
			audioDeviceConfig.buffer_sample = AudioDeviceManager.DSBufferSizes[index];
			this._adm.AudioDeviceConfig = audioDeviceConfig;
			if (!this._adm.SetDeviceConfig())
			{
				return;
			}
			if (num != 0)
			{
				VEC.VECPlayStart();
			}
			this._adm.AcceptComboBoxIndexChange = true;
		}

		/// <summary>
		/// Applies the chosen rate. On success the buffer-size and stereo-out lists are rebuilt
		/// from the new config. On failure an error box is shown, the previous rate is written
		/// back, SetDeviceConfig is called again and the sampling list is rebuilt.
		/// </summary>
		private void SamplingRateSelectionChanged(int index)
		{
			if (index < 0)
			{
				return;
			}
			if (!this._adm.AcceptComboBoxIndexChange)
			{
				return;
			}
			this._adm.AcceptComboBoxIndexChange = false;
			uint sample_rate = this._adm.AudioDeviceConfig.sample_rate;
			int num = VEC.VECIsPlaying();
			Ralleria.VOCALOID.AudioEngine.VEC.VEDeviceConfig audioDeviceConfig = this._adm.AudioDeviceConfig;
			audioDeviceConfig.sample_rate = this._adm.GetCurrentDeviceSamplingRate(index);
			this._adm.AudioDeviceConfig = audioDeviceConfig;
			if (this._adm.SetDeviceConfig())
			{
				this.UpdateBufferSizeComboBox(false);
				this.UpdateStereoOutComboBox(false);
			}
			else
			{
				MessageBoxDeliverer.GeneralError(this, Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_AudioDevice_FailedToSet);
				audioDeviceConfig = this._adm.AudioDeviceConfig;
				audioDeviceConfig.sample_rate = sample_rate;
				this._adm.AudioDeviceConfig = audioDeviceConfig;
				this._adm.SetDeviceConfig();
				this.UpdateSamplingRateComboBox(false);
			}
			if (num != 0)
			{
				VEC.VECPlayStart();
			}
			this._adm.AcceptComboBoxIndexChange = true;
		}

		/// <summary>
		/// Reads the saved colour index for the track type; Midi uses the first setting and every
		/// other type uses the audio one. A saved -1 returns false, and InitializeViewTab then
		/// stops before loading the later items.
		/// </summary>
		private bool UpdateTrackColorBorder(VSMTrackType trackType)
		{
			int num = 0;
			if (trackType == VSMTrackType.Midi)
			{
				num = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_VOCALOIDTrackColor;
			}
			else
			{
				num = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_AudioTrackColor;
			}
			if (num == -1)
			{
				return false;
			}
			return this.UpdateTrackColorBorderByColorIndex(num, trackType);
		}

		/// <summary>
		/// Paints the border with the colour that TrackColorTable gives for the index, then
		/// persists it. The index is compared with the setting inside UpdateUserSettings, so the
		/// caller must have set the matching index property first. Only -1 is rejected here.
		/// </summary>
		private bool UpdateTrackColorBorderByColorIndex(int colorIndex, VSMTrackType trackType)
		{
			if (colorIndex == -1)
			{
				return false;
			}
			System.Windows.Media.Color trackColor = TrackColorTable.GetTrackColor(colorIndex);
			if (trackType == VSMTrackType.Midi)
			{
				this.xBorderDefMIDIColor.Background = new System.Windows.Media.SolidColorBrush(trackColor);
				if (!this.UpdateUserSettings(PreferencesDlg.PreferenceItemType.View_VOCALOIDTrackColor))
				{
					return false;
				}
			}
			else
			{
				this.xBorderDefAudioColor.Background = new System.Windows.Media.SolidColorBrush(trackColor);
				if (!this.UpdateUserSettings(PreferencesDlg.PreferenceItemType.View_AudioTrackColor))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Loads the saved offset and passes it through the same clamp-and-save path as user edits.
		/// </summary>
		private bool UpdateMeasureOffsetText()
		{
			int value = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Application_MeasureOffset;
			return this.SetMeasureOffsetText(value);
		}

		/// <summary>
		/// Clamps to the range -5000 to 5000; for example -6000 becomes -5000 and 6000 becomes
		/// 5000. The text is written to MeasureOffsetString, re-parsed as a check and then
		/// persisted.
		/// </summary>
		private bool SetMeasureOffsetText(int value)
		{
			if (value < -5000)
			{
				value = -5000;
			}
			if (5000 < value)
			{
				value = 5000;
			}
			string text = value.ToString();
			if (string.IsNullOrEmpty(text))
			{
				text = 0.ToString();
			}
			this.MeasureOffsetString = text;
			int num = 0;
			if (!int.TryParse(this.MeasureOffsetString, out num))
			{
				return false;
			}
			return this.UpdateUserSettings(PreferencesDlg.PreferenceItemType.View_MeasureOffset);
		}

		/// <summary>
		/// Replaces the voice list, then selects the first entry whose CompID equals the view
		/// model's default voice. It returns false, leaving DefaultVoice unchanged, when there is
		/// no default voice or its CompID is empty.
		/// </summary>
		private bool UpdateDefaultVoicePullDown()
		{
			this.AllVoiceList.Clear();
			this.AllVoiceList = this.GetAllVoices();
			VoiceBank defaultVoiceBank = this._vm.GetDefaultVoiceBank();
			if (defaultVoiceBank == null)
				return false;

			if (string.IsNullOrEmpty(defaultVoiceBank.CompID))
			{
				return false;
			}
			int num = -1;
			for (int i = 0; i < this.AllVoiceList.Count; i++)
			{
				if (this.AllVoiceList[i].CompID == defaultVoiceBank.CompID)
				{
					num = i;
					break;
				}
			}
			// If the default voice is missing from the list, the pulldown stays unselected.
			if (num == -1)
			{
				return false;
			}
			this.DefaultVoice = this.AllVoiceList[num];
			return true;
		}

		/// <summary>
		/// Collects every non-null voice bank by index from the database manager and sorts them by
		/// name. Returns null when App.DatabaseManager is null.
		/// </summary>
		private List<VoiceBank> GetAllVoices()
		{
			DatabaseManager manager = App.DatabaseManager;
			if (manager == null)
				return null;
			List<VoiceBank> list = new List<VoiceBank>();
			for (ulong num = manager.NumVoiceBanks, num2 = 0UL; num2 < num; num2 += 1UL)
			{
				VoiceBank voiceBankByIndex = manager.GetVoiceBankByIndex(num2);
				if (voiceBankByIndex != null)
				{
					list.Add(voiceBankByIndex);
				}
			}
			// List.Sort is not stable, so voices whose names compare equal may appear in any
			// order.
			list.Sort(new Comparison<VoiceBank>(this.CompareVoiceBankName));
			return list;
		}

		/// <summary>
		/// Compares names ordinally, ignoring case. A null on either side counts as equal.
		/// </summary>
		private int CompareVoiceBankName(VoiceBank voiceBankX, VoiceBank voiceBankY)
		{
			if (voiceBankX == null || voiceBankY == null)
			{
				return 0;
			}
			return string.Compare(voiceBankX.Name, voiceBankY.Name, StringComparison.OrdinalIgnoreCase);
		}

		private void UpdateContentsUpdateCheckBox()
		{
			IsCheckedContentUpdate = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Server_ContentCheckOnLaunching;
		}

		private void UpdateEditorUpdateCheckBox()
		{
			IsCheckedEditorUpdate = Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Server_AppVersionCheckOnLaunching;
		}

		/// <summary>
		/// The property is nulled first because assigning the same array reference again would not
		/// count as a change, and bindings would not refresh.
		/// </summary>
		private void UpdateAPIServerTimeOutPullDown()
		{
			this.APIServerTimeOutSecList = null;
			this.APIServerTimeOutSecList = this._APIServerTimeOutSecList;
			this.SetAPIServerTimeOutSec(Ralleria.VOCALOID.VOCALOID5.Properties.Settings.Default.Server_ServerAPITimeout);
		}

		/// <summary>
		/// Keeps the saved seconds only if they appear in _APIServerTimeOutSecList; otherwise 3 is
		/// used. Example: a saved 10 stays 10, while a saved 15 becomes 3. It then persists the
		/// value, so a replaced value is written back.
		/// </summary>
		private void SetAPIServerTimeOutSec(int sec)
		{
			int num = sec;
			bool flag = false;
			for (int i = 0; i < this._APIServerTimeOutSecList.Length; i++)
			{
				if (this._APIServerTimeOutSecList[i] == sec)
				{
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				num = 3;
			}
			if (this.APIServerTimeOutSec != num)
			{
				this.APIServerTimeOutSec = num;
			}
			this.UpdateUserSettings(PreferencesDlg.PreferenceItemType.Setting_ServerTimeout);
		}
		/// <summary>
		/// LoadComponent parses the markup for this instance and calls Connect for each named
		/// element or hooked event. The _contentLoaded flag makes repeated calls do nothing.
		/// </summary>
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocater = new Uri("/VOCALOID5;component/mainwindow/dialogs/preferencesdlg.xaml", UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}
		[System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			// Each connection id matches one element in the markup, in document order. The ids and
			// casts must stay in step with the XAML, or a cast will throw when the markup loads.
			switch (connectionId)
			{
				case 1:
					xPreferencesDlg = (PreferencesDlg)target;
					return;
				case 2:
					xTabControl = (TabControl)target;
					return;
				case 3:
					xAudioTab = (TabItem)target;
					return;
				case 4:
					xCmbAudioDevice = (ComboBox)target;
					// All five audio combo boxes share AudioCmbSelectionChanged, which tells them
					// apart by Name.
					xCmbAudioDevice.SelectionChanged += new SelectionChangedEventHandler(AudioCmbSelectionChanged);
					return;
				case 5:
					xBtnDevicePanel = (Button)target;
					xBtnDevicePanel.Click += new RoutedEventHandler(OnPanelButtonClick);
					return;
				case 6:
					xCmbStereoOutL = (ComboBox)target;
					xCmbStereoOutL.SelectionChanged += new SelectionChangedEventHandler(AudioCmbSelectionChanged);
					return;
				case 7:
					xCmbStereoOutR = (ComboBox)target;
					xCmbStereoOutR.SelectionChanged += new SelectionChangedEventHandler(AudioCmbSelectionChanged);
					return;
				case 8:
					xCmbBufferSize = (ComboBox)target;
					xCmbBufferSize.SelectionChanged += new SelectionChangedEventHandler(AudioCmbSelectionChanged);
					return;
				case 9:
					xCmbSamplingRate = (ComboBox)target;
					xCmbSamplingRate.SelectionChanged += new SelectionChangedEventHandler(AudioCmbSelectionChanged);
					return;
				case 10:
					xViewTab = (TabItem)target;
					return;
				case 11:
					xBorderDefMIDIColor = (Border)target;
					xBorderDefMIDIColor.MouseLeftButtonDown += new MouseButtonEventHandler(xBorderDefMIDIColor_MouseLeftButtonDown);
					return;
				case 12:
					xMIDITrackColorSelectPopup = (DefaultColorSelectPopup)target;
					xMIDITrackColorSelectPopup.Closed += new EventHandler(xMIDITrackColorSelectPopup_Closed);
					return;
				case 13:
					xBorderDefAudioColor = (Border)target;
					xBorderDefAudioColor.MouseLeftButtonDown += new MouseButtonEventHandler(xBorderDefAudioColor_MouseLeftButtonDown);
					return;
				case 14:
					xAudioTrackColorSelectPopup = (DefaultColorSelectPopup)target;
					xAudioTrackColorSelectPopup.Closed += new EventHandler(xAudioTrackColorSelectPopup_Closed);
					return;
				case 15:
					xTextBoxMeasureOffset = (TextBox)target;
					xTextBoxMeasureOffset.PreviewTextInput += new TextCompositionEventHandler(xTextBoxMeasureOffset_PreviewTextInput);
					xTextBoxMeasureOffset.KeyDown += new KeyEventHandler(xTextBoxMeasureOffset_KeyDown);
					xTextBoxMeasureOffset.LostFocus += new RoutedEventHandler(xTextBoxMeasureOffset_LostFocus);
					return;
				case 16:
					xMeasureOffsetUpButton = (Button)target;
					xMeasureOffsetUpButton.Click += new RoutedEventHandler(xMeasureOffsetButton_Click);
					return;
				case 17:
					xMeasureOffsetDownButton = (Button)target;
					xMeasureOffsetDownButton.Click += new RoutedEventHandler(xMeasureOffsetButton_Click);
					return;
				case 18:
					xSettingTab = (TabItem)target;
					return;
				case 19:
					xCmbDefaultVoice = (ComboBox)target;
					xCmbDefaultVoice.SelectionChanged += new SelectionChangedEventHandler(xCmbDefaultVoice_SelectionChanged);
					return;
				case 20:
					xCheckBox_ContentUpdates = (CheckBox)target;
					// Hooking both Checked and Unchecked makes either state change persist the
					// checkbox.
					xCheckBox_ContentUpdates.Checked += new RoutedEventHandler(xCheckBox_ContentUpdates_IsCheckedChanged);
					xCheckBox_ContentUpdates.Unchecked += new RoutedEventHandler(xCheckBox_ContentUpdates_IsCheckedChanged);
					return;
				case 21:
					xCheckBox_EditorUpdates = (CheckBox)target;
					xCheckBox_EditorUpdates.Checked += new RoutedEventHandler(xCheckBox_EditorUpdates_IsCheckedChanged);
					xCheckBox_EditorUpdates.Unchecked += new RoutedEventHandler(xCheckBox_EditorUpdates_IsCheckedChanged);
					return;
				case 22:
					xCmbDAPIServerTimeOut = (ComboBox)target;
					xCmbDAPIServerTimeOut.SelectionChanged += new SelectionChangedEventHandler(xCmbDAPIServerTimeOut_SelectionChanged);
					return;
				// An unknown id only marks the content as loaded.
				default:
					this._contentLoaded = true;
					return;
			}
		}
		/// <summary>
		/// Creates a delegate of the requested type bound to this instance, looking the handler
		/// method up by name.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}
	}
}
