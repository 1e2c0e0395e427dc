/*
 * Code-behind for a de-esser effect panel that ties three effect parameters to two knobs and a
 * monitor switch, and drives a gain-reduction meter. Initialize attaches the VSM effect, registers
 * the parameters, wires the knobs and copies the stored values into the dependency properties
 * before it subscribes to UpdateObserver. User edits go out by two routes: Preview properties send
 * a value straight to the effect block, and Value properties commit it through CommitVsmValue. A
 * DispatcherTimer polls the effect block's VU peak while the control is loaded. Terminate undoes
 * what Initialize set up.
 */
using System.Windows;
using System.Windows.Controls;
using VSM = Ralleria.VOCALOID.VSM;
using VEM = Ralleria.VOCALOID.VEM;
using System.Windows.Threading;
using System;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    /// <summary>
    /// DeEsser.xaml の相互作用ロジック
    /// </summary>
    public partial class DeEsser : EffectBase
    {
        /// <summary>
        /// The effect kind is fixed to the de-esser, and the GUID below is derived from the same
        /// kind once per instance; that GUID is the key passed to every EffectBlock call here.
        /// </summary>
        public override Ralleria.VOCALOID.VEM.WEffectController.Type EffectType => _effectType;
        private const Ralleria.VOCALOID.VEM.WEffectController.Type _effectType = Ralleria.VOCALOID.VEM.WEffectController.Type.DEESSER;

        private readonly string _effectGuid = Ralleria.VOCALOID.VEM.WEffectController.GetGuid(Ralleria.VOCALOID.VEM.WEffectController.Type.DEESSER);
        public override string EffectGuid => _effectGuid;

        /// <summary>
        /// Polls the gain-reduction level; it is started by Loaded and Initialize and stopped by
        /// Unloaded and Terminate.
        /// </summary>
        private DispatcherTimer _gainReductionMeterTimer;

        public DeEsser()
        {
            InitializeComponent();
            this.ThresholdKnob.ValueTextBoxLostFocus += this.OnLostFocusTextBox;
            this.DetectFreqKnob.ValueTextBoxLostFocus += this.OnLostFocusTextBox;

            this._gainReductionMeterTimer = new DispatcherTimer();
            // 1000 / 30 is integer division, so the interval is 33 ms, a little over 30 ticks per
            // second.
            this._gainReductionMeterTimer.Interval = TimeSpan.FromMilliseconds(1000 / 30);
            this._gainReductionMeterTimer.Tick += this.OnUpdateGainReductionMeter;

            // Loaded and Unloaded start and stop the meter timer, so it does not tick while the
            // panel is out of the visual tree.
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
        }

        /// <summary>
        /// Attaches a VSM de-esser effect and brings the panel in line with it, in this order:
        /// store the effect and the shared controls, run the parameterless Initialize, register the
        /// three parameters, wire the knobs, copy the current values in, then listen for updates
        /// and start the meter.
        /// </summary>
        public override void Initialize(Ralleria.VOCALOID.VSM.WIVSMAudioEffect deEsserEffect)
        {
            this.AudioEffect = deEsserEffect;

            this.Expander = this.DeEsserExpander;
            this.PresetComboBox = this.PresetPullDown;
            this.Initialize();

            this.AddParameterDictionary((int)ParamIndex.DETECT_FREQ);
            this.AddParameterDictionary((int)ParamIndex.THRESHOLD);
            this.AddParameterDictionary((int)ParamIndex.MONITOR);

            // Each knob converts between its text box and a normalized value through the effect
            // parameter at its index, and CtlDefValue takes that parameter's default normalized
            // value.
            ThresholdKnob.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.THRESHOLD);
            ThresholdKnob.CtlDefValue = EffectController.DefaultParamNormalized((int)ParamIndex.THRESHOLD);
            DetectFreqKnob.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.DETECT_FREQ);
            DetectFreqKnob.CtlDefValue = EffectController.DefaultParamNormalized((int)ParamIndex.DETECT_FREQ);

            // Pushes every stored value into the UI. Setting the Value properties here does not
            // write anything back, because their change callbacks return when the new value equals
            // the stored VSM value. The observer subscription comes only after this loop.
            foreach (ParamIndex index in Enum.GetValues(typeof(ParamIndex)))
            {
                this.OnUpdateAudioEffectValue((int)index, this.GetVsmNormalizedValue((int)index));
            }
            this.UpdateObserver.Notified += this.OnUpdateObserverNotified;
            this._gainReductionMeterTimer?.Start();
        }

        /// <summary>
        /// Undoes Initialize: it stops observer callbacks and the meter, drops the parameter
        /// registrations and releases the knob converters, which hold a reference to this panel.
        /// </summary>
        protected override void Terminate()
        {
            this.UpdateObserver.Notified -= this.OnUpdateObserverNotified;

            this._gainReductionMeterTimer?.Stop();
            this.ClearParameterDictionary();

            ThresholdKnob.ValueTextboxConverter = null;
            DetectFreqKnob.ValueTextboxConverter = null;
        }

        // Updates the effect parameters in the visual elements.
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.DETECT_FREQ:
                    this.DetectFreqValue = valueNormalized;
                    break;
                case ParamIndex.THRESHOLD:
                    this.ThresholdValue = valueNormalized;
                    break;
                case ParamIndex.MONITOR:
                    // The monitor is a switch: the normalized value is mapped to its plain value,
                    // and any nonzero plain value turns it on.
                    this.IsMonitor = 0 != this.EffectController.NormalizedParamToPlain((uint)index, valueNormalized);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles text entry on either knob; a text box that belongs to neither knob is ignored.
        /// If LostFocusTextBox accepts the text, the parsed normalized value goes to the matching
        /// Value property, whose callback commits it. If not, the box is reset to the current
        /// parameter string so rejected text does not stay visible.
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs args)
        {
            if (!(sender is TextBox textBox)) { return; }
            var index = -1;
            if (this.DetectFreqKnob.LostFocusTextBoxEquals(textBox))
            {
                index = (int)ParamIndex.DETECT_FREQ;
            }
            else if (this.ThresholdKnob.LostFocusTextBoxEquals(textBox))
            {
                index = (int)ParamIndex.THRESHOLD;
            }
            else
            {
                return;
            }
            var value = textBox.Text;
            if (this.LostFocusTextBox(index, value, out float valueNormalized))
            {
                switch ((ParamIndex)index)
                {
                    case ParamIndex.DETECT_FREQ:
                        this.DetectFreqValue = valueNormalized;
                        break;
                    case ParamIndex.THRESHOLD:
                        this.ThresholdValue = valueNormalized;
                        break;
                }
            }
            else 
            {
                textBox.Text = this.GetParameterString(index);
            }
        }

        /// <summary>
        /// Timer tick that turns the first VU channel's peak into a bar width. It returns without a
        /// change when there is no effect block or no VU channel. With a peak of 0.75 and a
        /// 200-pixel panel, GainReduction is (1 − 0.75) × 200 = 50.
        /// </summary>
        private void OnUpdateGainReductionMeter(object sender, EventArgs args)
        {
            var block = this.EffectBlock;

            if (block == null)
            {
                return;
            }

            if (block.NumVuChannel(this.EffectGuid) < 1)
            {
                return;
            }

            var peak = block.VuPeak(this.EffectGuid, 0);

            // float.MinValue is treated as a peak of 1.0, which gives a bar width of zero.
            if (peak == float.MinValue)
            {
                peak = 1.0f;
            }

            this.GainReduction = (1.0f - peak) * this.xGainReductionPanel.ActualWidth;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this._gainReductionMeterTimer?.Start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this._gainReductionMeterTimer?.Stop();
        }
        #region DependencyProperty for ViewModel

        /// <summary>
        /// Preview properties send a normalized value straight to the effect block by parameter
        /// name and skip CommitVsmValue; the matching Value properties commit through
        /// CommitVsmValue instead.
        /// </summary>
        public static readonly DependencyProperty DetectFreqValuePreviewProperty =
            DependencyProperty.Register(
                nameof(DetectFreqValuePreview), typeof(double), typeof(DeEsser),
                new PropertyMetadata(0.0) { PropertyChangedCallback = (d, e) => (d as DeEsser).DetectFreqValuePreviewPropertyChanged(e) });
        public double DetectFreqValuePreview
        {
            get => (double)this.GetValue(DetectFreqValuePreviewProperty);
            set => this.SetValue(DetectFreqValuePreviewProperty, value);
        }
        private void DetectFreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var old = (float)(double)args.OldValue;
            var value = (float)(double)args.NewValue;
            // Only the previous property value is compared here, not the stored VSM value. If the
            // effect block rejects the value, an ApplicationException is thrown to whoever set the
            // property.
            if (old == value) { return; }
            var index = (int)ParamIndex.DETECT_FREQ;
            var paramName = this.GetParameterName(index);
            var ret = EffectBlock.SetParameterValue(EffectGuid, paramName, value);
            if (!ret)
            {
                throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
            }
        }

        public static readonly DependencyProperty DetectFreqValueProperty =
            DependencyProperty.Register(
                nameof(DetectFreqValue), typeof(double), typeof(DeEsser),
                new PropertyMetadata(0.0) { PropertyChangedCallback = (d, e) => (d as DeEsser).DetectFreqValuePropertyChanged(e) });
        public double DetectFreqValue
        {
            get => (double)this.GetValue(DetectFreqValueProperty);
            set => this.SetValue(DetectFreqValueProperty, value);
        }
        private void DetectFreqValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var value = (float)(double)args.NewValue;
            var index = (int)ParamIndex.DETECT_FREQ;
            var old = this.GetVsmNormalizedValue(index);
            // Compares against the stored VSM value rather than the old property value, so values
            // copied in from the effect by Initialize or OnUpdateAudioEffectValue are not
            // committed again.
            if (old == value) { return; }
            this.CommitVsmValue(index, value);
        }

        public static readonly DependencyProperty ThresholdValuePreviewProperty =
            DependencyProperty.Register(
                nameof(ThresholdValuePreview), typeof(double), typeof(DeEsser),
                new PropertyMetadata(0.0) { PropertyChangedCallback = (d, e) => (d as DeEsser).ThresholdValuePreviewPropertyChanged(e) });
        public double ThresholdValuePreview
        {
            get => (double)this.GetValue(ThresholdValuePreviewProperty);
            set => this.SetValue(ThresholdValuePreviewProperty, value);
        }
        private void ThresholdValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var old = (float)(double)args.OldValue;
            var value = (float)(double)args.NewValue;
            // Same preview path as DetectFreqValuePreview, applied to the threshold parameter.
            if (old == value) { return; }
            var index = (int)ParamIndex.THRESHOLD;
            var paramName = this.GetParameterName(index);
            var ret = EffectBlock.SetParameterValue(EffectGuid, paramName, value);
            if (!ret)
            {
                throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
            }
        }

        public static readonly DependencyProperty ThresholdValueProperty =
           DependencyProperty.Register(
               nameof(ThresholdValue), typeof(double), typeof(DeEsser),
               new PropertyMetadata(0.0) { PropertyChangedCallback = (d, e) => (d as DeEsser).ThresholdValuePropertyChanged(e) });
        public double ThresholdValue
        {
            get => (double)this.GetValue(ThresholdValueProperty);
            set => this.SetValue(ThresholdValueProperty, value);
        }
        private void ThresholdValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var value = (float)(double)args.NewValue;
            var index = (int)ParamIndex.THRESHOLD;
            var old = this.GetVsmNormalizedValue(index);
            // Same commit rule as DetectFreqValue, applied to the threshold parameter.
            if (old == value) { return; }
            this.CommitVsmValue(index, value);
        }

        /// <summary>
        /// Defaults to true until Initialize copies the effect's value in.
        /// </summary>
        public static readonly DependencyProperty IsMonitorProperty =
            DependencyProperty.Register(
                nameof(IsMonitor), typeof(bool), typeof(DeEsser),
                new PropertyMetadata(true) { PropertyChangedCallback = (d, e) => (d as DeEsser).IsMonitorPropertyChanged(e) });
        public bool IsMonitor
        {
            get => (bool)this.GetValue(IsMonitorProperty);
            set => this.SetValue(IsMonitorProperty, value);
        }
        private void IsMonitorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The switch is compared and committed as a plain 0 or 1, not as a normalized value,
            // which mirrors the nonzero test in OnUpdateAudioEffectValue.
            var value = (bool)args.NewValue ? 1 : 0;
            var index = (int)ParamIndex.MONITOR;
            var old = this.GetVsmPlainValue(index);
            if (old == value) { return; }
            this.CommitVsmValue(index, value);
        }

        /// <summary>
        /// Meter bar width in pixels. Only OnUpdateGainReductionMeter writes it, and it has no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty GainReductionProperty =
            DependencyProperty.Register(nameof(GainReduction), typeof(double), typeof(DeEsser), new PropertyMetadata(1.0));
        public double GainReduction
        {
            get => (double)this.GetValue(GainReductionProperty);
            set => this.SetValue(GainReductionProperty, value);
        }
        #endregion // DependencyProperty for ViewModel

        #region DependencyProperty for Binding Preset Selector
        /// <summary>
        /// Registered by name with no CLR wrapper, so it is reached only through binding or
        /// GetValue/SetValue. It defaults to -1, and every real change is forwarded to
        /// PresetSelectedIndexDidChange.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
            DependencyProperty.Register(
                "PresetSelectedIndex", typeof(int), typeof(DeEsser),
                new PropertyMetadata(-1) { PropertyChangedCallback = (d, e) => (d as DeEsser).PresetSelectedIndexPropertyChanged(e) });
        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var old = (int)args.OldValue;
            var value = (int)args.NewValue;
            if (old == value) { return;}
            this.PresetSelectedIndexDidChange(value);
        }
        #endregion // DependencyProperty for Binding Preset Selector

        /// <summary>
        /// The numeric values are cast to int and used as the parameter index in every call here,
        /// and Enum.GetValues in Initialize walks exactly these three.
        /// </summary>
        public enum ParamIndex
        {
            DETECT_FREQ = 19,
            THRESHOLD = 20,
            MONITOR = 21,
        }
    }
}
