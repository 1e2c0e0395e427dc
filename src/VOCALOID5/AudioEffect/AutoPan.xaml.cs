/*
 * Drives an auto-pan effect panel: three sliders (depth, rate in Hz, tempo-synced note), a
 * sine/square shape choice and an Hz/tempo switch are kept in step with the effect's stored
 * parameters and with the xAutoPanGraph preview. Each slider value has a Preview dependency
 * property, which sends the value straight to EffectBlock.SetParameterValue without committing,
 * and a committed property, which calls CommitVsmValue only when the value differs from the stored
 * one. Initialize must run after construction. It wires the base-class fields, registers the
 * parameters, replays every stored value through OnUpdateAudioEffectValue to sync the UI, and then
 * subscribes to UpdateObserver. Terminate undoes the subscription, the parameter registration and
 * the converters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    /// <summary>
    /// AutoPan.xaml の相互作用ロジック
    /// </summary>
    public partial class AutoPan : EffectBase
    {
        /// <summary>
        /// Looked up once per instance; it is the key passed to every EffectBlock.SetParameterValue
        /// call in the Preview callbacks.
        /// </summary>
        private readonly string _effectGuid = VEM.WEffectController.GetGuid(VEM.WEffectController.Type.AUTOPAN);

        public override VEM.WEffectController.Type EffectType => _effectType;
        public override string EffectGuid => _effectGuid;

        /// <summary>
        /// Changing this value pushes the new normalized value directly to the effect block and
        /// redraws the graph, but never calls CommitVsmValue; DepthValue is the committing
        /// counterpart.
        /// </summary>
        public static readonly DependencyProperty DepthValuePreviewProperty =
         DependencyProperty.Register("DepthValuePreview", typeof(double), typeof(AutoPan),
            new PropertyMetadata(0.0, (d, e) => (d as AutoPan).DepthValuePreviewPropertyChanged(e)));

        public double DepthValuePreview
        {
            get => (double)GetValue(DepthValuePreviewProperty);
            set => SetValue(DepthValuePreviewProperty, value);
        }

        /// <summary>
        /// Setting this commits to the stored parameters only when the new value differs from
        /// GetVsmNormalizedValue. WPF raises the callback only when the effective value changes, so
        /// assigning the current value does nothing.
        /// </summary>
        public static readonly DependencyProperty DepthValueProperty =
         DependencyProperty.Register("DepthValue", typeof(double), typeof(AutoPan),
            new PropertyMetadata(0.0, (d, e) => (d as AutoPan).DepthValuePropertyChanged(e)));

        public double DepthValue
        {
            get => (double)GetValue(DepthValueProperty);
            set => SetValue(DepthValueProperty, value);
        }

        public static readonly DependencyProperty RateValuePreviewProperty =
         DependencyProperty.Register("RateValuePreview", typeof(double), typeof(AutoPan),
            new PropertyMetadata(0.0, (d, e) => (d as AutoPan).RateValuePreviewPropertyChanged(e)));

        public double RateValuePreview
        {
            get => (double)GetValue(RateValuePreviewProperty);
            set => SetValue(RateValuePreviewProperty, value);
        }

        public static readonly DependencyProperty RateValueProperty =
         DependencyProperty.Register("RateValue", typeof(double), typeof(AutoPan),
            new PropertyMetadata(0.0, (d, e) => (d as AutoPan).RateValuePropertyChanged(e)));

        public double RateValue
        {
            get => (double)GetValue(RateValueProperty);
            set => SetValue(RateValueProperty, value);
        }

        public static readonly DependencyProperty SyncNoteValuePreviewProperty =
         DependencyProperty.Register("SyncNoteValuePreview", typeof(double), typeof(AutoPan),
            new PropertyMetadata(0.0,
                (d, e) => (d as AutoPan).SyncNoteValuePreviewPropertyChanged(e)));

        public double SyncNoteValuePreview
        {
            get => (double)GetValue(SyncNoteValuePreviewProperty);
            set => SetValue(SyncNoteValuePreviewProperty, value);
        }

        public static readonly DependencyProperty SyncNoteValueProperty =
         DependencyProperty.Register("SyncNoteValue", typeof(double), typeof(AutoPan),
            new PropertyMetadata(0.0, (d, e) => (d as AutoPan).SyncNoteValuePropertyChanged(e)));

        public double SyncNoteValue
        {
            get => (double)GetValue(SyncNoteValueProperty);
            set => SetValue(SyncNoteValueProperty, value);
        }

        private const VEM.WEffectController.Type _effectType = VEM.WEffectController.Type.AUTOPAN;

        /// <summary>
        /// The values are effect parameter indices: LFOFreq 0, LRDepth 1, TempoSyncSw 16, SyncNote
        /// 17, ShapeType 18. Enum.GetValues in Initialize walks exactly these five.
        /// </summary>
        public enum ParamIndex
        {
            LFOFreq,
            LRDepth,
            TempoSyncSw = 16,
            SyncNote,
            ShapeType
        }

        /// <summary>
        /// Used as the plain value committed for ShapeType: Sine is 0 and Square is 1.
        /// OnUpdateAudioEffectValue treats any nonzero plain value as Square.
        /// </summary>
        public enum ShapeType { Sine, Square }

        public AutoPan()
        {
            InitializeComponent();

            // All three text boxes share one handler, which tells them apart by asking each slider
            // whether it owns the sender.
            DepthSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            RateHzSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            RateTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
        }

        public override void Initialize(WIVSMAudioEffect autoPanEffect)
        {
            // These are assigned before base.Initialize() runs, so they are already in place for
            // it.
            AudioEffect = autoPanEffect;
            Expander = AutoPanExpander;
            PresetComboBox = PresetPullDown;
            base.Initialize();

            AddParameterDictionary((int)ParamIndex.ShapeType);
            AddParameterDictionary((int)ParamIndex.LRDepth);
            AddParameterDictionary((int)ParamIndex.LFOFreq);
            AddParameterDictionary((int)ParamIndex.SyncNote);
            AddParameterDictionary((int)ParamIndex.TempoSyncSw);

            // Each slider gets a converter bound to its parameter index and a default taken from
            // the controller's normalized default for that index.
            DepthSlider.ValueTextboxConverter =
                new EffectParameterValueConverter(this, (int)ParamIndex.LRDepth);
            DepthSlider.CtlDefValue =
                EffectController.DefaultParamNormalized((uint)ParamIndex.LRDepth);

            RateHzSlider.ValueTextboxConverter =
                new EffectParameterValueConverter(this, (int)ParamIndex.LFOFreq);
            RateHzSlider.CtlDefValue =
                EffectController.DefaultParamNormalized((uint)ParamIndex.LFOFreq);

            RateTempoSlider.ValueTextboxConverter =
                new EffectParameterValueConverter(this, (int)ParamIndex.SyncNote);
            RateTempoSlider.CtlDefValue =
                EffectController.DefaultParamNormalized((uint)ParamIndex.SyncNote);

            // Replays each stored normalized value through the external-update path so buttons,
            // slider visibility, value properties and graph start in the stored state. For the
            // value properties, the float goes to double and back unchanged, so the committed
            // callbacks find it equal to the stored value and commit nothing.
            var paramIndexes = Enum.GetValues(typeof(ParamIndex));
            foreach (int paramIndex in paramIndexes)
                OnUpdateAudioEffectValue(paramIndex, GetVsmNormalizedValue(paramIndex));

            // Subscribed only after the UI is synced, so notifications land on a fully set-up
            // panel.
            UpdateObserver.Notified += OnUpdateObserverNotified;
        }

        protected override void Terminate()
        {
            // Teardown runs in the reverse order of Initialize, starting with the notification
            // source.
            UpdateObserver.Notified -= OnUpdateObserverNotified;

            ClearParameterDictionary();

            DepthSlider.ValueTextboxConverter = null;
            RateHzSlider.ValueTextboxConverter = null;
            RateTempoSlider.ValueTextboxConverter = null;
        }

        /// <summary>
        /// ViewModelが持つAudioEffects中の適切なEffectの適切な値が更新された時のコールバック
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            // Indices outside the five enum members fall through to default and are ignored.
            var paramIndex = (ParamIndex)index;
            switch (paramIndex)
            {
                case ParamIndex.ShapeType:
                    {
                        // A plain value of 0 selects Sine; any other value selects Square.
                        int shapeType =
                            EffectController.NormalizedParamToPlain((uint)index, valueNormalized);
                        if (0 == shapeType)
                            TypeBtnSine.IsChecked = true;
                        else
                            TypeBtnSquare.IsChecked = true;
                    }
                    break;
                case ParamIndex.LRDepth:
                    // DepthValue's callback compares against the stored value, so echoing an
                    // external update does not commit it again. The graph is redrawn here
                    // unconditionally because that callback redraws only when it commits.
                    DepthValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.TempoSyncSw:
                    {
                        int osc =
                            EffectController.NormalizedParamToPlain((uint)index, valueNormalized);
                        // A plain value of 0 means rate in Hz and shows only the Hz slider; any
                        // other value shows only the tempo slider. Hidden still reserves layout
                        // space, so the two sliders do not shift the layout.
                        if (0 == osc)
                        {
                            BtnHz.IsChecked = true;
                            RateHzSlider.Visibility = Visibility.Visible;
                            RateTempoSlider.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            BtnTempo.IsChecked = true;
                            RateHzSlider.Visibility = Visibility.Hidden;
                            RateTempoSlider.Visibility = Visibility.Visible;
                        }
                    }
                    break;
                case ParamIndex.LFOFreq:
                    RateValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.SyncNote:
                    SyncNoteValue = valueNormalized;
                    // RedrawGraph ignores the value for SyncNote and reads the tick value by
                    // index, so 0f is only a placeholder argument.
                    RedrawGraph(index, 0f);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the text box to a parameter, then lets LostFocusTextBox parse the text. On success
        /// it assigns the committed property, whose callback commits and redraws. On failure it
        /// restores the box to the current parameter string.
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs args)
        {
            var textBox = sender as TextBox;
            if (null == textBox)
                return;

            int paramIndex = -1;
            if (DepthSlider.LostFocusTextBoxEquals(textBox))
            {
                paramIndex = (int)ParamIndex.LRDepth;
            }
            else if (RateHzSlider.LostFocusTextBoxEquals(textBox))
            {
                paramIndex = (int)ParamIndex.LFOFreq;
            }
            else if (RateTempoSlider.LostFocusTextBoxEquals(textBox))
            {
                paramIndex = (int)ParamIndex.SyncNote;
            }
            else
            {
                // A text box from none of the three sliders is left untouched.
                return;
            }

            string text = textBox.Text;
            if (LostFocusTextBox(paramIndex, text, out var valueInTextbox))
            {
                var paramType = (ParamIndex)paramIndex;
                switch (paramType)
                {
                    case ParamIndex.LRDepth:
                        DepthValue = valueInTextbox;
                        break;
                    case ParamIndex.LFOFreq:
                        RateValue = valueInTextbox;
                        break;
                    case ParamIndex.SyncNote:
                        SyncNoteValue = valueInTextbox;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                textBox.Text = GetParameterString(paramIndex);
            }
        }

        /// <summary>
        /// Commits the shape only when it differs from the stored plain value. If this handler runs
        /// after OnUpdateAudioEffectValue has checked a button, the stored value already matches
        /// and nothing is committed again.
        /// </summary>
        private void OnCheckedShapeTypeBtn(object sender, RoutedEventArgs e)
        {
            int plainValue = -1;
            if (TypeBtnSine.Equals(sender))
            {
                plainValue = (int)ShapeType.Sine;
            }
            else if (TypeBtnSquare.Equals(sender))
            {
                plainValue = (int)ShapeType.Square;
            }
            else
            {
                throw new ApplicationException("不正なsender");
            }
            if (GetVsmPlainValue((int)ParamIndex.ShapeType) != plainValue)
            {
                CommitVsmValue((int)ParamIndex.ShapeType, plainValue);
            }
        }

        /// <summary>
        /// Hz is plain value 0 and tempo is 1. Slider visibility changes here only together with a
        /// commit; when the values already match, OnUpdateAudioEffectValue has already set the
        /// visibility.
        /// </summary>
        private void OnCheckedBtnHzTempo(object sender, RoutedEventArgs e)
        {
            int plainValue = -1;
            Visibility rateHzVisibility = Visibility.Hidden;
            Visibility rateTempoVisibility = Visibility.Hidden;
            if (BtnHz.Equals(sender))
            {
                plainValue = 0;
                rateHzVisibility = Visibility.Visible;
                rateTempoVisibility = Visibility.Hidden;
            }
            else if (BtnTempo.Equals(sender))
            {
                plainValue = 1;
                rateHzVisibility = Visibility.Hidden;
                rateTempoVisibility = Visibility.Visible;
            }
            else
            {
                throw new ApplicationException("不正なsender");
            }

            if (GetVsmPlainValue((int)ParamIndex.TempoSyncSw) != plainValue)
            {
                CommitVsmValue((int)ParamIndex.TempoSyncSw, plainValue);
                RateHzSlider.Visibility = rateHzVisibility;
                RateTempoSlider.Visibility = rateTempoVisibility;
            }
        }

        /// <summary>
        /// Depth and Hz rate are converted from normalized to real values for the graph. SyncNote
        /// instead takes GetTickValue(index) and ignores value.
        /// </summary>
        private void RedrawGraph(int index, float value)
        {
            var paramIndex = (ParamIndex)index;
            switch (paramIndex)
            {
                case ParamIndex.LFOFreq:
                    xAutoPanGraph.GphRateHz = ParamNormalizedToRealValue(index, value);
                    break;
                case ParamIndex.LRDepth:
                    xAutoPanGraph.GphDepth = ParamNormalizedToRealValue(index, value);
                    break;
                case ParamIndex.SyncNote:
                    xAutoPanGraph.GphRateTempo = GetTickValue(index);
                    break;
                default:
                    break;
            }
        }

        private void DepthValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Both sides are cast to float before comparing, so double changes smaller than float
            // precision are skipped.
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;
            if (oldValue != newValue)
            {
                var paramIndex = ParamIndex.LRDepth;
                // The parameter is addressed by effect GUID and parameter name, not by index. A
                // failed set throws instead of leaving the graph out of step.
                if (!EffectBlock.SetParameterValue(
                        EffectGuid, GetParameterName((int)paramIndex), newValue))
                {
                    throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
                RedrawGraph((int)paramIndex, newValue);
            }
        }

        private void DepthValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float valueInTextbox = (float)(double)args.NewValue;
            var paramIndex = ParamIndex.LRDepth;
            // This compare stops an external update, which sets DepthValue, from being committed
            // back as a new edit.
            if (GetVsmNormalizedValue((int)paramIndex) != valueInTextbox)
            {
                CommitVsmValue((int)paramIndex, valueInTextbox);
                RedrawGraph((int)paramIndex, valueInTextbox);
            }
        }

        private void RateValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;
            if (oldValue != newValue)
            {
                var paramIndex = ParamIndex.LFOFreq;
                if (!EffectBlock.SetParameterValue(
                        EffectGuid, GetParameterName((int)paramIndex), newValue))
                {
                    throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
                RedrawGraph((int)paramIndex, newValue);
            }
        }

        private void RateValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float valueInTextbox = (float)(double)args.NewValue;
            var paramIndex = ParamIndex.LFOFreq;
            if (GetVsmNormalizedValue((int)paramIndex) != valueInTextbox)
            {
                CommitVsmValue((int)paramIndex, valueInTextbox);
                RedrawGraph((int)paramIndex, valueInTextbox);
            }
        }

        private void SyncNoteValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;
            if (oldValue != newValue)
            {
                var paramIndex = ParamIndex.SyncNote;
                if (!EffectBlock.SetParameterValue(
                        EffectGuid, GetParameterName((int)paramIndex), newValue))
                {
                    throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
                // newValue is passed explicitly because a preview value is never committed to the
                // stored parameters.
                xAutoPanGraph.GphRateTempo =
                    GetTickValue((int)paramIndex, newValue);
            }
        }

        private void SyncNoteValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float valueInTextbox = (float)(double)args.NewValue;
            var paramIndex = ParamIndex.SyncNote;
            if (GetVsmNormalizedValue((int)paramIndex) != valueInTextbox)
            {
                CommitVsmValue((int)paramIndex, valueInTextbox);
                // The value argument is unused for SyncNote, as in OnUpdateAudioEffectValue.
                RedrawGraph((int)paramIndex, 0f);
            }
        }

        /// <summary>
        /// Defaults to -1, so the first real selection of index 0 or more counts as a change and
        /// reaches PresetSelectedIndexDidChange.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
            DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(AutoPan),
            new PropertyMetadata(-1,
                    (d, e) => (d as AutoPan).PresetSelectedIndexPropertyChanged(e)));

        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            int oldValue = (int)args.OldValue;
            int newValue = (int)args.NewValue;
            if (oldValue != newValue)
            {
                PresetSelectedIndexDidChange(newValue);
            }
        }
    }
}
