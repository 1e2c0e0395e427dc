/*
 * Binds the compressor's threshold, attack, release, ratio and knee parameters to the panel's
 * sliders, text boxes and knee buttons, and keeps the transfer graph and gain-reduction meter
 * current. Each slider parameter has two dependency properties. The Preview one sends its value
 * straight to EffectBlock.SetParameterValue, while the Value one calls CommitVsmValue only when
 * the value differs from what GetVsmNormalizedValue returns. Threshold and ratio changes also go
 * through RedrawGraph, which converts them for xCompGraph. Initialize registers the parameters,
 * loads the stored values and subscribes to updates; Terminate reverses it. A 33 ms timer polls
 * the effect's VU peak for the meter.
 */
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public partial class Compressor : EffectBase
    {
    #region Nested types

        /// <summary>
        /// Indices passed to the controller as int or ulong. Initialize reads every member through
        /// GetVsmNormalizedValue, so each member needs a matching parameter.
        /// </summary>
        public enum ParamIndex
        {
            Threshold = 0,
            Attack,
            Release,
            Ratio, 
            Knee,
        }

        /// <summary>
        /// Members map to knee plain values 0, 1 and 2 by cast, both when OnUpdateAudioEffectValue
        /// reads a value and when OnCheckedKneeBtn commits one.
        /// </summary>
        public enum KneeType
        {
            CURVE1,
            CURVE2,
            CURVE3
        }

    #endregion

        private const WEffectController.Type _effectType = WEffectController.Type.COMP;
        /// <summary>
        /// Looked up once per instance and used as the key in every EffectBlock call.
        /// </summary>
        private readonly string _effectGuid = WEffectController.GetGuid(WEffectController.Type.COMP);

        public override WEffectController.Type EffectType
        {
            get { return WEffectController.Type.COMP; }
        }

        public override string EffectGuid
        {
            get
            {
                return this._effectGuid;
            }
        }

        /// <summary>
        /// A Preview change is sent to the running effect without being committed.
        /// </summary>
        public static readonly DependencyProperty ThresholdValuePreviewProperty =
            DependencyProperty.Register("ThresholdValuePreview", typeof(double), typeof(Compressor), new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Compressor).ThresholdValuePreviewPropertyChanged(e);
                }));
        public double ThresholdValuePreview
        {
            get { return (double)GetValue(ThresholdValuePreviewProperty); }
            set { SetValue(ThresholdValuePreviewProperty, value); }
        }

        /// <summary>
        /// Holds the normalized value; its callback commits only when the value differs from the
        /// stored one.
        /// </summary>
        public static readonly DependencyProperty ThresholdValueProperty =
            DependencyProperty.Register("ThresholdValue", typeof(double), typeof(Compressor), new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Compressor).ThresholdValuePropertyChanged(e);
                }));
        public double ThresholdValue
        {
            get { return (double)GetValue(ThresholdValueProperty); }
            set { SetValue(ThresholdValueProperty, value); }
        }

        public static readonly DependencyProperty AttackValuePreviewProperty =
            DependencyProperty.Register("AttackValuePreview", typeof(double), typeof(Compressor), new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Compressor).AttackValuePreviewPropertyChanged(e);
                }));
        public double AttackValuePreview
        {
            get { return (double)GetValue(AttackValuePreviewProperty); }
            set { SetValue(AttackValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty AttackValueProperty =
            DependencyProperty.Register("AttackValue", typeof(double), typeof(Compressor), new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Compressor).AttackValuePropertyChanged(e);
                }));
        public double AttackValue
        {
            get { return (double)GetValue(AttackValueProperty); }
            set { SetValue(AttackValueProperty, value); }
        }

        public static readonly DependencyProperty ReleaseValuePreviewProperty =
            DependencyProperty.Register("ReleaseValuePreview", typeof(double), typeof(Compressor), new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Compressor).ReleaseValuePreviewPropertyChanged(e);
                }));
        public double ReleaseValuePreview
        {
            get { return (double)GetValue(ReleaseValuePreviewProperty); }
            set { SetValue(ReleaseValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty ReleaseValueProperty =
            DependencyProperty.Register("ReleaseValue", typeof(double), typeof(Compressor), new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Compressor).ReleaseValuePropertyChanged(e);
                }));
        public double ReleaseValue
        {
            get { return (double)GetValue(ReleaseValueProperty); }
            set { SetValue(ReleaseValueProperty, value); }
        }

        public static readonly DependencyProperty RatioValuePreviewProperty =
            DependencyProperty.Register("RatioValuePreview", typeof(double), typeof(Compressor), new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Compressor).RatioValuePreviewPropertyChanged(e);
                }));
        public double RatioValuePreview
        {
            get { return (double)GetValue(RatioValuePreviewProperty); }
            set { SetValue(RatioValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty RatioValueProperty =
            DependencyProperty.Register("RatioValue", typeof(double), typeof(Compressor), new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Compressor).RatioValuePropertyChanged(e);
                }));
        public double RatioValue
        {
            get { return (double)GetValue(RatioValueProperty); }
            set { SetValue(RatioValueProperty, value); }
        }

        /// <summary>
        /// Registered without a CLR wrapper, with a default of -1.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
            DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Compressor), new PropertyMetadata(-1, (d, e) =>
                {
                    (d as Compressor).PresetSelectedIndexPropertyChanged(e);
                }));

        public Compressor()
        {
            InitializeComponent();

            // All four sliders share one lost-focus handler, which identifies the slider by its
            // text box.
            this.AttackSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            this.ReleaseSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            this.ThresholdSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            this.RatioSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            
            // Gives about 30 meter updates per second. The timer is only started by Initialize or
            // OnLoaded.
            this._gainReductionMeterTimer = new System.Windows.Threading.DispatcherTimer();
            this._gainReductionMeterTimer.Interval = System.TimeSpan.FromMilliseconds(33);
            this._gainReductionMeterTimer.Tick += OnUpdateGainReductionMeter;

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        private System.Windows.Threading.DispatcherTimer _gainReductionMeterTimer;

        /// <summary>
        /// AudioEffect, Expander and PresetComboBox are assigned before the parameterless
        /// Initialize() call. The five parameters are then registered before the converters and
        /// default values are read by index.
        /// </summary>
        public override void Initialize(WIVSMAudioEffect compEffect)
        {
            AudioEffect = compEffect;

            this.Expander = this.CompExpander;
            this.PresetComboBox = this.PresetPullDown;

            Initialize();
            AddParameterDictionary((int)ParamIndex.Threshold);
            AddParameterDictionary((int)ParamIndex.Attack);
            AddParameterDictionary((int)ParamIndex.Release);
            AddParameterDictionary((int)ParamIndex.Ratio);
            AddParameterDictionary((int)ParamIndex.Knee);

            this.AttackSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Attack);
            this.AttackSlider.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.Attack);
            this.ReleaseSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Release);
            this.ReleaseSlider.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.Release);
            this.ThresholdSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Threshold);
            this.ThresholdSlider.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.Threshold);
            this.RatioSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Ratio);
            this.RatioSlider.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.Ratio);

            // Pushes each stored value into the UI. The Value callbacks this triggers find the
            // value already stored and skip the commit, so loading does not write back.
            foreach (int index in System.Enum.GetValues(typeof(ParamIndex)))
            {
                var valueNormalized = GetVsmNormalizedValue(index);
                OnUpdateAudioEffectValue(index, valueNormalized);
            }

            // Subscribed after the initial values are loaded; Terminate removes this handler.
            UpdateObserver.Notified += OnUpdateObserverNotified;

            // The timer is started here as well as in OnLoaded.
            this._gainReductionMeterTimer?.Start();
        }

        /// <summary>
        /// Reverses Initialize. It unsubscribes the observer, clears the parameter dictionary,
        /// stops the meter timer and detaches the slider converters.
        /// </summary>
        protected override void Terminate()
        {
            UpdateObserver.Notified -= OnUpdateObserverNotified;
            ClearParameterDictionary();

            this._gainReductionMeterTimer?.Stop();

            this.AttackSlider.ValueTextboxConverter = null;
            this.ReleaseSlider.ValueTextboxConverter = null;
            this.ThresholdSlider.ValueTextboxConverter = null;
            this.RatioSlider.ValueTextboxConverter = null;
        }

        /// <summary>
        /// Threshold and ratio redraw the graph explicitly here. Setting the Value property to the
        /// stored value never reaches the redraw inside its callback, which runs only together with
        /// a commit.
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            switch ((ParamIndex)index)
            {
            case ParamIndex.Threshold:
                this.ThresholdValue = valueNormalized;
                this.RedrawGraph(index, valueNormalized);
                break;

            case ParamIndex.Attack:
                this.AttackValue = valueNormalized;
                break;

            case ParamIndex.Release:
                this.ReleaseValue = valueNormalized;
                break;

            case ParamIndex.Ratio:
                this.RatioValue = valueNormalized;
                this.RedrawGraph(index, valueNormalized);
                break;

            case ParamIndex.Knee:
                // The normalized knee value is converted to its plain value and cast to KneeType.
                // A plain value outside 0 to 2 leaves every button unchanged.
                switch ((KneeType)EffectController.NormalizedParamToPlain((ulong)index, valueNormalized))
                {
                case KneeType.CURVE1:
                    this.KneeBtn1.IsChecked = true;
                    break;
                case KneeType.CURVE2:
                    this.KneeBtn2.IsChecked = true;
                    break;
                case KneeType.CURVE3:
                    this.KneeBtn3.IsChecked = true;
                    break;
                }
                break;
            }
        }

        /// <summary>
        /// A sender that is not a TextBox, or that belongs to none of the four sliders, is ignored.
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs args)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            int index = -1;
            if (ThresholdSlider.LostFocusTextBoxEquals(textBox))
                index = (int)ParamIndex.Threshold;
            else if (AttackSlider.LostFocusTextBoxEquals(textBox))
                index = (int)ParamIndex.Attack;
            else if (ReleaseSlider.LostFocusTextBoxEquals(textBox))
                index = (int)ParamIndex.Release;
            else if(RatioSlider.LostFocusTextBoxEquals(textBox))
                index = (int)ParamIndex.Ratio;
            else
                return;

            var number = textBox.Text;
            float result = 0;

            // On success, the result goes through the Value property and is committed by its
            // callback. On failure, the box is reset to the current parameter text, which discards
            // the entry.
            if (LostFocusTextBox(index, number, out result))
            {
                switch ((ParamIndex)index)
                {
                case ParamIndex.Threshold:
                    this.ThresholdValue = result;
                    break;
                case ParamIndex.Attack:
                    this.AttackValue = result;
                    break;
                case ParamIndex.Release:
                    this.ReleaseValue = result;
                    break;
                case ParamIndex.Ratio:
                    this.RatioValue = result;
                    break;
                }
            }
            else
            {
                textBox.Text = GetParameterString(index);
            }
        }

        /// <summary>
        /// Commits the knee type only when it differs from the stored plain value, so checking a
        /// button to match the stored value writes nothing. A sender other than the three knee
        /// buttons throws.
        /// </summary>
        private void OnCheckedKneeBtn(object sender, RoutedEventArgs args)
        {
            int curveType = -1;
            if (KneeBtn1.Equals(sender))
            {
                curveType = (int)KneeType.CURVE1;
            }
            else if (KneeBtn2.Equals(sender))
            {
                curveType = (int)KneeType.CURVE2;
            }
            else if (KneeBtn3.Equals(sender))
            {
                curveType = (int)KneeType.CURVE3;
            }
            else
            {
                throw new System.ApplicationException("不正なsender");
            }

            var index = (int)ParamIndex.Knee;
            if (GetVsmPlainValue(index) != curveType)
            {
                CommitVsmValue(index, curveType);
            }
        }
        
        /// <summary>
        /// Height of the reduction bar, in the same units as xGainReductionPanel.ActualHeight.
        /// </summary>
        public double GainReduction
        {
            get { return (double)GetValue(GainReductionProperty); }
            set { SetValue(GainReductionProperty, value); }
        }

        // Using a DependencyProperty as the backing store for GainReduction.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GainReductionProperty =
            DependencyProperty.Register("GainReduction", typeof(double), typeof(Compressor), new PropertyMetadata(1.0));

        /// <summary>
        /// Reads VU channel 0 on each timer tick. It returns without touching the meter when there
        /// is no effect block or no VU channel.
        /// </summary>
        private void OnUpdateGainReductionMeter(object sender, System.EventArgs args)
        {
            var effectBlock = EffectBlock;
            if (effectBlock == null)
                return;
            
            if (effectBlock.NumVuChannel(this.EffectGuid) < 1) return;

            var peakNormalized = effectBlock.VuPeak(this.EffectGuid, 0);
            // float.MinValue is treated as a full peak of 1.0, which yields zero reduction.
            if(peakNormalized == float.MinValue)
                peakNormalized = 1.0f;

            // For example, peak 0.75 and panel height 200 give a bar of 50, and peak 1.0 gives 0.
            GainReduction = (1.0 - peakNormalized) * xGainReductionPanel.ActualHeight;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this._gainReductionMeterTimer?.Start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this._gainReductionMeterTimer?.Stop();
        }
        
        /// <summary>
        /// Only threshold and ratio affect the graph; other indices are ignored.
        /// </summary>
        private void RedrawGraph(int index, float value)
        {
            switch ((ParamIndex)index)
            {
            case ParamIndex.Threshold:
                // Converts the normalized threshold to the real value the graph's dB axis uses.
                xCompGraph.CompGphThreshold = ParamNormalizedToRealValue(index, value);
                break;

            case ParamIndex.Ratio:
                // Below the top of the range, the ratio comes from the controller's display
                // string, parsed as a double in the current culture. A normalized value of 1.0 or
                // more, or a string that fails to parse, becomes positive infinity, which the
                // graph draws as a flat line above the knee.
                if(value < 1.0f)
                {
                    string result = "";
                    EffectController.ParamNormalizedToString((ulong)index, value, out result);
                    if(double.TryParse(result, out var parsed))
                    {
                        xCompGraph.CompGphRatio = parsed;
                    }
                    else
                    {
                        xCompGraph.CompGphRatio = double.PositiveInfinity;
                    }
                }
                else
                {
                    xCompGraph.CompGphRatio = double.PositiveInfinity;
                }
                break;
            }
        }

        /// <summary>
        /// Compares at float precision, so changes smaller than float resolution are dropped. The
        /// value is sent to the running effect by parameter name, a false return throws
        /// ApplicationException, and then the graph is redrawn.
        /// </summary>
        private void ThresholdValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var old = (float)(double)args.OldValue;
            var value = (float)(double)args.NewValue;

            if (old != value)
            {
                int index = (int)ParamIndex.Threshold;
                var name = GetParameterName(index);
                if (!EffectBlock.SetParameterValue(EffectGuid, name, value))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }

                RedrawGraph(index, value);
            }
        }

        /// <summary>
        /// Commits and redraws only when the value differs from the stored normalized value. This
        /// stops values loaded from storage from being written back.
        /// </summary>
        private void ThresholdValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var value = (float)(double)args.NewValue;

            int index = (int)ParamIndex.Threshold;
            if (GetVsmNormalizedValue(index) != value)
            {
                CommitVsmValue(index, value);
                RedrawGraph(index, value);
            }
        }

        /// <summary>
        /// Same steps as the threshold preview, but with no redraw because attack is not shown on
        /// the graph.
        /// </summary>
        private void AttackValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var old = (float)(double)args.OldValue;
            var value = (float)(double)args.NewValue;

            if (old != value)
            {
                int index = (int)ParamIndex.Attack;
                var name = GetParameterName(index);
                if (!EffectBlock.SetParameterValue(EffectGuid, name, value))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        /// <summary>
        /// Same compare-then-commit rule as the threshold, without a redraw.
        /// </summary>
        private void AttackValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var value = (float)(double)args.NewValue;

            int index = (int)ParamIndex.Attack;
            if (GetVsmNormalizedValue(index) != value)
            {
                CommitVsmValue(index, value);
            }
        }

        /// <summary>
        /// Same steps as the attack preview, applied to release.
        /// </summary>
        private void ReleaseValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var old = (float)(double)args.OldValue;
            var value = (float)(double)args.NewValue;

            if (old != value)
            {
                int index = (int)ParamIndex.Release;
                var name = GetParameterName(index);
                if (!EffectBlock.SetParameterValue(EffectGuid, name, value))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        /// <summary>
        /// Same compare-then-commit rule as the threshold, without a redraw.
        /// </summary>
        private void ReleaseValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var value = (float)(double)args.NewValue;

            int index = (int)ParamIndex.Release;
            if (GetVsmNormalizedValue(index) != value)
            {
                CommitVsmValue(index, value);
            }
        }

        /// <summary>
        /// Same steps as the threshold preview. The redraw goes through RedrawGraph's ratio
        /// string-parsing path.
        /// </summary>
        private void RatioValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var old = (float)(double)args.OldValue;
            var value = (float)(double)args.NewValue;

            if (old != value)
            {
                int index = (int)ParamIndex.Ratio;
                var name = GetParameterName(index);
                if (!EffectBlock.SetParameterValue(EffectGuid, name, value))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
                this.RedrawGraph(index, value);
            }
        }

        /// <summary>
        /// Commits and redraws only when the value differs from the stored one.
        /// </summary>
        private void RatioValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var value = (float)(double)args.NewValue;

            var index = (int)ParamIndex.Ratio;
            if (GetVsmNormalizedValue(index) != value)
            {
                CommitVsmValue(index, value);
                RedrawGraph(index, value);
            }
        }

        /// <summary>
        /// Forwards the new index to PresetSelectedIndexDidChange only when it differs from the old
        /// one.
        /// </summary>
        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            int oldValue = (int)args.OldValue;
            int newValue = (int)args.NewValue;
            if(oldValue != newValue)
            {
                PresetSelectedIndexDidChange(newValue);
            }
        }
    }
}
