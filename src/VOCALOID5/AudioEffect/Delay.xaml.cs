/*
 * Keeps a WPF delay-effect panel's sliders, mode buttons and delay graph in step with one audio
 * effect's parameters. Each continuous parameter has a pair of double dependency properties. The
 * Preview one sends its value straight to EffectBlock for live audio. The committed one calls
 * CommitVsmValue when the value differs from the one already stored. OnUpdateAudioEffectValue runs
 * the other way, copying stored normalized values into those properties, the buttons and the
 * graph. The constructor wires events; Initialize registers parameters, installs converters,
 * applies project values and then subscribes to UpdateObserver; Terminate removes the subscription
 * and converters.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    /// <summary>
    /// Delay.xaml の相互作用ロジック
    /// </summary>
    public partial class Delay : EffectBase
    {
        /// <summary>
        /// Parameter numbers of the delay effect, passed as int to the base helpers and as uint to
        /// EffectController. The values have gaps, so they are not positions in any array here. A
        /// new member is applied by the loop in Initialize, but it also needs its own
        /// AddParameterDictionary call and a case in OnUpdateAudioEffectValue, because that switch
        /// has no default and ignores unknown indices.
        /// </summary>
        public enum ParamIndex
        {
            LchDelay1       = 0,
            LchFeedbackLevel= 1,
            RchDelay1       = 2,
            RchFeedbackLevel= 3,
            HighDamp        = 4,
            Spatial         = 8,
            DryWet          = 9,
            /// <summary>
            /// SelectMode and TempoSyncSw are read as plain integers through NormalizedParamToPlain
            /// and driven by radio buttons, so they have no dependency-property pair and no text
            /// box.
            /// </summary>
            SelectMode      = 16,
            TempoSyncSw     = 17,
            LchSyncNote     = 18,
            RchSyncNote     = 19
        };

        /// <summary>
        /// Fixed effect kind reported through EffectType; being const, it can feed the instance
        /// field initializer below.
        /// </summary>
        private const WEffectController.Type _effectType = WEffectController.Type.DELAY;
        /// <summary>
        /// Looked up once per instance from the effect kind; every preview handler passes it to
        /// EffectBlock.SetParameterValue to address this effect.
        /// </summary>
        private readonly string _effectGuid = WEffectController.GetGuid(_effectType);

        /// <summary>
        /// Mode radio buttons in plain-value order. A button's position in this list is the
        /// SelectMode value committed when it is checked, and the stored SelectMode value is used
        /// as an index into this list to check a button.
        /// </summary>
        private readonly List<PushRadioButton> _modeButton = new List<PushRadioButton>();
        
        public override WEffectController.Type EffectType
        {
            get { return _effectType; }
        }
        public override string EffectGuid
        {
            get { return _effectGuid; }
        }

        #region .... DependencyProperty ....
        /// <summary>
        /// Preview values go straight to the running effect as they change, without being
        /// committed; see the matching PreviewPropertyChanged handlers below.
        /// </summary>
        public double LchDelay1ValuePreview
        {
            // GetValue returns object; the cast to double holds because every property here is
            // registered with typeof(double).
            get { return (double)GetValue(LchDelay1ValuePreviewProperty); }
            set { SetValue(LchDelay1ValuePreviewProperty, value); }
        }
        /// <summary>
        /// Committed value, a normalized float held as double. Setting it commits only when it
        /// differs from the stored value, so echoing the stored value back does not commit again.
        /// </summary>
        public double LchDelay1Value
        {
            get { return (double)GetValue(LchDelay1ValueProperty); }
            set { SetValue(LchDelay1ValueProperty, value); }
        }
        /// <summary>
        /// Tempo-synced delay for the left channel; its graph value comes from GetTickValue rather
        /// than ParamNormalizedToRealValue.
        /// </summary>
        public double LchSyncNoteValuePreview
        {
            get { return (double)GetValue(LchSyncNoteValuePreviewProperty); }
            set { SetValue(LchSyncNoteValuePreviewProperty, value); }
        }
        public double LchSyncNoteValue
        {
            get { return (double)GetValue(LchSyncNoteValueProperty); }
            set { SetValue(LchSyncNoteValueProperty, value); }
        }
        public double RchDelay1ValuePreview
        {
            get { return (double)GetValue(RchDelay1ValuePreviewProperty); }
            set { SetValue(RchDelay1ValuePreviewProperty, value); }
        }
        public double RchDelay1Value
        {
            get { return (double)GetValue(RchDelay1ValueProperty); }
            set { SetValue(RchDelay1ValueProperty, value); }
        }
        public double RchSyncNoteValuePreview
        {
            get { return (double)GetValue(RchSyncNoteValuePreviewProperty); }
            set { SetValue(RchSyncNoteValuePreviewProperty, value); }
        }
        public double RchSyncNoteValue
        {
            get { return (double)GetValue(RchSyncNoteValueProperty); }
            set { SetValue(RchSyncNoteValueProperty, value); }
        }
        public double LchFeedbackLevelValuePreview
        {
            get { return (double)GetValue(LchFeedbackLevelValuePreviewProperty); }
            set { SetValue(LchFeedbackLevelValuePreviewProperty, value); }
        }
        public double LchFeedbackLevelValue
        {
            get { return (double)GetValue(LchFeedbackLevelValueProperty); }
            set { SetValue(LchFeedbackLevelValueProperty, value); }
        }
        public double RchFeedbackLevelValuePreview
        {
            get { return (double)GetValue(RchFeedbackLevelValuePreviewProperty); }
            set { SetValue(RchFeedbackLevelValuePreviewProperty, value); }
        }
        public double RchFeedbackLevelValue
        {
            get { return (double)GetValue(RchFeedbackLevelValueProperty); }
            set { SetValue(RchFeedbackLevelValueProperty, value); }
        }
        /// <summary>
        /// HighDamp has no element on the delay graph, so unlike the other pairs its handlers never
        /// call RedrawGraph.
        /// </summary>
        public double HighDampValuePreview
        {
            get { return (double)GetValue(HighDampValuePreviewProperty); }
            set { SetValue(HighDampValuePreviewProperty, value); }
        }
        public double HighDampValue
        {
            get { return (double)GetValue(HighDampValueProperty); }
            set { SetValue(HighDampValueProperty, value); }
        }
        public double SpatialValuePreview
        {
            get { return (double)GetValue(SpatialValuePreviewProperty); }
            set { SetValue(SpatialValuePreviewProperty, value); }
        }
        public double SpatialValue
        {
            get { return (double)GetValue(SpatialValueProperty); }
            set { SetValue(SpatialValueProperty, value); }
        }
        public double DryWetValuePreview
        {
            get { return (double)GetValue(DryWetValuePreviewProperty); }
            set { SetValue(DryWetValuePreviewProperty, value); }
        }
        public double DryWetValue
        {
            get { return (double)GetValue(DryWetValueProperty); }
            set { SetValue(DryWetValueProperty, value); }
        }
        #endregion DependencyProperty

        /// <summary>
        /// Builds the XAML tree and wires events that need only the controls; parameter state is
        /// set up later in Initialize(WIVSMAudioEffect).
        /// </summary>
        public Delay()
        {
            InitializeComponent();

            // Adding order fixes the mapping: xStereoBtn is SelectMode plain value 0 and xCrossBtn
            // is 1.
            _modeButton.Add(xStereoBtn);
            _modeButton.Add(xCrossBtn);

            // All nine slider text boxes share one lost-focus handler, which tells them apart by
            // asking each slider whether the text box is its own.
            SpatialSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            HighDampSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            DryWetSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;

            DelayTimeLeftTimeSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            DelayTimeLeftTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            DelayTimeRightTimeSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            DelayTimeRightTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;

            FeedbackLeftSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            FeedbackRightSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
        }

        /// <summary>
        /// Runs after construction. Each of the 11 parameters is registered, each slider gets a
        /// converter and its normalized default, and the project's stored values are pushed into
        /// the UI. Only after that is the observer subscribed, so no notification arrives before
        /// the controls hold the project values.
        /// </summary>
        public override void Initialize(WIVSMAudioEffect delayEffect)
        {
            // The effect, expander and preset combo box are handed to the base members before the
            // parameterless Initialize() and the registrations that follow.
            AudioEffect = delayEffect;
            Expander = DelayExpander;
            PresetComboBox = PresetPullDown;
            Initialize();

            // All 11 ParamIndex members are registered, including SelectMode and TempoSyncSw,
            // which have buttons rather than sliders.
            AddParameterDictionary((int)ParamIndex.LchDelay1);
            AddParameterDictionary((int)ParamIndex.LchFeedbackLevel);
            AddParameterDictionary((int)ParamIndex.RchDelay1);
            AddParameterDictionary((int)ParamIndex.RchFeedbackLevel);
            AddParameterDictionary((int)ParamIndex.HighDamp);

            AddParameterDictionary((int)ParamIndex.Spatial);
            AddParameterDictionary((int)ParamIndex.DryWet);

            AddParameterDictionary((int)ParamIndex.SelectMode);
            AddParameterDictionary((int)ParamIndex.TempoSyncSw);
            AddParameterDictionary((int)ParamIndex.LchSyncNote);
            AddParameterDictionary((int)ParamIndex.RchSyncNote);

            // Textbox にパラメーター値を表示する変換器を登録する
            SpatialSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Spatial);
            // CtlDefValue receives the controller's default in normalized form, the same scale
            // this class keeps in its dependency properties.
            SpatialSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.Spatial);

            HighDampSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HighDamp);
            HighDampSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.HighDamp);
            DryWetSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.DryWet);
            DryWetSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.DryWet);
            DelayTimeLeftTimeSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LchDelay1);
            DelayTimeLeftTimeSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LchDelay1);
            DelayTimeLeftTempoSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LchSyncNote);
            DelayTimeLeftTempoSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LchSyncNote);
            DelayTimeRightTimeSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.RchDelay1);
            DelayTimeRightTimeSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.RchDelay1);
            DelayTimeRightTempoSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.RchSyncNote);
            DelayTimeRightTempoSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.RchSyncNote);
            FeedbackLeftSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LchFeedbackLevel);
            FeedbackLeftSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LchFeedbackLevel);
            FeedbackRightSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.RchFeedbackLevel);
            FeedbackRightSlider.CtlDefValue = EffectController.DefaultParamNormalized((uint)ParamIndex.RchFeedbackLevel);

            // プロジェクトの値を適用する
            foreach (int index in System.Enum.GetValues(typeof(ParamIndex)))
            {
                // Enum.GetValues yields the members in ascending numeric order, so SelectMode (16)
                // is applied after the sliders and before TempoSyncSw (17). The SelectMode case
                // dereferences the right-channel sliders' converters, so the converter assignments
                // above must come before this loop.
                OnUpdateAudioEffectValue(index, GetVsmNormalizedValue(index));
            }
            // メインウィンドウからの更新通知を受け取るようにする
            UpdateObserver.Notified += OnUpdateObserverNotified;
        }
        /// <summary>
        /// Reverses Initialize: first the observer subscription, then the parameter registrations,
        /// then the converters. The lost-focus handlers wired in the constructor stay attached.
        /// </summary>
        protected override void Terminate()
        {
            // Dropping the subscription first keeps notifications from reaching this control while
            // its parameter state is being removed.
            UpdateObserver.Notified -= OnUpdateObserverNotified;
            // Undoes the AddParameterDictionary calls made in Initialize.
            ClearParameterDictionary();
            SpatialSlider.ValueTextboxConverter = null;
            HighDampSlider.ValueTextboxConverter = null;
            DryWetSlider.ValueTextboxConverter = null;
            DelayTimeLeftTimeSlider.ValueTextboxConverter = null;
            DelayTimeLeftTempoSlider.ValueTextboxConverter = null;
            DelayTimeRightTimeSlider.ValueTextboxConverter = null;
            DelayTimeRightTempoSlider.ValueTextboxConverter = null;
            FeedbackLeftSlider.ValueTextboxConverter = null;
            FeedbackRightSlider.ValueTextboxConverter = null;
        }
        /// <summary>
        /// Copies one stored normalized value into the UI. Assigning a Value property triggers its
        /// change handler, but that handler commits only when the value differs from the stored
        /// one, so this path does not write back. RedrawGraph is called here directly because the
        /// handler skips the redraw when nothing is committed, and WPF skips the handler entirely
        /// when the property already holds the value.
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.Spatial:
                    SpatialValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.HighDamp:
                    // HighDamp has no graph element, so only the property is set.
                    HighDampValue = valueNormalized;
                    break;
                case ParamIndex.DryWet:
                    DryWetValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                case ParamIndex.SelectMode:
                    // The plain result is used as a list index, so it must be 0 or 1, or the
                    // indexer throws ArgumentOutOfRangeException.
                    int modeSetValue = EffectController.NormalizedParamToPlain((uint)index, valueNormalized);
                    _modeButton[modeSetValue].IsChecked = true;

                    // True for any mode other than WStereoCross.STEREO. In that case the three
                    // right-channel converters stop converting and their forced text is blanked;
                    // for STEREO the forced text shows the current right-channel parameter string.
                    bool isStereo = modeSetValue != (int)WStereoCross.STEREO;
                    ((DelayTimeRightTimeSlider.ValueTextboxConverter as EffectParameterValueConverter)).StopConvert = isStereo;
                    // ForceText is replaced here only when it already holds a value, so a slider
                    // whose forced text was never set is left without one; OnCheckedStereoCrossBtn
                    // assigns it unconditionally. The as-casts rely on the converters installed in
                    // Initialize still being present.
                    if (DelayTimeRightTimeSlider.ForceText != null)
                        DelayTimeRightTimeSlider.ForceText = isStereo ? "" : GetParameterString((int)ParamIndex.RchDelay1);
                    ((DelayTimeRightTempoSlider.ValueTextboxConverter as EffectParameterValueConverter)).StopConvert = isStereo;
                    if (DelayTimeRightTempoSlider.ForceText != null)
                        DelayTimeRightTempoSlider.ForceText = isStereo ? "" : GetParameterString((int)ParamIndex.RchSyncNote);
                    ((FeedbackRightSlider.ValueTextboxConverter as EffectParameterValueConverter)).StopConvert = isStereo;
                    if (FeedbackRightSlider.ForceText != null)
                        FeedbackRightSlider.ForceText = isStereo ? "" : GetParameterString((int)ParamIndex.RchFeedbackLevel);
                    break;

                case ParamIndex.TempoSyncSw:
                    int tempoSyncSwValue = EffectController.NormalizedParamToPlain((uint)index, valueNormalized);
                    // Any plain value other than TIME_DELAY selects the tempo layout. Checking a
                    // button here mirrors the stored value. If OnCheckedBtnTempoSyncSw runs as a
                    // result, it finds that value already stored and changes nothing.
                    if (tempoSyncSwValue == (int)WDelayTempoSyncSw.TIME_DELAY)
                    {
                        BtnTime.IsChecked = true;
                        // Hidden rather than Collapsed keeps the hidden sliders' layout space
                        // reserved.
                        DelayTimeLeftTimeSlider.Visibility = Visibility.Visible;
                        DelayTimeRightTimeSlider.Visibility = Visibility.Visible;
                        DelayTimeLeftTempoSlider.Visibility = Visibility.Hidden;
                        DelayTimeRightTempoSlider.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        BtnTempo.IsChecked = true;
                        DelayTimeLeftTimeSlider.Visibility = Visibility.Hidden;
                        DelayTimeRightTimeSlider.Visibility = Visibility.Hidden;
                        DelayTimeLeftTempoSlider.Visibility = Visibility.Visible;
                        DelayTimeRightTempoSlider.Visibility = Visibility.Visible;
                    }
                    break;

                case ParamIndex.LchDelay1:
                    LchDelay1Value = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.LchSyncNote:
                    LchSyncNoteValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.RchDelay1:
                    RchDelay1Value = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.RchSyncNote:
                    RchSyncNoteValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.LchFeedbackLevel:
                    LchFeedbackLevelValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.RchFeedbackLevel:
                    RchFeedbackLevelValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
            }
        }

        /// <summary>
        /// Handles text typed into a slider's box once it loses focus. The box is mapped to its
        /// parameter, and LostFocusTextBox turns the text into a normalized value. On success the
        /// matching Value property is set, and its change handler commits and redraws. On failure
        /// the box is reset to the parameter's current string.
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs args)
        {
            // Events from senders that are not a TextBox are ignored.
            TextBox textbox = sender as TextBox;
            if (textbox == null)
                return;

            // The -1 is never used: each branch below either sets a real index or returns.
            int index = -1;
            if (SpatialSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.Spatial;
            }
            else if (DelayTimeLeftTimeSlider.LostFocusTextBoxEquals(textbox))
            {
                index =	(int)ParamIndex.LchDelay1;
            }
            else if (DelayTimeLeftTempoSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.LchSyncNote;
            }
            else if (DelayTimeRightTimeSlider.LostFocusTextBoxEquals(textbox))
            {
                index =	(int)ParamIndex.RchDelay1;
            }
            else if (DelayTimeRightTempoSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.RchSyncNote;
            }
            else if (FeedbackLeftSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.LchFeedbackLevel;
            }
            else if (FeedbackRightSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.RchFeedbackLevel;
            }
            else if (HighDampSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.HighDamp;
            }
            else if (DryWetSlider.LostFocusTextBoxEquals(textbox))
            {
                index =	(int)ParamIndex.DryWet;
            }
            else
            {
                // 必ずどちらかは含まれているので、ここを通る事は無い
                return;
            }

            // 値設定する
            string text = textbox.Text;
            float valueNormalized = 0;
            // valueNormalized is only meaningful when this returns true.
            if (LostFocusTextBox(index, text, out valueNormalized))
            {
                // 正常値ならプロパティを更新
                switch ((ParamIndex)index)
                {
                    case ParamIndex.Spatial:
                        // The commit and redraw happen in the property's change handler; if the
                        // parsed value equals the property's current value, WPF raises no change
                        // and nothing is committed.
                        SpatialValue = valueNormalized;
                        break;
                    case ParamIndex.LchDelay1:
                        LchDelay1Value = valueNormalized;
                        break;
                    case ParamIndex.LchSyncNote:
                        LchSyncNoteValue = valueNormalized;
                        break;
                    case ParamIndex.RchDelay1:
                        RchDelay1Value = valueNormalized;
                        break;
                    case ParamIndex.RchSyncNote:
                        RchSyncNoteValue = valueNormalized;
                        break;
                    case ParamIndex.LchFeedbackLevel:
                        LchFeedbackLevelValue = valueNormalized;
                        break;
                    case ParamIndex.RchFeedbackLevel:
                        RchFeedbackLevelValue = valueNormalized;
                        break;
                    case ParamIndex.HighDamp:
                        HighDampValue = valueNormalized;
                        break;
                    case ParamIndex.DryWet:
                        DryWetValue = valueNormalized;
                        break;
                }
            }
            else
            {
                // エラー値なら値戻し
                textbox.Text = GetParameterString(index);
            }
        }
        /// <summary>
        /// Handles a check on either mode button. The sender's position in _modeButton is the plain
        /// SelectMode value. It is committed only if it differs from the stored one, and only then
        /// are the right-channel converters and texts updated, by the same rule as the SelectMode
        /// case of OnUpdateAudioEffectValue.
        /// </summary>
        private void OnCheckedStereoCrossBtn(object sender, RoutedEventArgs args)
        {
            for (int i = 0; i < _modeButton.Count; ++i)
            {
                if (_modeButton[i].Equals(sender))
                {
                    int index = (int)ParamIndex.SelectMode;
                    // Compared as plain integers, so re-checking the button for the mode already
                    // stored commits nothing and leaves the right-channel sliders as they are.
                    if (GetVsmPlainValue(index) != i)
                    {
                        CommitVsmValue(index, i);
                        bool isStereo = i != (int)WStereoCross.STEREO;
                        (DelayTimeRightTimeSlider.ValueTextboxConverter as EffectParameterValueConverter).StopConvert = isStereo;
                        DelayTimeRightTimeSlider.ForceText = isStereo ? "" : GetParameterString((int)ParamIndex.RchDelay1);
                        (DelayTimeRightTempoSlider.ValueTextboxConverter as EffectParameterValueConverter).StopConvert = isStereo;
                        DelayTimeRightTempoSlider.ForceText = isStereo ? "" : GetParameterString((int)ParamIndex.RchSyncNote);
                        (FeedbackRightSlider.ValueTextboxConverter as EffectParameterValueConverter).StopConvert = isStereo;
                        FeedbackRightSlider.ForceText = isStereo ? "" : GetParameterString((int)ParamIndex.RchFeedbackLevel);
                    }

                    return;
                }
            }
            
            // ここを通った場合、sender が登録されていないボタンということになるが、
            // ボタンは固定で、変わりようが無いので、レビュー指摘に従い例外を投げる
            throw new System.ApplicationException("不正なsender");
        }
        /// <summary>
        /// Handles a check on BtnTime or BtnTempo. The sender chooses both the plain value and
        /// which slider pair is shown. The commit and the visibility change happen together, and
        /// only when the stored value differs. A check that merely mirrors the stored value
        /// therefore leaves the sliders' visibility untouched.
        /// </summary>
        private void OnCheckedBtnTempoSyncSw(object sender, RoutedEventArgs e)
        {
            // These starting values are always overwritten, because any sender other than the two
            // buttons throws before they are read.
            int setVal = -1;
            Visibility timeVisibility = Visibility.Hidden;
            Visibility tempoVisibility = Visibility.Hidden;

            if (BtnTime.Equals(sender))
            {
                setVal = (int)WDelayTempoSyncSw.TIME_DELAY;
                timeVisibility = Visibility.Visible;
                tempoVisibility = Visibility.Hidden;
            }
            else if (BtnTempo.Equals(sender))
            {
                setVal = (int)WDelayTempoSyncSw.TEMPO_SYNC;
                timeVisibility = Visibility.Hidden;
                tempoVisibility = Visibility.Visible;
            }
            else
                throw new System.ApplicationException("不正なsender");

            int index = (int)ParamIndex.TempoSyncSw;
            if (GetVsmPlainValue(index) != setVal)
            {
                CommitVsmValue(index, setVal);
                DelayTimeLeftTimeSlider.Visibility = timeVisibility;
                DelayTimeRightTimeSlider.Visibility = timeVisibility;
                DelayTimeLeftTempoSlider.Visibility = tempoVisibility;
                DelayTimeRightTempoSlider.Visibility = tempoVisibility;
            }
        }

        /// <summary>
        /// Pushes one parameter into xDelayGraph in real units. Delay times, feedback, spatial and
        /// dry/wet go through ParamNormalizedToRealValue with the given value. The sync-note cases
        /// call GetTickValue(index) and do not use the value argument. HighDamp and the button
        /// parameters have no case and draw nothing.
        /// </summary>
        private void RedrawGraph(int index, float value)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.Spatial:
                    xDelayGraph.GphSpatial = ParamNormalizedToRealValue(index, value);
                    break;
                case ParamIndex.LchDelay1:
                    xDelayGraph.GphDelayTimeTimeL = ParamNormalizedToRealValue(index, value);
                    break;
                case ParamIndex.LchSyncNote:
                    xDelayGraph.GphDelayTimeTempoL = GetTickValue(index);
                    break;
                case ParamIndex.RchDelay1:
                    xDelayGraph.GphDelayTimeTimeR = ParamNormalizedToRealValue(index, value);
                    break;
                case ParamIndex.RchSyncNote:
                    xDelayGraph.GphDelayTimeTempoR = GetTickValue(index);
                    break;
                case ParamIndex.LchFeedbackLevel:
                    xDelayGraph.GphFeedbackL = ParamNormalizedToRealValue(index, value);
                    break;
                case ParamIndex.RchFeedbackLevel:
                    xDelayGraph.GphFeedbackR = ParamNormalizedToRealValue(index, value);
                    break;
                case ParamIndex.DryWet:
                    xDelayGraph.GphDryWet = ParamNormalizedToRealValue(index, value);
                    break;
            }

        }

        #region .... Event Handling ....
        /// <summary>
        /// Live-preview path: sends the new value straight to the effect without committing it,
        /// then redraws. Values are compared after narrowing to float, so doubles that round to the
        /// same float, such as 0.5 and 0.50000000001, count as no change and send nothing.
        /// </summary>
        private void LchDelay1ValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldVal = (float)(double)args.OldValue;
            float newVal = (float)(double)args.NewValue;
            if (oldVal != newVal)
            {
                int index = (int)ParamIndex.LchDelay1;
                // A false return from SetParameterValue is treated as fatal; the exception skips
                // the redraw below.
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newVal))
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");

                RedrawGraph(index, newVal);
            }
        }
        /// <summary>
        /// Commit path: compares against the stored value rather than the property's old value, so
        /// a value that OnUpdateAudioEffectValue copies in from the store is not committed back.
        /// </summary>
        private void LchDelay1ValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newVal = (float)(double)args.NewValue;
            int index = (int)ParamIndex.LchDelay1;
            if (GetVsmNormalizedValue(index) != newVal)
            {
                CommitVsmValue(index, newVal);
                RedrawGraph(index, newVal);
            }
        }
        /// <summary>
        /// Same as the other preview handlers, except that the graph is updated with
        /// GetTickValue(index, newVal), passing the previewed value explicitly. RedrawGraph is not
        /// used because its sync-note cases call GetTickValue(index) without a value.
        /// </summary>
        private void LchSyncNoteValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldVal = (float)(double)args.OldValue;
            float newVal = (float)(double)args.NewValue;
            if (oldVal != newVal)
            {
                int index = (int)ParamIndex.LchSyncNote;
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newVal))
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");

                xDelayGraph.GphDelayTimeTempoL = GetTickValue(index, newVal);
            }
        }
        /// <summary>
        /// Unlike its preview counterpart, this goes through RedrawGraph, which calls
        /// GetTickValue(index) only after the commit above has run.
        /// </summary>
        private void LchSyncNoteValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newVal = (float)(double)args.NewValue;
            int index = (int)ParamIndex.LchSyncNote;
            if (GetVsmNormalizedValue(index) != newVal)
            {
                CommitVsmValue(index, newVal);
                RedrawGraph(index, newVal);
            }
        }

        private void RchDelay1ValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldVal = (float)(double)args.OldValue;
            float newVal = (float)(double)args.NewValue;
            if (oldVal != newVal)
            {
                int index = (int)ParamIndex.RchDelay1;
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newVal))
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");

                RedrawGraph(index, newVal);
            }
        }
        private void RchDelay1ValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newVal = (float)(double)args.NewValue;
            int index = (int)ParamIndex.RchDelay1;
            if (GetVsmNormalizedValue(index) != newVal)
            {
                CommitVsmValue(index, newVal);
                RedrawGraph(index, newVal);
            }
        }
        /// <summary>
        /// Right-channel counterpart of the left sync-note preview; the graph again gets
        /// GetTickValue(index, newVal) directly.
        /// </summary>
        private void RchSyncNoteValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldVal = (float)(double)args.OldValue;
            float newVal = (float)(double)args.NewValue;
            if (oldVal != newVal)
            {
                int index = (int)ParamIndex.RchSyncNote;
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newVal))
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");

                xDelayGraph.GphDelayTimeTempoR = GetTickValue(index, newVal);
            }
        }
        private void RchSyncNoteValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newVal = (float)(double)args.NewValue;
            int index = (int)ParamIndex.RchSyncNote;
            if (GetVsmNormalizedValue(index) != newVal)
            {
                CommitVsmValue(index, newVal);
                RedrawGraph(index, newVal);
            }
        }

        private void LchFeedbackLevelValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldVal = (float)(double)args.OldValue;
            float newVal = (float)(double)args.NewValue;
            if (oldVal != newVal)
            {
                int index = (int)ParamIndex.LchFeedbackLevel;
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newVal))
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");

                RedrawGraph(index, newVal);
            }
        }
        private void LchFeedbackLevelValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newVal = (float)(double)args.NewValue;
            int index = (int)ParamIndex.LchFeedbackLevel;
            if (GetVsmNormalizedValue(index) != newVal)
            {
                CommitVsmValue(index, newVal);
                RedrawGraph(index, newVal);
            }
        }

        private void RchFeedbackLevelValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldVal = (float)(double)args.OldValue;
            float newVal = (float)(double)args.NewValue;
            if (oldVal != newVal)
            {
                int index = (int)ParamIndex.RchFeedbackLevel;
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newVal))
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");

                RedrawGraph(index, newVal);
            }
        }
        private void RchFeedbackLevelValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newVal = (float)(double)args.NewValue;
            int index = (int)ParamIndex.RchFeedbackLevel;
            if (GetVsmNormalizedValue(index) != newVal)
            {
                CommitVsmValue(index, newVal);
                RedrawGraph(index, newVal);
            }
        }
        private void HighDampValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldVal = (float)(double)args.OldValue;
            float newVal = (float)(double)args.NewValue;
            if (oldVal != newVal)
            {
                int index = (int)ParamIndex.HighDamp;
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newVal))
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
            }
        }
        /// <summary>
        /// Commits without any graph update, matching the HighDamp case in
        /// OnUpdateAudioEffectValue.
        /// </summary>
        private void HighDampValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newVal = (float)(double)args.NewValue;
            int index = (int)ParamIndex.HighDamp;
            if (GetVsmNormalizedValue(index) != newVal)
            {
                CommitVsmValue(index, newVal);
            }
        }
        private void SpatialValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldVal = (float)(double)args.OldValue;
            float newVal = (float)(double)args.NewValue;
            if (oldVal != newVal)
            {
                int index = (int)ParamIndex.Spatial;
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newVal))
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");

                RedrawGraph(index, newVal);
            }
        }
        private void SpatialValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newVal = (float)(double)args.NewValue;
            int index = (int)ParamIndex.Spatial;
            if (GetVsmNormalizedValue(index) != newVal)
            {
                CommitVsmValue(index, newVal);
                RedrawGraph(index, newVal);
            }
        }
        private void DryWetValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldVal = (float)(double)args.OldValue;
            float newVal = (float)(double)args.NewValue;
            if (oldVal != newVal)
            {
                int index = (int)ParamIndex.DryWet;
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newVal))
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");

                RedrawGraph(index, newVal);
            }
        }
        private void DryWetValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newVal = (float)(double)args.NewValue;
            int index = (int)ParamIndex.DryWet;
            if (GetVsmNormalizedValue(index) != newVal)
            {
                CommitVsmValue(index, newVal);
                RedrawGraph(index, newVal);
            }
        }

        /// <summary>
        /// Each callback casts the owner back to Delay and forwards to the matching instance
        /// handler. The 0.0 default is normalized zero, and WPF calls the callback only when the
        /// value actually changes, so assigning 0.0 to a fresh control runs no handler.
        /// </summary>
        public static readonly DependencyProperty LchDelay1ValuePreviewProperty =
          DependencyProperty.Register("LchDelay1ValuePreview", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).LchDelay1ValuePreviewPropertyChanged(e); }));
        public static readonly DependencyProperty LchDelay1ValueProperty =
          DependencyProperty.Register("LchDelay1Value", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).LchDelay1ValuePropertyChanged(e); }));
        public static readonly DependencyProperty LchSyncNoteValuePreviewProperty =
          DependencyProperty.Register("LchSyncNoteValuePreview", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).LchSyncNoteValuePreviewPropertyChanged(e); }));
        public static readonly DependencyProperty LchSyncNoteValueProperty =
          DependencyProperty.Register("LchSyncNoteValue", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).LchSyncNoteValuePropertyChanged(e); }));

        public static readonly DependencyProperty RchDelay1ValuePreviewProperty =
          DependencyProperty.Register("RchDelay1ValuePreview", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).RchDelay1ValuePreviewPropertyChanged(e); }));
        public static readonly DependencyProperty RchDelay1ValueProperty =
          DependencyProperty.Register("RchDelay1Value", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).RchDelay1ValuePropertyChanged(e); }));
        public static readonly DependencyProperty RchSyncNoteValuePreviewProperty =
          DependencyProperty.Register("RchSyncNoteValuePreview", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).RchSyncNoteValuePreviewPropertyChanged(e); }));
        public static readonly DependencyProperty RchSyncNoteValueProperty =
          DependencyProperty.Register("RchSyncNoteValue", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).RchSyncNoteValuePropertyChanged(e); }));

        public static readonly DependencyProperty LchFeedbackLevelValuePreviewProperty =
          DependencyProperty.Register("LchFeedbackLevelValuePreview", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).LchFeedbackLevelValuePreviewPropertyChanged(e); }));
        public static readonly DependencyProperty LchFeedbackLevelValueProperty =
          DependencyProperty.Register("LchFeedbackLevelValue", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).LchFeedbackLevelValuePropertyChanged(e); }));

        public static readonly DependencyProperty RchFeedbackLevelValuePreviewProperty =
          DependencyProperty.Register("RchFeedbackLevelValuePreview", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).RchFeedbackLevelValuePreviewPropertyChanged(e); }));
        public static readonly DependencyProperty RchFeedbackLevelValueProperty =
          DependencyProperty.Register("RchFeedbackLevelValue", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).RchFeedbackLevelValuePropertyChanged(e); }));

        public static readonly DependencyProperty HighDampValuePreviewProperty =
          DependencyProperty.Register("HighDampValuePreview", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).HighDampValuePreviewPropertyChanged(e); }));
        public static readonly DependencyProperty HighDampValueProperty =
          DependencyProperty.Register("HighDampValue", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).HighDampValuePropertyChanged(e); }));

        public static readonly DependencyProperty SpatialValuePreviewProperty =
          DependencyProperty.Register("SpatialValuePreview", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).SpatialValuePreviewPropertyChanged(e); }));
        
        public static readonly DependencyProperty SpatialValueProperty =
          DependencyProperty.Register("SpatialValue", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).SpatialValuePropertyChanged(e); }));

        public static readonly DependencyProperty DryWetValuePreviewProperty =
          DependencyProperty.Register("DryWetValuePreview", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).DryWetValuePreviewPropertyChanged(e); }));
        public static readonly DependencyProperty DryWetValueProperty =
          DependencyProperty.Register("DryWetValue", typeof(double), typeof(Delay),
          new PropertyMetadata(0.0, (d, e) => { (d as Delay).DryWetValuePropertyChanged(e); }));
        #endregion

        #region ..... Preset Handling ....
        /// <summary>
        /// Preset selection index, defaulting to -1; real changes are passed to
        /// PresetSelectedIndexDidChange.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
          DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Delay),
          new PropertyMetadata(-1, (d, e) => { (d as Delay).PresetSelectedIndexPropertyChanged(e); }));
        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            int oldVal = (int)args.OldValue;
            int newVal = (int)args.NewValue;
            // Only a change of index is forwarded; setting the same index again does nothing here.
            if (oldVal != newVal)
                PresetSelectedIndexDidChange(newVal);
        }
        #endregion
    }
}
