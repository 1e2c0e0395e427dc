/*
 * Provides the editor panel for a distortion audio effect with four parameters: drive, lo-fi type,
 * lo-fi amount and output. Each parameter has two paths. Preview handlers send a value straight to
 * the running effect block through SetParameterValue without touching the sequence. Committed
 * handlers write the normalized value into the sequence's effect value inside a transaction.
 * Changes made in the sequence come back through the base class's update observer to
 * OnUpdateAudioEffectValue, which moves the sliders and buttons. The resulting property callbacks
 * compare against the stored value, so an echoed value is not committed a second time.
 */
using System;
using Ralleria.VOCALOID.VEM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect {
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using System.Windows.Media.Effects;
    using VSM;
    using Ralleria.VOCALOID.VOCALOID5.Controls;

    public partial class Distortion : EffectBase {
        public enum LoFiType {
            OFF,
            TYPE1,
            TYPE2,
            TYPE3
        }

        /// <summary>
        /// The numeric values of these members are passed directly to the effect controller as
        /// parameter indices, and Initialize walks them with Enum.GetValues to seed every control.
        /// </summary>
        public enum ParamIndex {
            DRIVE,
            LOFITYPE,
            LOFIAMOUNT,
            OUTPUT,
        }

        private const WEffectController.Type _effectType = WEffectController.Type.DISTORTION;

        /// <summary>
        /// Resolved once from the effect type and then used for every SetParameterValue call, and
        /// by the base class to look up this effect's controller.
        /// </summary>
        private readonly string _effectGuid = WEffectController.GetGuid(WEffectController.Type.DISTORTION);
        /// <summary>
        /// Position in this list equals the plain LOFITYPE value: Off at 0 up to TYPE3 button at 3.
        /// Both OnUpdateAudioEffectValue and OnCheckedTypeBtn rely on that order.
        /// </summary>
        private List<PushRadioButton> _typeButton = new List<PushRadioButton>();

        public override WEffectController.Type EffectType => _effectType;
        public override string EffectGuid => _effectGuid;

        // プロパティ:: 切り替え直後値 @[AmountValue]
        public double AmountValuePreview {
            // Preview value in normalized 0..1. Its change callback only sends the value to the
            // effect engine and never writes the sequence.
            get { return (double)GetValue(AmountValuePreviewProperty); }
            set { SetValue(AmountValuePreviewProperty, (double)value); }
        }
        /// <summary>
        /// Each change is routed to AmountValuePreviewPropertyChanged on the owning instance.
        /// </summary>
        public static readonly DependencyProperty AmountValuePreviewProperty =
            DependencyProperty.Register("AmountValuePreview", typeof(double), typeof(Distortion),
                new PropertyMetadata(0.0, (d, e) =>{ (d as Distortion).AmountValuePreviewPropertyChanged(e); }));

        // プロパティ:: VSM値 @[AmountValue]
        public double AmountValue {
            // Committed normalized value. Its change callback writes the sequence only when the
            // value differs from what is already stored there.
            get { return (double)GetValue(AmountValueProperty); }
            set { SetValue(AmountValueProperty, (double)value); }
        }
        public static readonly DependencyProperty AmountValueProperty =
            DependencyProperty.Register("AmountValue", typeof(double), typeof(Distortion),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Distortion).AmountValuePropertyChanged(e);
                }));

        // プロパティ:: 切り替え直後値 @[OutputValue]
        public double OutputValuePreview {
            // Preview counterpart for the output parameter, with the same engine-only behaviour as
            // AmountValuePreview.
            get { return (double)GetValue(OutputValuePreviewProperty); }
            set { SetValue(OutputValuePreviewProperty, (double)value); }
        }
        public static readonly DependencyProperty OutputValuePreviewProperty =
            DependencyProperty.Register("OutputValuePreview", typeof(double), typeof(Distortion),
                new PropertyMetadata(0.0, (d, e) =>{ (d as Distortion).OutputValuePreviewPropertyChanged(e); }));

        // プロパティ:: VSM値 @[OutputValue]
        public double OutputValue {
            // Committed counterpart for the output parameter, compared against the sequence before
            // anything is written.
            get { return (double)GetValue(OutputValueProperty); }
            set { SetValue(OutputValueProperty, (double)value); }
        }
        public static readonly DependencyProperty OutputValueProperty =
            DependencyProperty.Register("OutputValue", typeof(double), typeof(Distortion),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Distortion).OutputValuePropertyChanged(e);
                }));

        /// <summary>
        /// Has no CLR wrapper and is reached only by name. The default of -1 matches the value
        /// EffectBase stores for an owner with no preset chosen. Changes are forwarded to
        /// PresetSelectedIndexDidChange.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
            DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Distortion),
                new PropertyMetadata(-1, (d, e) =>
                {
                    (d as Distortion).PresetSelectedIndexPropertyChanged(e);
                }));

        public Distortion() {
            InitializeComponent();
            // Only the amount and output sliders accept typed text here. The drive slider is
            // handled by the two drive value handlers instead.
            AmountSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            OutputSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
        }

        /// <summary>
        /// Order matters here. AudioEffect, Expander and PresetComboBox must be set before the base
        /// Initialize, because it throws when the first two are null and fills the preset list
        /// through the third.
        /// </summary>
        public override void Initialize(WIVSMAudioEffect distortionEffect) {
            AudioEffect = distortionEffect;
            Expander = DistortionExpander;
            PresetComboBox = PresetPullDown;
            Initialize();
            // Every parameter must be registered before any lookup by index, because
            // GetParameterName returns null for unregistered indices and the value getters then
            // fail.
            AddParameterDictionary((int)ParamIndex.DRIVE);
            AddParameterDictionary((int)ParamIndex.LOFITYPE);
            AddParameterDictionary((int)ParamIndex.LOFIAMOUNT);
            AddParameterDictionary((int)ParamIndex.OUTPUT);


            _typeButton.Add(TypeBtnOff);
            _typeButton.Add(TypeBtn1);
            _typeButton.Add(TypeBtn2);
            _typeButton.Add(TypeBtn3);

            // Amount and output sliders work in normalized units, so their default is the
            // normalized default and their text is converted per parameter.
            AmountSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LOFIAMOUNT);
            AmountSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LOFIAMOUNT);
            OutputSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.OUTPUT);
            OutputSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.OUTPUT);
            // The drive slider works in plain integer units, so its default and its range come
            // from converting the controller's normalized values to plain ones.
            DriveSlider.CtlDefValue = EffectController.NormalizedParamToPlain((uint)ParamIndex.DRIVE, EffectController.DefaultParamNormalized((uint)ParamIndex.DRIVE));
            EffectController.PlainParamRange((uint)ParamIndex.DRIVE, out int driveMin, out int driveMax);
            DriveSlider.Minimum = driveMin;
            DriveSlider.Maximum = driveMax;

            // Pushes the values currently stored in the sequence into the controls. Because the
            // committed properties compare against the sequence, this seeding does not commit
            // anything.
            foreach (int indexValue in Enum.GetValues(typeof(ParamIndex))) {
                OnUpdateAudioEffectValue(indexValue, GetVsmNormalizedValue(indexValue));
            }

            // Subscribes last, so that notifications only arrive once the controls and the
            // parameter dictionary are ready.
            UpdateObserver.Notified += OnUpdateObserverNotified;
        }

        protected override void Terminate() {
            // Unsubscribes first, so that a notification arriving during teardown cannot reach
            // cleared dictionaries or buttons.
            UpdateObserver.Notified -= OnUpdateObserverNotified;
            ClearParameterDictionary();
            _typeButton.Clear();
            AmountSlider.ValueTextboxConverter = null;
            OutputSlider.ValueTextboxConverter = null;
            return;
        }

        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized) {
            switch ((ParamIndex)index) {
                case ParamIndex.DRIVE:
                    // Drive is shown as a plain integer, converted from the normalized value.
                    DriveSlider.Value = EffectController.NormalizedParamToPlain((uint)index, valueNormalized);
                    break;
                case ParamIndex.LOFITYPE:
                    // The plain type value picks the button by its position in _typeButton. For
                    // example, a plain value of 2 checks TypeBtn2.
                    _typeButton[EffectController.NormalizedParamToPlain((uint)index, valueNormalized)].IsChecked = true;
                    break;
                case ParamIndex.LOFIAMOUNT:
                    // Setting the committed property runs its change callback. That callback finds
                    // the value already equal in the sequence and so writes nothing back.
                    AmountValue = valueNormalized;
                    break;
                case ParamIndex.OUTPUT:
                    OutputValue = valueNormalized;
                    break;
                default:
                    break;
            }
        }

        private void OnLostFocusTextBox(object sender, RoutedEventArgs args) {
            var textBox = sender as TextBox;
            if (textBox == null) {
                return;
            }
            int index;
            // Works out which slider owns the text box that lost focus. A text box belonging to
            // neither slider is ignored.
            if (AmountSlider.LostFocusTextBoxEquals(textBox)) {
                index = (int)ParamIndex.LOFIAMOUNT;
            } else if (OutputSlider.LostFocusTextBoxEquals(textBox)) {
                index = (int)ParamIndex.OUTPUT;
            } else {
                return;
            }
            string text = textBox.Text;
            float floatValue = 0;
            // On success the parsed value is normalized and clamped to 0..1, and assigning it to
            // the committed property writes it to the sequence.
            if (LostFocusTextBox(index, text, out floatValue)) {
                switch ((ParamIndex)index) {
                    case ParamIndex.LOFIAMOUNT:
                        AmountValue = floatValue;
                        break;
                    case ParamIndex.OUTPUT:
                        OutputValue = floatValue;
                        break;
                    default:
                        break;
                }
            } else {
                // Unparseable text is replaced with the current stored value and its unit label,
                // so the box never keeps invalid input.
                textBox.Text = GetParameterString(index);
            }
        }

        private void OnDriveValuePreviewChanged(object sender, RoutedEventArgs args) {
            var slider = sender as DistSliderControl;
            if (slider == null) {
                return;
            }
            // The slider value is truncated to an integer before conversion. For example, 3.7
            // becomes 3.
            int sliderValue = (int)(slider.Value);
            int index = (int)ParamIndex.DRIVE;
            float valueNormalized = EffectController.PlainParamToNormalized((ulong)index, sliderValue);
            // Sends the value only to the live effect block, for immediate audition, and throws if
            // the block refuses it. The sequence is updated later by OnDriveValueChanged.
            if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), valueNormalized)) {
                throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
            }
        }

        private void OnDriveValueChanged(object sender, RoutedEventArgs args) {
            var slider = sender as DistSliderControl;
            if (slider == null) {
                return;
            }
            int sliderValue = (int)(slider.Value);
            int index = (int)ParamIndex.DRIVE;
            var valuePlain = GetVsmPlainValue(index);
            // Commits only on a real change. This avoids adding a transaction when the slider was
            // moved programmatically to a value that is already stored.
            if (valuePlain != sliderValue) {
                CommitVsmValue(index, sliderValue);
            }
        }

        private void OnCheckedTypeBtn(object sender, RoutedEventArgs args) {
            var button = sender as PushRadioButton;
            if (button == null) {
                return;
            }
            int index = (int)ParamIndex.LOFITYPE;

            // Finds the checked button's position, which is its plain type value, and stops at the
            // first match.
            for (int tableindex = 0; tableindex < _typeButton.Count; tableindex++) {
                if (button.Equals(_typeButton[tableindex])) {
                    // Skips the commit when the sequence already holds this type, as happens when
                    // OnUpdateAudioEffectValue checks the button itself.
                    if (GetVsmPlainValue((int)index) == tableindex) {
                        break;
                    } else {
                        CommitVsmValue((int)index, tableindex);
                    }
                    break;
                }
            }
        }

        // プロパティ:: 切り替え直後値 @[AmountValue]
        private void AmountValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args) {
            // Dependency property values are double, while the engine takes float, so the value is
            // narrowed before sending.
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;
            int index = (int)ParamIndex.LOFIAMOUNT;
            if (oldValue != newValue) {
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName((int)index), newValue)) {
                    throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        // プロパティ:: VSM値 @[AmountValue]
        private void AmountValuePropertyChanged(DependencyPropertyChangedEventArgs args) {
            float newValue = (float)(double)args.NewValue;
            int index = (int)ParamIndex.LOFIAMOUNT;
            // This comparison is what stops a value echoed back from the update observer being
            // committed again.
            if (GetVsmNormalizedValue((int)index) != newValue) {
                CommitVsmValue((int)index, newValue);
            }
        }

        // プロパティ:: 切り替え直後値 @[OutputValue]
        private void OutputValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args) {
            // Same narrowing and engine-only send as the amount preview, here for the output
            // parameter.
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;
            int index = (int)ParamIndex.OUTPUT;
            if (oldValue != newValue) {
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName((int)index), newValue)) {
                    throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        // プロパティ:: VSM値 @[OutputValue]
        private void OutputValuePropertyChanged(DependencyPropertyChangedEventArgs args) {
            float newValue = (float)(double)args.NewValue;
            int index = (int)ParamIndex.OUTPUT;
            // Same echo guard as the amount property: the write happens only when the sequence
            // holds a different value.
            if (GetVsmNormalizedValue((int)index) != newValue) {
                CommitVsmValue((int)index, newValue);
            }
        }

        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs args) {
            int oldValue = (int)args.OldValue;
            int newValue = (int)args.NewValue;
            // Forwards only real changes, and the base class applies its own check against the
            // index remembered for this owner.
            if (oldValue != newValue) {
                PresetSelectedIndexDidChange(newValue);
            }
        }
    }
}
