/*
 * Provides the shared base for audio effect panels. It links a sequence effect object to its live
 * effect block and controller, and keeps a two-way map between parameter indices and names. Values
 * read and written in the sequence are normalized floats, with conversion to plain integers,
 * display strings and tick values done through the controller. Every write to the sequence goes
 * through a Transaction. The update observer carries changes back to the subclass through
 * OnUpdateAudioEffectValue. Subclasses must set AudioEffect and Expander, call Initialize,
 * register their parameters, and undo this in Terminate. The selected preset is remembered per
 * owning master, track or part.
 */
namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using System.Linq;
    using Ralleria.VOCALOID.VOCALOID5.Controls;
    using VSM;
    using VEM;

    public abstract class EffectBase : UserControl {
        public abstract WEffectController.Type EffectType { get; }
        public abstract string EffectGuid{ get; }
        public abstract void Initialize(WIVSMAudioEffect vsmEffect);
        /// <summary>
        /// Null when the DataContext is not an AudioEffectViewModel. Initialize throws in that
        /// case.
        /// </summary>
        protected WIVSMSequence Sequence => (DataContext as AudioEffectViewModel)?.Sequence;
        protected Ralleria.VOCALOID.VSM.WIVSMAudioEffect AudioEffect { get; set; }
        /// <summary>
        /// Recomputed on every access from the application's effect engine, so it follows whichever
        /// AudioEffect is currently assigned.
        /// </summary>
        protected WEffectBlock EffectBlock => App.EffectEngine?.EffectBlockOf(AudioEffect);
        protected Ralleria.VOCALOID.VOCALOID5.Controls.EffectExpander Expander { get; set; }
        /// <summary>
        /// Null when there is no effect block. Several members below use it without a null check,
        /// so they require a successful Initialize first.
        /// </summary>
        protected WEffectController EffectController => EffectBlock?.EffectController(EffectGuid);
        protected WIVSMUpdateObserver UpdateObserver => ((MainViewModel)Application.Current?.MainWindow?.DataContext)?.UpdateObserver;
        /// <summary>
        /// Kept one-to-one by AddParameterDictionary, so a name maps back to exactly one index.
        /// </summary>
        private Dictionary<int, string> _parameterNameDictionary = new Dictionary<int, string>();

        /// <summary>
        /// Identifies the owner of the effect, which is the sequence, track or part. It is chosen
        /// in Initialize from the block type.
        /// </summary>
        private IntPtr _presetIntPtrKey = IntPtr.Zero;
        /// <summary>
        /// Remembers the last chosen preset index per owner key, with -1 meaning none chosen. It
        /// lives as long as this instance and is emptied by EffectUpdateSequence.
        /// </summary>
        private Dictionary<IntPtr, int> _presetDictionary = new Dictionary<IntPtr, int>();
        protected FlatComboBox PresetComboBox { get; set; }

        protected EffectBase() : base() {
        }

        /// <summary>
        /// Lookup indexed by a plain parameter value from 0 to 17. For example, a plain value of 7
        /// yields 640.
        /// </summary>
        private static readonly int[] _tickTable = {
             1920,  960,  480,  240,  120,   60,
             1280,  640,  320,  160,   80,   40,
             2880, 1440,  720,  360,  180,   90
        };

        public void Remove() {
            // Forgets only this owner's remembered preset, then lets the subclass unhook, and
            // finally drops the references.
            if (_presetDictionary.ContainsKey(_presetIntPtrKey)) {
                _presetDictionary.Remove(_presetIntPtrKey);
            }
            Terminate();
            AudioEffect = null;
            Expander = null;
            return;
        }

        public void EffectUpdateSequence() {
            // Clears the remembered presets for every owner, not just the current one, and
            // detaches from the effect.
            _presetDictionary.Clear();
            _presetIntPtrKey = IntPtr.Zero;
            AudioEffect = null;
            Expander = null;
            return;
        }

        protected void Initialize() {
            if (AudioEffect == null || Expander == null) {
                throw new ApplicationException("初期化に必要なオブジェクトがnull");
            }
            // Sequence comes from DataContext, so the view model must already be bound when this
            // runs.
            if (Sequence == null) {
                throw new ApplicationException("WIVSMSequenceの取得に失敗");
            }
            // A missing effect block is treated as Invalid and so reaches the throwing default
            // case.
            WEffectBlock.VEMEffectBlockType type = EffectBlock?.EffectBlockType ?? WEffectBlock.VEMEffectBlockType.Invalid;
            switch (type) {
                case WEffectBlock.VEMEffectBlockType.Master:
                    _presetIntPtrKey = (IntPtr)Sequence;
                    break;
                case WEffectBlock.VEMEffectBlockType.Track: {
                    // For track and part blocks the owner is the effect's grandparent in the
                    // sequence tree.
                    WIVSMTrack ivsmTrack = AudioEffect.Parent?.Parent as WIVSMTrack;
                    _presetIntPtrKey = (IntPtr)ivsmTrack;
                    break;
                }
                case WEffectBlock.VEMEffectBlockType.Part: {
                    WIVSMPart ivsmPart = AudioEffect.Parent?.Parent as WIVSMPart;
                    _presetIntPtrKey = (IntPtr)ivsmPart;
                    break;
                }
                default:
                    throw new ApplicationException("EffectBlockTypeが無効");
            }
            // The expander's bypass toggle is wired to commit through BypassCommitChanged, and
            // then shows the stored bypass state.
            Expander.BypassChanged = BypassCommitChanged;
            Expander.IsBypass = AudioEffect.IsBypassed;
            ulong numPreset = EffectController?.NumPreset ?? 0;

            if (PresetComboBox != null && numPreset > 0) {
                string[] presetNames = new string[numPreset];
                for (ulong preset = 0; preset < numPreset; preset++) {
                    presetNames[preset] = EffectController.PresetName(preset);
                }
                PresetComboBox.ItemsSource = presetNames;
                // An owner seen for the first time starts at -1, so the combo box shows no
                // selection until a preset is picked.
                if (!_presetDictionary.ContainsKey(_presetIntPtrKey)) {
                    _presetDictionary.Add(_presetIntPtrKey, -1);
                }
                PresetComboBox.SelectedIndex = _presetDictionary[_presetIntPtrKey];
            }
        }

        protected abstract void Terminate();
        protected abstract void OnUpdateAudioEffectValue(int index, float valueNormalized);

        protected void PresetSelectedIndexDidChange(int selectedIndex) {
            // Acts only for a known owner and a different index. The new index is stored before
            // the preset is applied.
            if (_presetDictionary.ContainsKey(_presetIntPtrKey)
                    && selectedIndex != _presetDictionary[_presetIntPtrKey]) {
                _presetDictionary[_presetIntPtrKey] = selectedIndex;
                ulong numParam = EffectController.NumParameter;
                // Reads every registered parameter back after the preset changes and writes it
                // into the sequence inside one transaction. Result is set only after all writes
                // succeed.
                using (Transaction transaction = new Transaction(Sequence, false)) {
                    switch (EffectBlock.EffectBlockType) {
                        default:
                            // Master and track blocks change the preset on the controller and read
                            // the new values back from it.
                            if (!EffectController.ChangePreset((ulong)selectedIndex)) {
                                throw new ApplicationException("Audioエフェクト本体のプリセット変更に失敗");
                            }
                            // Indices that were never registered give a null name and are skipped.
                            for (ulong p = 0; p < numParam; p++) {
                                if (string.IsNullOrEmpty(GetParameterName((int)p))) {
                                    continue;
                                }
                                WIVSMEffectValue ivsmEffectValue = GetVsmEffectValue((int)p);
                                if (ivsmEffectValue == null) {
                                    throw new ApplicationException("VSMエフェクトバリューオブジェクトの取得に失敗");
                                }
                                float value = EffectController.ParamNormalized(p);
                                ivsmEffectValue.RawFloat = value;
                            }
                            transaction.Result = true;
                            break;
                        // Part blocks change the preset through the part block by effect GUID, and
                        // read each value back by parameter name.
                        case WEffectBlock.VEMEffectBlockType.Part:
                            WPartEffectBlock partEffectBlock = EffectBlock as WPartEffectBlock;
                            if (!partEffectBlock.ChangePreset(EffectGuid, (ulong)selectedIndex)) {
                                throw new ApplicationException("パートエフェクトブロックのプリセット変更に失敗");
                            }
                            for (ulong p = 0; p < numParam; p++) {
                                string parameterName = GetParameterName((int)p);
                                if (string.IsNullOrEmpty(parameterName)) {
                                    continue;
                                }
                                float value = 0;
                                if (!partEffectBlock.EffectParameter(EffectGuid, parameterName, out value)) {
                                    throw new ApplicationException("パートエフェクトブロックからプリセット値の取得に失敗");
                                }
                                WIVSMEffectValue ivsmEffectValue = GetVsmEffectValue((int)p);
                                if (ivsmEffectValue == null) {
                                    throw new ApplicationException("VSMエフェクトバリューオブジェクトの取得に失敗");
                                }
                                ivsmEffectValue.RawFloat = value;
                            }
                            transaction.Result = true;
                            break;
                    }
                }
            }
        }

        protected bool LostFocusTextBox(int index, string text, out float valueNormalized) {
            valueNormalized = 0.0f;
            if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(text)) {
                return false;
            }
            var label = EffectController.ParameterLabel((ulong)index);
            // Strips the unit label from typed text. For example, with a label of "%", "50%"
            // becomes "50". Replace removes every occurrence of the label, not only the suffix.
            if (label != string.Empty && text.EndsWith(label)) {
                text = text.Replace(label, string.Empty);
            }
            float? floatValueNullable = FloatValueFrom(text, index);
            if (floatValueNullable == null) {
                return false;
            }
            // Clamps the result to 0..1. For example, a parsed 1.2 becomes 1.0.
            valueNormalized = Math.Max(0.0f, Math.Min(1.0f, (float)floatValueNullable));
            return true;
        }

        protected double ParamNormalizedToRealValue(int index, float valueNormalized) {
            // Derives a number from the display string. A trailing "k" is removed and scales the
            // value by 1000, so "2.5k" becomes 2500. double.Parse throws if the remainder is not a
            // number.
            string valueString = StringValueFrom(valueNormalized, index);
            double scale = 1.0;
            if (valueString.EndsWith("k")) {
                valueString = valueString.Substring(0, valueString.Length - 1);
                scale = 1000.0f;
            }
            return (double.Parse(valueString) * scale);
        }

        protected void AddParameterDictionary(int index) {
            // Rejects an empty name, a repeated index and a repeated name, which keeps the reverse
            // lookup in GetParameterIndex unambiguous.
            string name = EffectController.ParameterName((ulong)index);
            if (string.IsNullOrEmpty(name)) {
                throw new ApplicationException("エフェクト本体からパラメタ名取得に失敗");
            }
            if (_parameterNameDictionary.ContainsKey(index)) {
                throw new ApplicationException("既に登録されているパラメタインデックス");
            }
            if (_parameterNameDictionary.ContainsValue(name)) {
                throw new ApplicationException("既に登録されているパラメタ名");
            }
            _parameterNameDictionary[index] = name;
        }

        protected void ClearParameterDictionary() {
            _parameterNameDictionary.Clear();
            return;
        }

        protected string GetParameterName(int index) {
            // Returns null for an unregistered index. Callers either skip it, as preset
            // application does, or fail on the null name.
            if (!_parameterNameDictionary.ContainsKey(index)) {
                return null;
            }
            return _parameterNameDictionary[index];
        }

        public string GetParameterLabel(int index) {
            if (EffectController == null) {
                return "";
            }
            return EffectController.ParameterLabel((ulong)index);
        }

        protected int GetParameterIndex(string name) {
            // int.MinValue is the not-found sentinel, which callers check before converting
            // values.
            if (!_parameterNameDictionary.ContainsValue(name)) {
                return int.MinValue;
            }
            return _parameterNameDictionary.First(x => x.Value == name).Key;
        }

        protected string GetParameterString(int index) {
            // Formats the value currently stored in the sequence, followed by the controller's
            // unit label.
            string label = EffectController.ParameterLabel((ulong)index);
            return StringValueFrom(GetVsmNormalizedValue(index), index) + label;
        }

        // valueを正規化された値に返す。失敗するとnullを返す。
        public virtual float? FloatValueFrom(string text, int index) {
            // Returns null when there is no controller, the index is invalid, the text is blank or
            // the controller cannot parse it. Otherwise it returns a value clamped to 0..1.
            if (null == EffectController) {
                return null;
            }
            if (!EffectController.IsValidParameter((ulong)index)) {
                return null;
            }
            if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(text)) {
                return null;
            }
            var label = EffectController.ParameterLabel((ulong)index);
            if (label != string.Empty && text.EndsWith(label)) {
                text = text.Replace(label, string.Empty);
            }
            float value = 0.0f;
            if (!EffectController.StringToParamNormalized((ulong)index, text, out value)) {
                return null;
            }
            value = Math.Max(0.0f, Math.Min(1.0f, value));
            return value;
        }

        // valueNormailzedの値を文字表現に返す
        public virtual string StringValueFrom(float floatValue, int index) {
            // Falls back to the raw float's ToString whenever the controller is missing, the index
            // is invalid or formatting fails.
            if (null == EffectController) {
                return floatValue.ToString();
            }
            if (!EffectController.IsValidParameter((ulong)index)) {
                return floatValue.ToString();
            }
            var buffer = "";
            if (!EffectController.ParamNormalizedToString((ulong)index, floatValue, out buffer)) {
                return floatValue.ToString();
            }

            return buffer;
        }

        protected void BypassCommitChanged(bool isBypass) {
            // Writes only on a real change. The observer later mirrors the stored bypass state
            // back onto the expander.
            if (isBypass != AudioEffect.IsBypassed) {
                using (Transaction transaction = new Transaction(Sequence, true)) {
                    AudioEffect.IsBypassed = isBypass;
                }
            }
        }

        protected WIVSMEffectValue GetVsmEffectValue(int index) {
            // Maps the index to its registered name and looks up the sequence value by that name.
            return GetVsmEffectValue(GetParameterName(index));
        }
        protected WIVSMEffectValue GetVsmEffectValue(string name) {
            return AudioEffect?.GetValueByName(name);
        }
        protected int GetTickValue(int index) {
            WIVSMEffectValue valueObject = GetVsmEffectValue(index);
            if (valueObject == null) {
                throw new ApplicationException("WIVSMEffectValueオブジェクトの取得に失敗");
            }
            // Reads the stored normalized value and converts it through the tick table.
            return GetTickValue(index, valueObject.RawFloat);
        }
        protected int GetTickValue(int index, float valueNormalized) {
            int count = _tickTable.Count();
            // Clamps to 0..1, converts to a plain value and bounds-checks it against the table's
            // 18 entries, throwing outside 0..17.
            valueNormalized = Math.Min(1.0f, Math.Max(0.0f, valueNormalized));
            int plainValue = EffectController.NormalizedParamToPlain((ulong)index, valueNormalized);
            if (plainValue < 0 || plainValue >= count) {
                throw new ApplicationException("tickの取得に失敗");
            }
            return _tickTable[plainValue];
        }
        protected int GetVsmPlainValue(string name) {
            // The name form resolves its index through the dictionary and throws for unknown
            // names. The index form below skips that check.
            int index = GetParameterIndex(name);
            if (index == int.MinValue) {
                throw new ApplicationException("indexの取得に失敗");
            }
            return EffectController.NormalizedParamToPlain((ulong)index, GetVsmNormalizedValue(name));
        }
        protected int GetVsmPlainValue(int index) {
            return EffectController.NormalizedParamToPlain((ulong)index, GetVsmNormalizedValue(index));
        }
        protected float GetVsmNormalizedValue(int index) {
            return GetVsmNormalizedValue(GetParameterName(index));
        }
        protected float GetVsmNormalizedValue(string name) {
            // Throws rather than returning a default, so a missing sequence value surfaces
            // immediately.
            WIVSMEffectValue valueObject = GetVsmEffectValue(name);
            if (valueObject == null) {
                throw new ApplicationException("WIVSMEffectValueオブジェクトの取得に失敗");
            }
            return valueObject.RawFloat;
        }
        protected void CommitVsmValue(int index, int valuePlain) {
            CommitVsmValue(GetParameterName(index), valuePlain);
        }
        protected void CommitVsmValue(string name, int valuePlain) {
            // Converts the plain value to normalized through the controller. For example, the
            // drive slider's integer becomes 0..1 before it is stored.
            int index = GetParameterIndex(name);
            if (index == int.MinValue) {
                throw new ApplicationException("indexの取得に失敗");
            }
            float valueNormalized = EffectController.PlainParamToNormalized((ulong)index, valuePlain);
            CommitVsmValue(name, valueNormalized);
        }
        protected void CommitVsmValue(int index, float valueNormalized) {
            CommitVsmValue(GetParameterName(index), valueNormalized);
        }
        protected void CommitVsmValue(string name, float valueNormalized) {
            // Every commit ends here, with one transaction per value written.
            WIVSMEffectValue valueObject = GetVsmEffectValue(name);
            if (valueObject == null) {
                throw new ApplicationException("WIVSMEffectValueオブジェクトの取得に失敗");
            }
            using (Transaction transaction = new Transaction(Sequence, true)) {
                valueObject.RawFloat = valueNormalized;
            }
        }

        protected void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs args) {
            // Notifications that arrive after Remove or EffectUpdateSequence, when AudioEffect is
            // null, are ignored.
            if (AudioEffect == null) {
                return;
            }
            if (args.ObjectsType == typeof(WIVSMAudioEffect) && args.NotifyType == VSMNotifyType.DidUpdateEffectBypass) {
                foreach (var item in args.Objects) {
                    WIVSMAudioEffect ivsmAudioEffect = item as WIVSMAudioEffect;
                    if (AudioEffect.Equals(ivsmAudioEffect)) {
                        bool isBypass = ivsmAudioEffect.IsBypassed;
                        // Updates the expander only when it differs, so showing the stored state
                        // does not start another commit.
                        if (isBypass != Expander.IsBypass) {
                            Expander.IsBypass = isBypass;
                        }
                    }
                }

            } else if (args.ObjectsType == typeof(WIVSMEffectValue) && args.NotifyType == VSMNotifyType.DidUpdateValue) {
                foreach (var item in args.Objects) {
                    WIVSMEffectValue ivsmEffectValue = item as WIVSMEffectValue;
                    // Only values whose parent is this effect are handled. The index comes from
                    // the controller's name mapping rather than from this class's dictionary.
                    if (AudioEffect.Equals(ivsmEffectValue?.Parent)) {
                        int index = EffectController.ToParameterIndex(ivsmEffectValue.Name);
                        OnUpdateAudioEffectValue(index, ivsmEffectValue.RawFloat);
                    }
                }
            }
        }
    }
}
