/*
 * Code-behind for a reverb effect panel, where three knobs (initial delay, reverb time, dry/wet
 * mix) and three type buttons edit an audio effect's parameters and a child ReverbGraph is redrawn
 * from them. Each knob has a pair of dependency properties. The Preview one pushes its value
 * straight to EffectBlock.SetParameterValue. The other one calls CommitVsmValue, but only when the
 * value differs from GetVsmNormalizedValue. Initialize(WIVSMAudioEffect) wires the base state,
 * registers the parameters, loads current values into the controls and subscribes to
 * UpdateObserver, and Terminate reverses the subscription and converters. Reverb time text is
 * converted using the current TYPE value, gathered by CreateInterlockDispParameterList.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    /// <summary>
    /// Reverb.xaml の相互作用ロジック
    /// </summary>
    public partial class Reverb : EffectBase
    {
        /// <summary>
        /// Drives both EffectType and the per-instance GUID lookup below, so changing it retargets
        /// every EffectBlock call in this class.
        /// </summary>
        private const WEffectController.Type _effectType = WEffectController.Type.REVERB;
        /// <summary>
        /// Values are the effect's parameter indices and are cast to int or ulong for every
        /// controller call. Initialize walks Enum.GetValues over this enum, so any member added
        /// here is also loaded at startup.
        /// </summary>
        public enum ParamIndex
        {
            REVERBTIME = 0,
            INITIALDELAY = 1,
            MIX = 10,
            TYPE = 11,
        }

        /// <summary>
        /// Plain (non-normalized) values of the TYPE parameter after NormalizedParamToPlain; each
        /// maps to one toggle button.
        /// </summary>
        public enum ReverbType
        {
            HALL = 0,
            ROOM = 1,
            PLATE = 2,
        }

        public override WEffectController.Type EffectType
        {
            get { return _effectType; }
        }

        public override string EffectGuid
        {
            get { return _effectGuid; }
        }

        /// <summary>
        /// Resolved once per instance from the constant type. It is the key passed with every
        /// parameter name to EffectBlock get and set calls.
        /// </summary>
        private readonly string _effectGuid = WEffectController.GetGuid(_effectType);

        /// <summary>
        /// Setting this sends the reverb time straight to the effect block and redraws the graph,
        /// bypassing the commit path that TimeValue uses.
        /// </summary>
        public static readonly DependencyProperty TimeValuePreviewProperty = DependencyProperty.Register(
            "TimeValuePreview",
            typeof(double),
            typeof(Reverb),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as Reverb;
                p.TimeValuePreviewPropertyChanged(e);
            }
            ));

        public double TimeValuePreview
        {
            get
            {
                return (double)this.GetValue(TimeValuePreviewProperty);
            }
            set
            {
                SetValue(TimeValuePreviewProperty, value);
            }
        }

        /// <summary>
        /// Committing reverb time value, set by OnUpdateAudioEffectValue and by the knob's text
        /// box. Its handler commits only when the value differs from the stored one, so values
        /// pushed in from the stored state are not committed again.
        /// </summary>
        public static readonly DependencyProperty TimeValueProperty = DependencyProperty.Register(
            "TimeValue",
            typeof(double),
            typeof(Reverb),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as Reverb;
                p.TimeValuePropertyChanged(e);
            }
            ));

        public double TimeValue
        {
            get
            {
                return (double)this.GetValue(TimeValueProperty);
            }
            set
            {
                SetValue(TimeValueProperty, value);
            }
        }

        /// <summary>
        /// Delay counterpart of TimeValuePreview: an uncommitted direct write to the effect block.
        /// </summary>
        public static readonly DependencyProperty DelayValuePreviewProperty = DependencyProperty.Register(
            "DelayValuePreview",
            typeof(double),
            typeof(Reverb),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as Reverb;
                p.DelayValuePreviewPropertyChanged(e);
            }
            ));

        public double DelayValuePreview
        {
            get
            {
                return (double)this.GetValue(DelayValuePreviewProperty);
            }
            set
            {
                SetValue(DelayValuePreviewProperty, value);
            }
        }

        /// <summary>
        /// Committing delay value; follows the same compare-then-commit rule as TimeValue.
        /// </summary>
        public static readonly DependencyProperty DelayValueProperty = DependencyProperty.Register(
            "DelayValue",
            typeof(double),
            typeof(Reverb),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as Reverb;
                p.DelayValuePropertyChanged(e);
            }
            ));

        public double DelayValue
        {
            get
            {
                return (double)this.GetValue(DelayValueProperty);
            }
            set
            {
                SetValue(DelayValueProperty, value);
            }
        }

        /// <summary>
        /// Mix counterpart of TimeValuePreview: an uncommitted direct write to the effect block.
        /// </summary>
        public static readonly DependencyProperty DryWetValuePreviewProperty = DependencyProperty.Register(
            "DryWetValuePreview",
            typeof(double),
            typeof(Reverb),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as Reverb;
                p.DryWetValuePreviewPropertyChanged(e);
            }
            ));

        public double DryWetValuePreview
        {
            get
            {
                return (double)this.GetValue(DryWetValuePreviewProperty);
            }
            set
            {
                SetValue(DryWetValuePreviewProperty, value);
            }
        }

        /// <summary>
        /// Committing mix value; follows the same compare-then-commit rule as TimeValue.
        /// </summary>
        public static readonly DependencyProperty DryWetValueProperty = DependencyProperty.Register(
            "DryWetValue",
            typeof(double),
            typeof(Reverb),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as Reverb;
                p.DryWetValuePropertyChanged(e);
            }
            ));

        public double DryWetValue
        {
            get
            {
                return (double)this.GetValue(DryWetValueProperty);
            }
            set
            {
                SetValue(DryWetValueProperty, value);
            }
        }

        /// <summary>
        /// Default -1 stands for no selection. The handler forwards only actual changes to
        /// PresetSelectedIndexDidChange.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty = DependencyProperty.Register(
            "PresetSelectedIndex",
            typeof(int),
            typeof(Reverb),
            new PropertyMetadata(-1, (d, e) =>
            {
                var p = d as Reverb;
                p.PresetSelectedIndexPropertyChanged(e);
            }));

        /// <summary>
        /// All three knob text boxes share one lost-focus handler, which works out from the sender
        /// which parameter was edited.
        /// </summary>
        public Reverb()
        {
            InitializeComponent();

            DelayKnob.ValueTextBoxLostFocus += OnLostFocusTextBox;
            ReverbTimeKnob.ValueTextBoxLostFocus += OnLostFocusTextBox;
            DryWetKnob.ValueTextBoxLostFocus += OnLostFocusTextBox;

        }

        /// <summary>
        /// Assigns the base class's effect, expander and preset combo references before calling the
        /// parameterless base Initialize. It then registers the four parameter indices and gives
        /// each knob a text converter bound to its index, plus the controller's default normalized
        /// value.
        /// </summary>
        public override void Initialize(WIVSMAudioEffect reverbEffect)
        {
            AudioEffect = reverbEffect;
            Expander = ReverbExpander;
            PresetComboBox = PresetPullDown;

            Initialize();

            AddParameterDictionary((int)ParamIndex.INITIALDELAY);
            AddParameterDictionary((int)ParamIndex.REVERBTIME);
            AddParameterDictionary((int)ParamIndex.MIX);
            AddParameterDictionary((int)ParamIndex.TYPE);

            DelayKnob.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.INITIALDELAY);
            DelayKnob.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.INITIALDELAY);

            ReverbTimeKnob.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.REVERBTIME);
            ReverbTimeKnob.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.REVERBTIME);

            DryWetKnob.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.MIX);
            DryWetKnob.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.MIX);

            // Enum.GetValues returns the members sorted by value (0, 1, 10, 11), so TYPE is
            // handled last and its OnUpdateReverbTime call sees the reverb time already loaded.
            foreach (int param_index in Enum.GetValues(typeof(ParamIndex)))
            {
                this.OnUpdateAudioEffectValue(param_index, this.GetVsmNormalizedValue(param_index));
            }

            // Subscribed only after the initial values are in place. Terminate removes this same
            // handler.
            UpdateObserver.Notified += OnUpdateObserverNotified;
        }

        /// <summary>
        /// Unhooks the observer first, then clears the parameter registrations and the knob
        /// converters set up in Initialize.
        /// </summary>
        protected override void Terminate()
        {
            UpdateObserver.Notified -= OnUpdateObserverNotified;
            ClearParameterDictionary();

            DelayKnob.ValueTextboxConverter = null;
            ReverbTimeKnob.ValueTextboxConverter = null;
            DryWetKnob.ValueTextboxConverter = null;
        }

        /// <summary>
        /// Routes an incoming normalized value to the matching property. The property-changed
        /// handler then compares it with GetVsmNormalizedValue, so no commit happens when the value
        /// already matches. Indices not listed in ParamIndex are ignored.
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            ParamIndex param_index = (ParamIndex)index;
            switch (param_index)
            {
                case ParamIndex.INITIALDELAY:
                    DelayValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.REVERBTIME:
                    TimeValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.MIX:
                    DryWetValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.TYPE:
                    // Converts the normalized TYPE to its plain value first. For example, a plain
                    // result of 1 checks TypeBtnRoom. A result outside 0..2 leaves the buttons
                    // unchanged, but the reverb time text is still refreshed.
                    switch ((ReverbType)EffectController.NormalizedParamToPlain((ulong)index, valueNormalized))
                    {
                        case ReverbType.HALL:
                            TypeBtnHall.IsChecked = true;
                            break;
                        case ReverbType.ROOM:
                            TypeBtnRoom.IsChecked = true;
                            break;
                        case ReverbType.PLATE:
                            TypeBtnPlate.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                    OnUpdateReverbTime();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Parses the text typed into a knob's box. On success it assigns the committing property.
        /// On failure it restores the box from GetParameterString, so invalid text never stays
        /// visible. Text boxes not owned by one of the three knobs are ignored.
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs args)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;

            int index = -1;
            if (DelayKnob.LostFocusTextBoxEquals(textBox))
                index = (int)ParamIndex.INITIALDELAY;
            else if (ReverbTimeKnob.LostFocusTextBoxEquals(textBox))
                index = (int)ParamIndex.REVERBTIME;
            else if (DryWetKnob.LostFocusTextBoxEquals(textBox))
                index = (int)ParamIndex.MIX;
            else
                return;

            var txt = textBox.Text;
            float value;

            if (LostFocusTextBox(index, txt, out value))
            {
                switch ((ParamIndex)index)
                {
                    case ParamIndex.INITIALDELAY:
                        DelayValue = value;
                        break;
                    case ParamIndex.REVERBTIME:
                        TimeValue = value;
                        break;
                    case ParamIndex.MIX:
                        DryWetValue = value;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                textBox.Text = GetParameterString(index);
            }
        }

        /// <summary>
        /// Maps the sender to a ReverbType plain value and throws for any other sender. The value
        /// is committed only when it differs from the stored plain value, and then the reverb time
        /// display is refreshed because its notation depends on the type.
        /// </summary>
        private void OnCheckedTypeBtn(object sender, RoutedEventArgs args)
        {
            int value = -1;

            if (TypeBtnHall.Equals(sender))                  value = (int)ReverbType.HALL;
            else if (TypeBtnRoom.Equals(sender))             value = (int)ReverbType.ROOM;
            else if (TypeBtnPlate.Equals(sender))            value = (int)ReverbType.PLATE;
            else throw new ApplicationException("不正なsender");

            const int index = (int)ParamIndex.TYPE;
            if (GetVsmPlainValue(index) != value)
            {
                CommitVsmValue(index, value);
                OnUpdateReverbTime();
            }
        }

        /// <summary>
        /// Converts the normalized value to a real value with ParamNormalizedToRealValue before
        /// handing it to the graph. TYPE and unknown indices draw nothing.
        /// </summary>
        private void RedrawGraph(int index, float value)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.INITIALDELAY:
                    xReverbGraph.RevGphDelayTime = ParamNormalizedToRealValue(index, value);
                    break;
                case ParamIndex.REVERBTIME:
                    xReverbGraph.RevGphRevTime = ParamNormalizedToRealValue(index, value);
                    break;
                case ParamIndex.MIX:
                    xReverbGraph.RevGphDryWet = ParamNormalizedToRealValue(index, value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the reverb time text only when the knob already has a forced text, appending
        /// the controller's parameter label. It always redraws the graph from the stored normalized
        /// value.
        /// </summary>
        private void OnUpdateReverbTime()
        {
            const int index = (int)ParamIndex.REVERBTIME;
            // 音符分表記開始（有効な場合は単位表記はキャンセルされる）
            if (ReverbTimeKnob.ForceText != null)
            {
                var txt = StringValueFrom(GetVsmNormalizedValue(index), index);
                ReverbTimeKnob.ForceText = txt + EffectController.ParameterLabel((ulong)index);
            }
            this.RedrawGraph(index, GetVsmNormalizedValue(index));
        }

        /// <summary>
        /// Collects the current values of the parameters the reverb time text depends on (only
        /// TYPE), read by name from EffectBlock. Returns null when EffectBlock is null, a name is
        /// empty or the value comes back as float.MinValue. Callers then fall back to other
        /// conversions.
        /// </summary>
        private System.Collections.Generic.List<WEffectController.VEMBatchParameterInfo> CreateInterlockDispParameterList()
        {
            if (EffectBlock == null)
            {
                return null;
            }

            int[] indexs = { (int)ParamIndex.TYPE }; // 現状はREVERBTIMEの単位(Sec, Note)にのみ使用しているのでTYPEだけでOK
            var ret = new System.Collections.Generic.List<WEffectController.VEMBatchParameterInfo>();

            foreach (var index in indexs)
            {
                string param_name = GetParameterName(index);

                if (string.IsNullOrEmpty(param_name))
                {
                    return null;
                }

                // WEffectBlock.GetParameterValue（VCM用関数）を使い、バッチ情報に対応した値を取得する
                float val = EffectBlock.GetParameterValue(EffectGuid, param_name);
                // float.MinValue is handled as the failure result of GetParameterValue.
                if (val == float.MinValue)
                {
                    return null;
                }

                ret.Add(new WEffectController.VEMBatchParameterInfo((ulong)index, val));
            }

            return ret;
        }

        /// <summary>
        /// Only reverb time uses the type-dependent parser; all other indices go to the base
        /// implementation. Returns null if the dependency list cannot be built or the parse fails.
        /// </summary>
        public override float? FloatValueFrom(string text, int index)
        {
            // 各パラメーターで対応していなければ親クラスEffectBaseの関数でControllerの従来手法にフォールバック
            if (index != (int)ParamIndex.REVERBTIME)
            {
                return base.FloatValueFrom(text, index);
            }

            var param_infos = CreateInterlockDispParameterList();
            if (param_infos == null)
            {
                return null;
            }

            // EDXのHTFからの呼び出しでないケースでは単位表記が除去されないので、重複付加を避けるためにここで除去する
            string entityName = EffectController.ParameterLabel((ulong)index);
            // Replace removes every occurrence of the label, not just the trailing one. For
            // example, if the label is "x", the text "2.0x" becomes "2.0". An empty label skips
            // this step.
            if (entityName != String.Empty && text.EndsWith(entityName))
            {
                text = text.Replace(entityName, String.Empty);
            }

            float value = 0f;
            bool ret = EffectController.StringToParamNormalizedInterlockDisp(param_infos, text, out value);
            if (!ret)
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// For reverb time, any failure returns the raw normalized number as text. For example,
        /// 0.25 becomes "0.25" instead of a formatted time.
        /// </summary>
        public override string StringValueFrom(float floatValue, int index)
        {
            // 各パラメーターで対応していなければ親クラスEffectBaseの関数でControllerの従来手法にフォールバック
            if (index != (int)ParamIndex.REVERBTIME)
            {
                return base.StringValueFrom(floatValue, index);
            }

            var param_infos = CreateInterlockDispParameterList();
            if (param_infos == null)
            {
                return floatValue.ToString();
            }

            string text = "";
            bool ret = EffectController.ParamNormalizedInterlockDispToString(param_infos, floatValue, out text);
            if (!ret)
            {
                return floatValue.ToString();
            }

            return text;
        }

        /// <summary>
        /// Old and new values are compared after narrowing to float, so doubles that differ only
        /// below float precision count as no change. A failed write throws, and the graph is
        /// redrawn only on success.
        /// </summary>
        private void TimeValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var oldValue = (float)(double)args.OldValue;
            var newValue = (float)(double)args.NewValue;
            if (oldValue == newValue)
            {
                return;
            }

            int param_index = (int)ParamIndex.REVERBTIME;
            var ret = EffectBlock.SetParameterValue(EffectGuid, GetParameterName(param_index), newValue);
            if (!ret)
            {
                throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
            }

            RedrawGraph(param_index, newValue);
        }

        /// <summary>
        /// Commits only when the value differs from the stored one, then redraws.
        /// </summary>
        private void TimeValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newValue = (float)(double)args.NewValue;

            int index = (int)ParamIndex.REVERBTIME;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue((int)ParamIndex.REVERBTIME, newValue);
                RedrawGraph((int)ParamIndex.REVERBTIME, newValue);
            }
        }

        /// <summary>
        /// Same flow as TimeValuePreviewPropertyChanged, for the initial delay parameter.
        /// </summary>
        private void DelayValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var oldValue = (float)(double)args.OldValue;
            var newValue = (float)(double)args.NewValue;
            if (oldValue == newValue)
            {
                return;
            }

            int index = (int)ParamIndex.INITIALDELAY;
            var ret = EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue);
            if (!ret)
            {
                throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
            }

            RedrawGraph(index, newValue);
        }

        /// <summary>
        /// Same compare-then-commit flow as TimeValuePropertyChanged, for the initial delay
        /// parameter.
        /// </summary>
        private void DelayValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {

            float newValue = (float)(double)args.NewValue;

            int index = (int)ParamIndex.INITIALDELAY;

            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Same flow as TimeValuePreviewPropertyChanged, for the mix parameter.
        /// </summary>
        private void DryWetValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var oldValue = (float)(double)args.OldValue;
            var newValue = (float)(double)args.NewValue;
            if (oldValue == newValue)
            {
                return;
            }

            int index = (int)ParamIndex.MIX;
            var ret = EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue);
            if (!ret)
            {
                throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
            }

            RedrawGraph(index, newValue);
        }

        /// <summary>
        /// Same compare-then-commit flow as TimeValuePropertyChanged, for the mix parameter.
        /// </summary>
        private void DryWetValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newValue = (float)(double)args.NewValue;

            int index = (int)ParamIndex.MIX;

            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }

        }

        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var oldValue = (int)args.OldValue;
            var newValue = (int)args.NewValue;
            if (oldValue != newValue)
            {
                this.PresetSelectedIndexDidChange(newValue);
            }
        }
    }
}
