/*
 * Code-behind for an equalizer effect panel. It shows a high-pass switch and ten band parameters,
 * and keeps each one in sync with the audio effect in both directions. Each band has two double
 * dependency properties. The Value property commits its normalized value through CommitVsmValue,
 * and the Preview property sends it straight to EffectBlock.SetParameterValue without committing;
 * both then redraw xEQGraph. Values arriving from the effect enter through
 * OnUpdateAudioEffectValue. Initialize(effect) must run before the panel is used, because it sets
 * the base-class members and parameter dictionary that every handler relies on; Terminate undoes
 * the subscriptions and converters it set up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Ralleria.VOCALOID.VOCALOID5.AudioEffect;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
	/// <summary>
	/// Equalizer.xaml の相互作用ロジック
	/// </summary>
	public partial class Equalizer : EffectBase
	{
		/// <summary>
		/// Constant effect kind reported through EffectType; it also feeds the GUID lookup below.
		/// </summary>
		private const VEM.WEffectController.Type _effectType = VEM.WEffectController.Type.EQ;
		/// <summary>
		/// Looked up once per instance from the constant type. Every Preview handler passes it to
		/// EffectBlock.SetParameterValue to pick the effect whose parameter is written.
		/// </summary>
		private readonly string _effectGuid = VEM.WEffectController.GetGuid(_effectType);

		/// <summary>
		/// Members are numbered 0 to 10 in the order written, so HPSwitch is 0, HSHFreq is 1 and
		/// LSHGain is 10. These integers are cast to int or uint and passed as parameter indices to
		/// AddParameterDictionary, DefaultParamNormalized, NormalizedParamToPlain and the Vsm
		/// getters. Reordering or inserting members would therefore bind every control to a
		/// different effect parameter.
		/// </summary>
		public enum ParamIndex : int
		{
			HPSwitch, HSHFreq, HSHGain, LMFreq, LMGain, LMQ, HMFreq, HMGain, HMQ, LSHFreq, LSHGain,
		}

		/// <summary>
		/// Override that returns the constant type, so the base class can ask which effect kind
		/// this panel edits.
		/// </summary>
		public override VEM.WEffectController.Type EffectType
		{
			get { return _effectType; }
		}

		public override string EffectGuid
		{
			get { return _effectGuid; }
		}

		/// <summary>
		/// Boolean view of parameter 0 with a default of false. Its change callback turns the bool
		/// into a plain 1 or 0 and commits it.
		/// </summary>
		public static readonly DependencyProperty HPSwitchProperty =
			DependencyProperty.Register("HPSwitch", typeof(bool), typeof(Equalizer),
				new PropertyMetadata(false, (d, e) => (d as Equalizer).HPSwitchPropertyChanged(e)));

		public bool HPSwitch
		{
			set { SetValue(HPSwitchProperty, value); }
			get { return (bool)GetValue(HPSwitchProperty); }
		}

		/// <summary>
		/// Preview properties hold a live normalized value, such as the value during a slider drag.
		/// Changing one writes directly to the effect block and redraws the graph, but does not
		/// call CommitVsmValue.
		/// </summary>
		public static readonly DependencyProperty HSHFreqValuePreviewProperty =
			DependencyProperty.Register("HSHFreqValuePreview", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).HSHFreqValuePreviewPropertyChanged(e)));

		public double HSHFreqValuePreview
		{
			set { SetValue(HSHFreqValuePreviewProperty, value); }
			get { return (double)GetValue(HSHFreqValuePreviewProperty); }
		}

		/// <summary>
		/// Value properties hold the committed normalized value. Changing one calls CommitVsmValue
		/// only when it differs from what GetVsmNormalizedValue already reports, which stops values
		/// echoed back from the effect from being committed again.
		/// </summary>
		public static readonly DependencyProperty HSHFreqValueProperty =
			DependencyProperty.Register("HSHFreqValue", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).HSHFreqValuePropertyChanged(e)));

		public double HSHFreqValue
		{
			set { SetValue(HSHFreqValueProperty, value); }
			get { return (double)GetValue(HSHFreqValueProperty); }
		}

		public static readonly DependencyProperty HSHGainValuePreviewProperty =
			DependencyProperty.Register("HSHGainValuePreview", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).HSHGainValuePreviewPropertyChanged(e)));

		public double HSHGainValuePreview
		{
			set { SetValue(HSHGainValuePreviewProperty, value); }
			get { return (double)GetValue(HSHGainValuePreviewProperty); }
		}

		public static readonly DependencyProperty HSHGainValueProperty =
			DependencyProperty.Register("HSHGainValue", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).HSHGainValuePropertyChanged(e)));

		public double HSHGainValue
		{
			set { SetValue(HSHGainValueProperty, value); }
			get { return (double)GetValue(HSHGainValueProperty); }
		}

		public static readonly DependencyProperty LMFreqValuePreviewProperty =
			DependencyProperty.Register("LMFreqValuePreview", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).LMFreqValuePreviewPropertyChanged(e)));

		public double LMFreqValuePreview
		{
			set { SetValue(LMFreqValuePreviewProperty, value); }
			get { return (double)GetValue(LMFreqValuePreviewProperty); }
		}

		public static readonly DependencyProperty LMFreqValueProperty =
			DependencyProperty.Register("LMFreqValue", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).LMFreqValuePropertyChanged(e)));

		public double LMFreqValue
		{
			set { SetValue(LMFreqValueProperty, value); }
			get { return (double)GetValue(LMFreqValueProperty); }
		}

		public static readonly DependencyProperty LMGainValuePreviewProperty =
			DependencyProperty.Register("LMGainValuePreview", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).LMGainValuePreviewPropertyChanged(e)));

		public double LMGainValuePreview
		{
			set { SetValue(LMGainValuePreviewProperty, value); }
			get { return (double)GetValue(LMGainValuePreviewProperty); }
		}

		public static readonly DependencyProperty LMGainValueProperty =
			DependencyProperty.Register("LMGainValue", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).LMGainValuePropertyChanged(e)));

		public double LMGainValue
		{
			set { SetValue(LMGainValueProperty, value); }
			get { return (double)GetValue(LMGainValueProperty); }
		}

		public static readonly DependencyProperty LMQValuePreviewProperty =
			DependencyProperty.Register("LMQValuePreview", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).LMQValuePreviewPropertyChanged(e)));

		public double LMQValuePreview
		{
			set { SetValue(LMQValuePreviewProperty, value); }
			get { return (double)GetValue(LMQValuePreviewProperty); }
		}

		public static readonly DependencyProperty LMQValueProperty =
			DependencyProperty.Register("LMQValue", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).LMQValuePropertyChanged(e)));

		public double LMQValue
		{
			set { SetValue(LMQValueProperty, value); }
			get { return (double)GetValue(LMQValueProperty); }
		}

		public static readonly DependencyProperty HMFreqValuePreviewProperty =
			DependencyProperty.Register("HMFreqValuePreview", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).HMFreqValuePreviewPropertyChanged(e)));

		public double HMFreqValuePreview
		{
			set { SetValue(HMFreqValuePreviewProperty, value); }
			get { return (double)GetValue(HMFreqValuePreviewProperty); }
		}

		public static readonly DependencyProperty HMFreqValueProperty =
			DependencyProperty.Register("HMFreqValue", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).HMFreqValuePropertyChanged(e)));

		public double HMFreqValue
		{
			set { SetValue(HMFreqValueProperty, value); }
			get { return (double)GetValue(HMFreqValueProperty); }
		}

		public static readonly DependencyProperty HMGainValuePreviewProperty =
			DependencyProperty.Register("HMGainValuePreview", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).HMGainValuePreviewPropertyChanged(e)));

		public double HMGainValuePreview
		{
			set { SetValue(HMGainValuePreviewProperty, value); }
			get { return (double)GetValue(HMGainValuePreviewProperty); }
		}

		public static readonly DependencyProperty HMGainValueProperty =
			DependencyProperty.Register("HMGainValue", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).HMGainValuePropertyChanged(e)));

		public double HMGainValue
		{
			set { SetValue(HMGainValueProperty, value); }
			get { return (double)GetValue(HMGainValueProperty); }
		}

		public static readonly DependencyProperty HMQValuePreviewProperty =
			DependencyProperty.Register("HMQValuePreview", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).HMQValuePreviewPropertyChanged(e)));

		public double HMQValuePreview
		{
			set { SetValue(HMQValuePreviewProperty, value); }
			get { return (double)GetValue(HMQValuePreviewProperty); }
		}

		public static readonly DependencyProperty HMQValueProperty =
			DependencyProperty.Register("HMQValue", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).HMQValuePropertyChanged(e)));

		public double HMQValue
		{
			set { SetValue(HMQValueProperty, value); }
			get { return (double)GetValue(HMQValueProperty); }
		}

		public static readonly DependencyProperty LSHFreqValuePreviewProperty =
			DependencyProperty.Register("LSHFreqValuePreview", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).LSHFreqValuePreviewPropertyChanged(e)));

		public double LSHFreqValuePreview
		{
			set { SetValue(LSHFreqValuePreviewProperty, value); }
			get { return (double)GetValue(LSHFreqValuePreviewProperty); }
		}

		public static readonly DependencyProperty LSHFreqValueProperty =
			DependencyProperty.Register("LSHFreqValue", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).LSHFreqValuePropertyChanged(e)));

		public double LSHFreqValue
		{
			set { SetValue(LSHFreqValueProperty, value); }
			get { return (double)GetValue(LSHFreqValueProperty); }
		}

		public static readonly DependencyProperty LSHGainValuePreviewProperty =
			DependencyProperty.Register("LSHGainValuePreview", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).LSHGainValuePreviewPropertyChanged(e)));

		public double LSHGainValuePreview
		{
			set { SetValue(LSHGainValuePreviewProperty, value); }
			get { return (double)GetValue(LSHGainValuePreviewProperty); }
		}

		public static readonly DependencyProperty LSHGainValueProperty =
			DependencyProperty.Register("LSHGainValue", typeof(double), typeof(Equalizer),
				new PropertyMetadata(0.0, (d, e) => (d as Equalizer).LSHGainValuePropertyChanged(e)));

		public double LSHGainValue
		{
			set { SetValue(LSHGainValueProperty, value); }
			get { return (double)GetValue(LSHGainValueProperty); }
		}

		/// <summary>
		/// Registered without a CLR wrapper, so it can be reached only through GetValue/SetValue or
		/// a binding. Its default of -1 means no preset is selected, and a change is handed to
		/// PresetSelectedIndexDidChange.
		/// </summary>
		public static readonly DependencyProperty PresetSelectedIndexProperty =
			DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Equalizer),
				new PropertyMetadata(-1, (d, e) => (d as Equalizer).PresetSelectedIndexPropertyChanged(e)));

		/// <summary>
		/// InitializeComponent must run first, because the named sliders it creates are used by the
		/// subscriptions that follow.
		/// </summary>
		public Equalizer()
		{
			InitializeComponent();
			// All ten sliders share one handler, which tells them apart by comparing the sender
			// text box. HPSwitch has no slider, so no subscription exists for it.
			LowFreqSlider.ValueTextBoxLostFocus += new RoutedEventHandler(OnLostFocusTextBox);
			LowGainSlider.ValueTextBoxLostFocus += new RoutedEventHandler(OnLostFocusTextBox);
			LowMidFreqSlider.ValueTextBoxLostFocus += new RoutedEventHandler(OnLostFocusTextBox);
			LowMidGainSlider.ValueTextBoxLostFocus += new RoutedEventHandler(OnLostFocusTextBox);
			LowMidQSlider.ValueTextBoxLostFocus += new RoutedEventHandler(OnLostFocusTextBox);
			HighMidFreqSlider.ValueTextBoxLostFocus += new RoutedEventHandler(OnLostFocusTextBox);
			HighMidGainSlider.ValueTextBoxLostFocus += new RoutedEventHandler(OnLostFocusTextBox);
			HighMidQSlider.ValueTextBoxLostFocus += new RoutedEventHandler(OnLostFocusTextBox);
			HighFreqSlider.ValueTextBoxLostFocus += new RoutedEventHandler(OnLostFocusTextBox);
			HighGainSlider.ValueTextBoxLostFocus += new RoutedEventHandler(OnLostFocusTextBox);
		}

		/// <summary>
		/// The three base-class members are assigned before the parameterless Initialize() runs, so
		/// that call already finds the effect, expander and preset combo box in place. The
		/// dictionary entries are added before any Vsm getter or converter below needs them.
		/// </summary>
		public override void Initialize(VSM.WIVSMAudioEffect equalizerEffect)
		{
			AudioEffect = equalizerEffect;
			Expander = EqualizerExpander;
			PresetComboBox = PresetPullDown;
			Initialize();
			// One entry is added for each ParamIndex member, eleven in total and including
			// HPSwitch, so each of them can be used later with GetVsmNormalizedValue,
			// GetVsmPlainValue and GetParameterName.
			AddParameterDictionary((int)ParamIndex.HPSwitch);
			AddParameterDictionary((int)ParamIndex.HSHFreq);
			AddParameterDictionary((int)ParamIndex.HSHGain);
			AddParameterDictionary((int)ParamIndex.LMFreq);
			AddParameterDictionary((int)ParamIndex.LMGain);
			AddParameterDictionary((int)ParamIndex.LMQ);
			AddParameterDictionary((int)ParamIndex.HMFreq);
			AddParameterDictionary((int)ParamIndex.HMGain);
			AddParameterDictionary((int)ParamIndex.HMQ);
			AddParameterDictionary((int)ParamIndex.LSHFreq);
			AddParameterDictionary((int)ParamIndex.LSHGain);

			// Add Custom SliderAttribute
			LowFreqSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LSHFreq);
			// Sliders are named by band position but mapped to these indices: Low to LSH, High to
			// HSH, LowMid to LM and HighMid to HM. Each slider gets a converter bound to its index
			// and, as CtlDefValue, the default normalized value that EffectController reports for
			// that index.
			LowFreqSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LSHFreq);
			LowGainSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LSHGain);
			LowGainSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LSHGain);
			LowMidFreqSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LMFreq);
			LowMidFreqSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LMFreq);
			LowMidGainSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LMGain);
			LowMidGainSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LMGain);
			LowMidQSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LMQ);
			LowMidQSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LMQ);
			HighMidFreqSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HMFreq);
			HighMidFreqSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.HMFreq);
			HighMidGainSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HMGain);
			HighMidGainSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.HMGain);
			HighMidQSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HMQ);
			HighMidQSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.HMQ);
			HighFreqSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HSHFreq);
			HighFreqSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.HSHFreq);
			HighGainSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HSHGain);
			HighGainSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.HSHGain);

			// Enum.GetValues yields all eleven members in numeric order. Each is pushed through
			// the same path used for external updates, so the controls and graph begin with the
			// effect's current values.
			foreach (var i in Enum.GetValues(typeof(ParamIndex)))
			{
				// Setting a Value property to the number the effect already holds makes its change
				// callback find no difference, so nothing is committed while the panel loads.
				OnUpdateAudioEffectValue((int)i, GetVsmNormalizedValue((int)i));
			}

			// The subscription is made last, once the controls hold current values. Terminate
			// removes it again.
			UpdateObserver.Notified += new VSM.UpdateObserverNotifyEventHandler(OnUpdateObserverNotified);
		}

		/// <summary>
		/// The subscription is removed first and the dictionary cleared afterwards, so that any
		/// notification handling that might use the dictionary stops before the dictionary is
		/// emptied.
		/// </summary>
		protected override void Terminate()
		{
			// The unsubscribe uses a new delegate instance, and this still works because delegate
			// equality compares the target object and the method, not the instance.
			UpdateObserver.Notified -= new VSM.UpdateObserverNotifyEventHandler(OnUpdateObserverNotified);
			ClearParameterDictionary();

			// Each converter holds a reference to this panel, so clearing them stops the sliders
			// from keeping it reachable.
			LowFreqSlider.ValueTextboxConverter = null;
			LowGainSlider.ValueTextboxConverter = null;
			LowMidFreqSlider.ValueTextboxConverter = null;
			LowMidGainSlider.ValueTextboxConverter = null;
			LowMidQSlider.ValueTextboxConverter = null;
			HighMidFreqSlider.ValueTextboxConverter = null;
			HighMidGainSlider.ValueTextboxConverter = null;
			HighMidQSlider.ValueTextboxConverter = null;
			HighFreqSlider.ValueTextboxConverter = null;
			HighGainSlider.ValueTextboxConverter = null;
		}

		/// <summary>
		/// Maps a normalized value from the effect onto the matching property. Indices outside 0 to
		/// 10 fall to the default case and are ignored.
		/// </summary>
		protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
		{
			switch ((ParamIndex)index)
			{
				case ParamIndex.HPSwitch:
					// Any nonzero plain value becomes true. The property callback then reads
					// GetVsmPlainValue, sees the same value and commits nothing.
					HPSwitch = EffectController.NormalizedParamToPlain((uint)index, valueNormalized) != 0;
					break;
				case ParamIndex.HSHFreq:
					// A float is widened to the double property. If the property already holds
					// that value, WPF raises no change callback.
					HSHFreqValue = valueNormalized;
					// The graph is redrawn directly because the property callback does not run
					// when the value is unchanged, as during the first load when a value equals
					// the default 0.0.
					RedrawGraph(index, valueNormalized);
					break;
				case ParamIndex.HSHGain:
					HSHGainValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;
				case ParamIndex.LMFreq:
					LMFreqValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;
				case ParamIndex.LMGain:
					LMGainValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;
				case ParamIndex.LMQ:
					LMQValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;
				case ParamIndex.HMFreq:
					HMFreqValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;
				case ParamIndex.HMGain:
					HMGainValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;
				case ParamIndex.HMQ:
					HMQValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;
				case ParamIndex.LSHFreq:
					LSHFreqValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;
				case ParamIndex.LSHGain:
					LSHGainValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Runs when a slider's value text box loses focus. It finds which parameter the box
		/// belongs to, asks LostFocusTextBox to parse the text into a normalized value, and on
		/// failure restores the text shown.
		/// </summary>
		private void OnLostFocusTextBox(object sender, RoutedEventArgs args)
		{
			// Events raised by something other than a TextBox are ignored.
			var textBox = sender as TextBox;
			if (textBox == null)
			{
				return;
			}

			// 対象となるtextboxのindexを探す
			var index = -1;
			// Each slider is asked whether the box is its own. If none of the ten match, the
			// method returns without changing anything.
			if (HighFreqSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.HSHFreq;
			}
			else if (HighGainSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.HSHGain;
			}
			else if (LowMidFreqSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.LMFreq;
			}
			else if (LowMidGainSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.LMGain;
			}
			else if (LowMidQSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.LMQ;
			}
			else if (HighMidFreqSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.HMFreq;
			}
			else if (HighMidGainSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.HMGain;
			}
			else if (HighMidQSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.HMQ;
			}
			else if (LowFreqSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.LSHFreq;
			}
			else if (LowGainSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.LSHGain;
			}
			else
			{
				return;
			}

			// If the text parses, the matching Value property is set. Its callback commits only
			// when the value differs from GetVsmNormalizedValue, so re-entering the current number
			// commits nothing.
			string text = textBox.Text;
			float valueNormalized;
			// The out value is used only on success, and is then stored in the Value property
			// rather than the Preview one, so typed input always goes through CommitVsmValue.
			if (LostFocusTextBox(index, text, out valueNormalized))
			{
				switch ((ParamIndex)index)
				{
					case ParamIndex.HSHFreq:
						// The graph is not redrawn here, because the Value property callback
						// redraws it when the value changes.
						HSHFreqValue = valueNormalized;
						break;
					case ParamIndex.HSHGain:
						HSHGainValue = valueNormalized;
						break;
					case ParamIndex.LMFreq:
						LMFreqValue = valueNormalized;
						break;
					case ParamIndex.LMGain:
						LMGainValue = valueNormalized;
						break;
					case ParamIndex.LMQ:
						LMQValue = valueNormalized;
						break;
					case ParamIndex.HMFreq:
						HMFreqValue = valueNormalized;
						break;
					case ParamIndex.HMGain:
						HMGainValue = valueNormalized;
						break;
					case ParamIndex.HMQ:
						HMQValue = valueNormalized;
						break;
					case ParamIndex.LSHFreq:
						LSHFreqValue = valueNormalized;
						break;
					case ParamIndex.LSHGain:
						LSHGainValue = valueNormalized;
						break;
					default:
						break;
				}
			}
			else
			{
				// When parsing fails, the box shows GetParameterString for the index again, so
				// invalid text does not stay on screen.
				textBox.Text = GetParameterString(index);
			}
		}

		/// <summary>
		/// Turns a normalized value into a real one with ParamNormalizedToRealValue and stores it
		/// in the matching xEQGraph property. HPSwitch and unknown indices fall to the default
		/// case, so the switch has no effect on the graph here.
		/// </summary>
		private void RedrawGraph(int index, float value)
		{
			switch ((ParamIndex)index)
			{
				case ParamIndex.HSHFreq:
					// For example, a normalized HSHFreq of 0.5 reaches the graph as whatever real
					// frequency ParamNormalizedToRealValue gives for index 1 at 0.5, not as 0.5
					// itself.
					xEQGraph.HighFreqValue = ParamNormalizedToRealValue(index, value);
					break;
				case ParamIndex.HSHGain:
					xEQGraph.HighGainValue = ParamNormalizedToRealValue(index, value);
					break;
				case ParamIndex.LMFreq:
					xEQGraph.LowMidFreqValue = ParamNormalizedToRealValue(index, value);
					break;
				case ParamIndex.LMGain:
					xEQGraph.LowMidGainValue = ParamNormalizedToRealValue(index, value);
					break;
				case ParamIndex.LMQ:
					xEQGraph.LowMidQValue = ParamNormalizedToRealValue(index, value);
					break;
				case ParamIndex.HMFreq:
					xEQGraph.HighMidFreqValue = ParamNormalizedToRealValue(index, value);
					break;
				case ParamIndex.HMGain:
					xEQGraph.HighMidGainValue = ParamNormalizedToRealValue(index, value);
					break;
				case ParamIndex.HMQ:
					xEQGraph.HighMidQValue = ParamNormalizedToRealValue(index, value);
					break;
				case ParamIndex.LSHFreq:
					xEQGraph.LowFreqValue = ParamNormalizedToRealValue(index, value);
					break;
				case ParamIndex.LSHGain:
					xEQGraph.LowGainValue = ParamNormalizedToRealValue(index, value);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Writes the switch to the effect as the plain integer 1 for true and 0 for false.
		/// </summary>
		private void HPSwitchPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			// The plain value is compared, not the normalized one, because
			// OnUpdateAudioEffectValue also reads the switch as a plain value.
			int newValue = (((bool)args.NewValue) == true) ? 1 : 0;

			const int index = (int)ParamIndex.HPSwitch;
			// A commit happens only when the effect holds a different plain value, so a value set
			// from OnUpdateAudioEffectValue is not written back.
			if (GetVsmPlainValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
			}
		}

		/// <summary>
		/// Preview path for the high shelf frequency. It sets the effect parameter immediately by
		/// name and redraws the graph, but does not commit; the committed value is kept only in
		/// HSHFreqValue.
		/// </summary>
		private void HSHFreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			// The boxed doubles are unboxed and then narrowed to float, because SetParameterValue
			// and RedrawGraph take a float and both sides of the comparison should be float.
			float oldValue = (float)(double)args.OldValue;
			float newValue = (float)(double)args.NewValue;

			// If the two values are equal after narrowing, for example two doubles that round to
			// the same float, the effect is not written and the graph is not redrawn.
			if (oldValue != newValue)
			{
				const int index = (int)ParamIndex.HSHFreq;
				// A false result is turned into an ApplicationException, which leaves the property
				// callback and the set that raised it. The graph is then not redrawn.
				if (EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue) == false)
				{
					throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
				}

				// Runs only after the write succeeds, so the curve shows a value the effect
				// accepted.
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Commit path for the high shelf frequency, reached from OnUpdateAudioEffectValue, from
		/// text entry, or from any other set of HSHFreqValue.
		/// </summary>
		private void HSHFreqValuePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			// The value is narrowed to float before it is compared. For example, 0.3 as a double
			// is not equal to 0.3f widened back to double, so a double comparison could see a
			// change that is not there and commit again.
			float newValue = (float)(double)args.NewValue;

			const int index = (int)ParamIndex.HSHFreq;
			// The graph is redrawn only when a commit happens. When the value came from the
			// effect, OnUpdateAudioEffectValue has already redrawn it.
			if (GetVsmNormalizedValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Same preview steps as the frequency handler, applied to parameter 2, the high shelf
		/// gain.
		/// </summary>
		private void HSHGainValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float oldValue = (float)(double)args.OldValue;
			float newValue = (float)(double)args.NewValue;

			if (oldValue != newValue)
			{
				const int index = (int)ParamIndex.HSHGain;
				if (EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue) == false)
				{
					throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
				}
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Commits the high shelf gain (index 2) and redraws the graph, but only when the effect's
		/// normalized value differs from the new one.
		/// </summary>
		private void HSHGainValuePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float newValue = (float)(double)args.NewValue;

			const int index = (int)ParamIndex.HSHGain;
			if (GetVsmNormalizedValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
				RedrawGraph(index, newValue);
			}
		}


		/// <summary>
		/// Live preview for the low-mid frequency, index 3. A failed write throws before the graph
		/// is updated.
		/// </summary>
		private void LMFreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float oldValue = (float)(double)args.OldValue;
			float newValue = (float)(double)args.NewValue;

			if (oldValue != newValue)
			{
				const int index = (int)ParamIndex.LMFreq;
				if (EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue) == false)
				{
					throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
				}

				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Commit path for index 3. If HSHFreq-style echo suppression fails because the effect
		/// rounds the value it stores, the commit and redraw run once more with the same value.
		/// </summary>
		private void LMFreqValuePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float newValue = (float)(double)args.NewValue;

			const int index = (int)ParamIndex.LMFreq;
			if (GetVsmNormalizedValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Live preview for the low-mid gain, index 4. The write is skipped when the old and new
		/// floats are equal.
		/// </summary>
		private void LMGainValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float oldValue = (float)(double)args.OldValue;
			float newValue = (float)(double)args.NewValue;

			if (oldValue != newValue)
			{
				const int index = (int)ParamIndex.LMGain;
				if (EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue) == false)
				{
					throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
				}

				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Commits the low-mid gain (index 4) and redraws only on a real difference from the
		/// effect's current normalized value.
		/// </summary>
		private void LMGainValuePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float newValue = (float)(double)args.NewValue;

			const int index = (int)ParamIndex.LMGain;
			if (GetVsmNormalizedValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Live preview for the low-mid Q, index 5. It writes by parameter name through
		/// GetParameterName, not by index.
		/// </summary>
		private void LMQValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float oldValue = (float)(double)args.OldValue;
			float newValue = (float)(double)args.NewValue;

			if (oldValue != newValue)
			{
				const int index = (int)ParamIndex.LMQ;
				if (EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue) == false)
				{
					throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
				}

				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Commit path for the low-mid Q (index 5). It reaches xEQGraph.LowMidQValue through
		/// RedrawGraph.
		/// </summary>
		private void LMQValuePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float newValue = (float)(double)args.NewValue;

			const int index = (int)ParamIndex.LMQ;
			if (GetVsmNormalizedValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Live preview for the high-mid frequency, index 6. It uses the same write, throw, then
		/// redraw order as the other previews.
		/// </summary>
		private void HMFreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float oldValue = (float)(double)args.OldValue;
			float newValue = (float)(double)args.NewValue;

			if (oldValue != newValue)
			{
				const int index = (int)ParamIndex.HMFreq;
				if (EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue) == false)
				{
					throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
				}

				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Commits the high-mid frequency (index 6) when it differs from the effect's value, then
		/// redraws.
		/// </summary>
		private void HMFreqValuePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float newValue = (float)(double)args.NewValue;

			const int index = (int)ParamIndex.HMFreq;
			if (GetVsmNormalizedValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Live preview for the high-mid gain, index 7. The exception message states that setting
		/// the audio effect parameter failed.
		/// </summary>
		private void HMGainValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float oldValue = (float)(double)args.OldValue;
			float newValue = (float)(double)args.NewValue;

			if (oldValue != newValue)
			{
				const int index = (int)ParamIndex.HMGain;
				if (EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue) == false)
				{
					throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
				}

				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Commit path for the high-mid gain (index 7), guarded by the same float comparison with
		/// GetVsmNormalizedValue.
		/// </summary>
		private void HMGainValuePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float newValue = (float)(double)args.NewValue;

			const int index = (int)ParamIndex.HMGain;
			if (GetVsmNormalizedValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Live preview for the high-mid Q, index 8, which xEQGraph.HighMidQValue shows after
		/// redrawing.
		/// </summary>
		private void HMQValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float oldValue = (float)(double)args.OldValue;
			float newValue = (float)(double)args.NewValue;

			if (oldValue != newValue)
			{
				const int index = (int)ParamIndex.HMQ;
				if (EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue) == false)
				{
					throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
				}

				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Commits the high-mid Q (index 8) and redraws on change.
		/// </summary>
		private void HMQValuePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float newValue = (float)(double)args.NewValue;

			const int index = (int)ParamIndex.HMQ;
			if (GetVsmNormalizedValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Live preview for the low shelf frequency, index 9, which is edited by LowFreqSlider
		/// despite its position last in the enum.
		/// </summary>
		private void LSHFreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float oldValue = (float)(double)args.OldValue;
			float newValue = (float)(double)args.NewValue;

			if (oldValue != newValue)
			{
				const int index = (int)ParamIndex.LSHFreq;

				if (EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue) == false)
				{
					throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
				}

				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Commit path for the low shelf frequency (index 9), shown on the graph as LowFreqValue.
		/// </summary>
		private void LSHFreqValuePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float newValue = (float)(double)args.NewValue;

			const int index = (int)ParamIndex.LSHFreq;
			if (GetVsmNormalizedValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Live preview for the low shelf gain, index 10, the last enum member.
		/// </summary>
		private void LSHGainValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float oldValue = (float)(double)args.OldValue;
			float newValue = (float)(double)args.NewValue;

			if (oldValue != newValue)
			{
				const int index = (int)ParamIndex.LSHGain;
				if (EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue) == false)
				{
					throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
				}

				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Commits the low shelf gain (index 10) and redraws xEQGraph.LowGainValue when the value
		/// differs.
		/// </summary>
		private void LSHGainValuePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			float newValue = (float)(double)args.NewValue;

			const int index = (int)ParamIndex.LSHGain;
			if (GetVsmNormalizedValue(index) != newValue)
			{
				CommitVsmValue(index, newValue);
				RedrawGraph(index, newValue);
			}
		}

		/// <summary>
		/// Passes a changed preset index, including -1 for no selection, to
		/// PresetSelectedIndexDidChange.
		/// </summary>
		private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			int oldValue = (int)args.OldValue;
			int newValue = (int)args.NewValue;

			// The values are compared as unboxed ints, so only a real change of index is passed
			// on.
			if (oldValue != newValue)
			{
				PresetSelectedIndexDidChange(newValue);
			}
		}
	}
}
