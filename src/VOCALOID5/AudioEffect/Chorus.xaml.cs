/*
 * Code-behind for the chorus audio effect panel: it keeps the effect's parameters, the sliders,
 * the type buttons and a small LFO graph in step in both directions. Stored values come in through
 * OnUpdateAudioEffectValue, which sets the committed dependency properties and the button and
 * visibility state. User drags set the *Preview properties, which write straight to the effect
 * block without committing. Final values set the committed properties, which call CommitVsmValue
 * only when they differ from the stored value, so values coming back from the effect are not
 * written again. The constructor runs first, then Initialize(effect), and Terminate undoes
 * Initialize's subscriptions and converters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public partial class Chorus : EffectBase
    {
        /// <summary>
        /// The member values are the plain values of the TypeChange parameter and also positions in
        /// _typeButton, so the constructor's Add order must follow this order.
        /// </summary>
        public enum Type
        {
            Chorus = 0,
            Chorus2 = 1,
            Flanger = 2
        }

        /// <summary>
        /// These are the effect's parameter indices, passed unchanged to EffectController, the
        /// parameter dictionary and the converters. Initialize walks every member with
        /// Enum.GetValues, so any member added here also gets its stored value pushed into the view
        /// at start-up.
        /// </summary>
        public enum ParamIndex
        {
            LFOFreq = 0,
            LFOPmDepth = 1,
            FeedbackLevel = 2,
            DelayOffset = 3,
            Spatial = 4,
            DryWet = 9,
            TempoSyncSw = 16,
            SyncNote = 17,
            TypeChange = 18
        }

        const VEM.WEffectController.Type _effectType = VEM.WEffectController.Type.CHORUS;
        /// <summary>
        /// Looked up once per instance and passed to EffectBlock.SetParameterValue by every preview
        /// handler.
        /// </summary>
        private readonly string _effectGuid = VEM.WEffectController.GetGuid(VEM.WEffectController.Type.CHORUS);
        /// <summary>
        /// Filled by the constructor in Type order, so the plain TypeChange value can be used
        /// directly as an index into it.
        /// </summary>
        private List<PushRadioButton> _typeButton = new List<PushRadioButton>();

        public override VEM.WEffectController.Type EffectType { get { return _effectType; } }
        public override string EffectGuid { get { return _effectGuid; } }


        /// <summary>
        /// Live value during a drag. Its change callback writes to the effect block without
        /// committing, so no commit is made for each intermediate position.
        /// </summary>
        public double FreqValuePreview
        {
            get { return (double)GetValue(FreqValuePreviewProperty); }
            set { SetValue(FreqValuePreviewProperty, value); }
        }
        public static readonly DependencyProperty FreqValuePreviewProperty =
            DependencyProperty.Register("FreqValuePreview", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.0, (d, e) => ((Chorus)d as Chorus).FreqValuePreviewPropertyChanged(e)));

        /// <summary>
        /// Committed normalized LFO rate. Its callback commits only when the value differs from the
        /// stored value, so OnUpdateAudioEffectValue can set it without starting a second commit.
        /// </summary>
        public double FreqValue
        {
            get { return (double)GetValue(FreqValueProperty); }
            set { SetValue(FreqValueProperty, value); }
        }
        public static readonly DependencyProperty FreqValueProperty =
            DependencyProperty.Register("FreqValue", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.0, (d, e) => ((Chorus)d as Chorus).FreqValuePropertyChanged(e)));


        /// <summary>
        /// Live tempo-sync note value, written to the effect block and the graph without
        /// committing.
        /// </summary>
        public double SyncNoteValuePreview
        {
            get { return (double)GetValue(SyncNoteValuePreviewProperty); }
            set { SetValue(SyncNoteValuePreviewProperty, value); }
        }
        public static readonly DependencyProperty SyncNoteValuePreviewProperty =
            DependencyProperty.Register("SyncNoteValuePreview", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.0, (d, e) => ((Chorus)d as Chorus).SyncNoteValuePreviewPropertyChanged(e)));

        /// <summary>
        /// Committed sync note value. The callback commits it and then redraws the graph from the
        /// stored value.
        /// </summary>
        public double SyncNoteValue
        {
            get { return (double)GetValue(SyncNoteValueProperty); }
            set { SetValue(SyncNoteValueProperty, value); }
        }
        public static readonly DependencyProperty SyncNoteValueProperty =
            DependencyProperty.Register("SyncNoteValue", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.0, (d, e) => ((Chorus)d as Chorus).SyncNoteValuePropertyChanged(e)));


        /// <summary>
        /// Live PM depth during a drag. The callback also redraws the graph.
        /// </summary>
        public double DepthValuePreview
        {
            get { return (double)GetValue(DepthValuePreviewProperty); }
            set { SetValue(DepthValuePreviewProperty, value); }
        }
        public static readonly DependencyProperty DepthValuePreviewProperty =
            DependencyProperty.Register("DepthValuePreview", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.0, (d, e) => ((Chorus)d as Chorus).DepthValuePreviewPropertyChanged(e)));

        /// <summary>
        /// Committed PM depth.
        /// </summary>
        public double DepthValue
        {
            get { return (double)GetValue(DepthValueProperty); }
            set { SetValue(DepthValueProperty, value); }
        }
        public static readonly DependencyProperty DepthValueProperty =
            DependencyProperty.Register("DepthValue", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.0, (d, e) => ((Chorus)d as Chorus).DepthValuePropertyChanged(e)));



        /// <summary>
        /// Live feedback level. It goes to the effect block without committing and does not redraw
        /// the graph.
        /// </summary>
        public double FeedbackValuePreview
        {
            get { return (double)GetValue(FeedbackValuePreviewProperty); }
            set { SetValue(FeedbackValuePreviewProperty, value); }
        }
        public static readonly DependencyProperty FeedbackValuePreviewProperty =
            DependencyProperty.Register("FeedbackValuePreview", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.0, (d, e) => ((Chorus)d as Chorus).FeedbackValuePreviewPropertyChanged(e)));

        /// <summary>
        /// Committed feedback level.
        /// </summary>
        public double FeedbackValue
        {
            get { return (double)GetValue(FeedbackValueProperty); }
            set { SetValue(FeedbackValueProperty, value); }
        }
        public static readonly DependencyProperty FeedbackValueProperty =
            DependencyProperty.Register("FeedbackValue", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.0, (d, e) => ((Chorus)d as Chorus).FeedbackValuePropertyChanged(e)));


        /// <summary>
        /// Live delay offset, written to the effect block without committing.
        /// </summary>
        public double OffsetValuePreview
        {
            get { return (double)GetValue(OffsetValuePreviewProperty); }
            set { SetValue(OffsetValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty OffsetValuePreviewProperty =
            DependencyProperty.Register("OffsetValuePreview", typeof(double), typeof(Chorus), 
                            new PropertyMetadata(0.0, (d, e) => ((Chorus)d as Chorus).OffsetValuePreviewPropertyChanged(e)));

        /// <summary>
        /// Committed delay offset.
        /// </summary>
        public double OffsetValue
        {
            get { return (double)GetValue(OffsetValueProperty); }
            set { SetValue(OffsetValueProperty, value); }
        }
        public static readonly DependencyProperty OffsetValueProperty =
                    DependencyProperty.Register("OffsetValue", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.0, (d, e) => ((Chorus)d as Chorus).OffsetValuePropertyChanged(e)));


        /// <summary>
        /// Live dry/wet mix, written to the effect block without committing.
        /// </summary>
        public double DryWetValuePreview
        {
            get { return (double)GetValue(DryWetValuePreviewProperty); }
            set { SetValue(DryWetValuePreviewProperty, value); }
        }
        public static readonly DependencyProperty DryWetValuePreviewProperty =
                    DependencyProperty.Register("DryWetValuePreview", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.00, (d, e) => ((Chorus)d as Chorus).DryWetValuePreviewPropertyChanged(e)));

        /// <summary>
        /// Committed dry/wet mix.
        /// </summary>
        public double DryWetValue
        {
            get { return (double)GetValue(DryWetValueProperty); }
            set { SetValue(DryWetValueProperty, value); }
        }
        public static readonly DependencyProperty DryWetValueProperty =
                    DependencyProperty.Register("DryWetValue", typeof(double), typeof(Chorus),
                            new PropertyMetadata(0.00, (d, e) => ((Chorus)d as Chorus).DryWetValuePropertyChanged(e)));



        /// <summary>
        /// False only while Chorus2 is the selected type. While it is true, the delay offset and
        /// feedback converters stop converting and their text is blanked. The default of true means
        /// the callback does not run when the first type applied is not Chorus2.
        /// </summary>
        public bool IsNotSelectedChorus2
        {
            get { return (bool)GetValue(IsNotSelectedChorus2Property); }
            set { SetValue(IsNotSelectedChorus2Property, value); }
        }
        public static readonly DependencyProperty IsNotSelectedChorus2Property =
                    DependencyProperty.Register("IsNotSelectedChorus2", typeof(bool), typeof(Chorus),
                            new PropertyMetadata(true, (d, e) => ((Chorus)d as Chorus).IsNotSelectedChorus2PropertyChanged(e)));


        /// <summary>
        /// Registered without a CLR wrapper, so it is read and set only through the dependency
        /// property system. The default of -1 means no preset is selected.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
                    DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Chorus), 
                            new PropertyMetadata(-1, (d, e) => ((Chorus)d as Chorus).PresetSelectedIndexPropertyChanged(e)));


        /// <summary>
        /// Fills the type button list and hooks the text-box focus-loss handler. Neither step
        /// depends on an effect, so the panel can be built before Initialize is called.
        /// </summary>
        public Chorus()
        {
            InitializeComponent();

            // TypeCHorusBtnのチェック変更で切り替え処理を実施
            _typeButton.Add(TypeChorusBtn);
            // This Add order gives Chorus position 0, Chorus2 position 1 and Flanger position 2,
            // which matches the Type values.
            _typeButton.Add(TypeChorus2Btn);
            _typeButton.Add(TypeFlangerBtn);

            // TextBoxのLostFocusイベントに対する処理を登録する（エディットボックスに数字を入れたとき、数値の再計算をしてITEMへ登録する）
            DepthSlider.ValueTextBoxLostFocus  += OnLostFocusTextBox;
            // All six slider text boxes share one handler, which finds out which slider raised the
            // event. The spatial slider is not hooked here because it uses plain values and its
            // own handlers.
            RateHzSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            RateTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            DelayOffsetSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            FeedbackSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            DRYWETSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
        }

        /// <summary>
        /// The order of steps matters. The effect, expander and preset box are set before the base
        /// Initialize. Every converter is assigned before the loop that applies stored values,
        /// because the TypeChange case of that loop casts the delay offset and feedback converters
        /// and sets StopConvert on them.
        /// </summary>
        public override void Initialize(WIVSMAudioEffect chorusEffect)
        {
            AudioEffect = chorusEffect;
            Expander = ChorusExpander;              // Expanderを設定
            PresetComboBox = PresetPullDown;	    // プルダウンを設定

            Initialize();	    // 親クラスの初期化

            // プラグイン光後の各パラメータを辞書に登録する
            AddParameterDictionary((int)ParamIndex.LFOFreq);
            AddParameterDictionary((int)ParamIndex.LFOPmDepth);
            AddParameterDictionary((int)ParamIndex.FeedbackLevel);
            AddParameterDictionary((int)ParamIndex.DelayOffset);
            AddParameterDictionary((int)ParamIndex.Spatial);
            AddParameterDictionary((int)ParamIndex.DryWet);
            AddParameterDictionary((int)ParamIndex.TempoSyncSw);
            AddParameterDictionary((int)ParamIndex.SyncNote);
            AddParameterDictionary((int)ParamIndex.TypeChange);

            // pararメータ値とコントロールの数値を換算するclassの登録
            DepthSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LFOPmDepth);
            // Slider defaults are normalized values taken from the effect controller's defaults.
            DepthSlider.CtlDefValue = EffectController.DefaultParamNormalized((int)ParamIndex.LFOPmDepth);

            RateHzSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LFOFreq);
            RateHzSlider.CtlDefValue = EffectController.DefaultParamNormalized((int)ParamIndex.LFOFreq);

            RateTempoSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.SyncNote);
            RateTempoSlider.CtlDefValue = EffectController.DefaultParamNormalized((int)ParamIndex.SyncNote);


            // Delay offset and feedback get converters here, but their defaults are assigned only
            // after the stored type has been applied further down.
            DelayOffsetSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.DelayOffset);

            FeedbackSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.FeedbackLevel);

            DRYWETSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.DryWet);
            DRYWETSlider.CtlDefValue = EffectController.DefaultParamNormalized((int)ParamIndex.DryWet);

            // Spatialは特殊なので（Patchから来る値と軸が違う）すこし追加。
            SpatialSlider.CtlDefValue = EffectController.NormalizedParamToPlain((ulong)ParamIndex.Spatial, EffectController.DefaultParamNormalized((int)ParamIndex.Spatial));
            EffectController.PlainParamRange((ulong)ParamIndex.Spatial, out int spatialMin, out int spatialMax);
            SpatialSlider.Minimum = spatialMin;
            SpatialSlider.Maximum = spatialMax;

            // ViewをPatch開く開始状態にする
            foreach (ParamIndex p in Enum.GetValues(typeof(ParamIndex)))
            {
                // Each stored normalized value goes through the same path as a change reported by
                // the effect, so buttons, slider visibility, properties and the graph all match
                // the stored state before the panel is shown.
                OnUpdateAudioEffectValue((int)p, GetVsmNormalizedValue((int)p));
            }

            // At this point the loop has already applied the stored type, so delay offset and
            // feedback receive defaults only when the type is not Chorus2.
            if (IsNotSelectedChorus2)
            {
                DelayOffsetSlider.CtlDefValue = EffectController.DefaultParamNormalized((int)ParamIndex.DelayOffset);
                FeedbackSlider.CtlDefValue = EffectController.DefaultParamNormalized((int)ParamIndex.FeedbackLevel);
            }

            // Patch値との連動
            UpdateObserver.Notified += OnUpdateObserverNotified;
        }

        /// <summary>
        /// Undoes Initialize. Unsubscribing comes first so that no further notifications arrive
        /// while the dictionary and converters are torn down. After this, the TypeChange path and
        /// IsNotSelectedChorus2 changes must not run, because they cast and use the converters that
        /// are cleared here.
        /// </summary>
        protected override void Terminate() 
        {
            // 終わるよー
            UpdateObserver.Notified -= OnUpdateObserverNotified;

            // 登録していたラムダ式を破棄する
            ClearParameterDictionary();

            // コントロールの数値を初期化
            DepthSlider.ValueTextboxConverter = null;
            RateHzSlider.ValueTextboxConverter = null;
            RateTempoSlider.ValueTextboxConverter = null;
            DelayOffsetSlider.ValueTextboxConverter = null;
            FeedbackSlider.ValueTextboxConverter = null;
            DRYWETSlider.ValueTextboxConverter = null;
            return;
        }

        /// <summary>
        /// @brief VSMのパラメータが更新されたときに呼ばれる
        /// @param index パラメータのインデックス
        /// @param valueNormalized 更新された値（VSMの値なので0-1）
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            // Indices that are not listed, including those outside ParamIndex, fall through and
            // change nothing.
            switch ((ParamIndex)index)
            {
                case ParamIndex.TypeChange: // タイプチェンジ
                    {
                        // The plain type value is used as a list index, so it must be 0, 1 or 2.
                        // Any other value throws from the List indexer. If checking the button
                        // reaches OnCheckedTypeBtn, that handler sees the stored value already
                        // matches and does not commit again.
                        var value = EffectController.NormalizedParamToPlain((ulong)index, valueNormalized);
                        _typeButton[value].IsChecked = true;

                        //タイプの変更の “Chorus2“以外は、DLY オフセットと FEEDBACKのUI操作不能
                        IsNotSelectedChorus2 = !(value == (int)Type.Chorus2);
                        {
                            var stop = IsNotSelectedChorus2;
                            (DelayOffsetSlider.ValueTextboxConverter as EffectParameterValueConverter).StopConvert = stop;
                            // Unlike the property callback, this path replaces ForceText only when
                            // it is already set. A null ForceText stays null.
                            if (DelayOffsetSlider.ForceText != null)
                            {
                                // If stop is true the text is blanked to an empty string. If it is
                                // false the text shows the current formatted parameter value.
                                DelayOffsetSlider.ForceText = stop ? "" : GetParameterString((int)ParamIndex.DelayOffset);
                            }

                            (FeedbackSlider.ValueTextboxConverter as EffectParameterValueConverter).StopConvert = stop;
                            if (FeedbackSlider.ForceText != null)
                            {
                                FeedbackSlider.ForceText = stop ? "" : GetParameterString((int)ParamIndex.FeedbackLevel);
                            }
                        }

                        break;
                    }
                case ParamIndex.TempoSyncSw:    // テンポ同期スイッチ
                    {
                        // A plain value of 0 selects Hz mode. Every other plain value is treated
                        // as tempo sync and shows the note-length slider instead.
                        if (EffectController.NormalizedParamToPlain((ulong)index, valueNormalized) == 0)
                        {   // Hz
                            BtnHz.IsChecked = true;
                            RateHzSlider.Visibility = Visibility.Visible;
                            RateTempoSlider.Visibility = Visibility.Hidden;
                        }
                        else
                        {   // 「同期」
                            BtnTempo.IsChecked = true;
                            RateHzSlider.Visibility = Visibility.Hidden;
                            RateTempoSlider.Visibility = Visibility.Visible;
                        }
                        break;
                    }
                case ParamIndex.LFOFreq:        // LFO FREQ
                    // Setting FreqValue may not reach its callback at all, and when it does, the
                    // callback finds the value already stored and skips its redraw. The graph is
                    // therefore redrawn here directly.
                    FreqValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                case ParamIndex.SyncNote:       // SYNC NOTE
                    SyncNoteValue = valueNormalized;
                    // The SyncNote branch of RedrawGraph reads the tick value from the stored
                    // parameter and ignores the value argument, so 0 is passed.
                    RedrawGraph(index, 0);
                    break;

                case ParamIndex.LFOPmDepth:     // LFO PM DEPTH
                    DepthValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                case ParamIndex.DelayOffset:    // DELAY OFFSET
                    OffsetValue = valueNormalized;
                    break;

                case ParamIndex.FeedbackLevel:  // FEEDBACK LEVEL
                    FeedbackValue = valueNormalized;
                    break;

                case ParamIndex.Spatial:        // SPATIAL
                    // The spatial slider takes a plain integer value. It has no dependency
                    // property, so this assignment is its only update from the effect.
                    SpatialSlider.Value = EffectController.NormalizedParamToPlain((ulong)index, valueNormalized);
                    break;

                case ParamIndex.DryWet:         // DRY/WET
                    DryWetValue = valueNormalized;
                    break;
            }
        }

        /// <summary>
        /// @brief Value TextBoxからフォーカスが外れたイベント
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs args)
        {
            // The sender is expected to be the inner TextBox of one of the six sliders. Any other
            // sender type is ignored.
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            if (textBox == null)
            {
                return;
            }

            // The -1 placeholder never reaches LostFocusTextBox, because a text box that matches
            // no slider returns before that call.
            int index = -1;

            if (DepthSlider.LostFocusTextBoxEquals(textBox))
            {
                index = (int)ParamIndex.LFOPmDepth;
            }
            else if (RateHzSlider.LostFocusTextBoxEquals(textBox))
            {
                index = (int)ParamIndex.LFOFreq;
            }
            else if (RateTempoSlider.LostFocusTextBoxEquals(textBox))
            {
                index = (int)ParamIndex.SyncNote;
            }
            else if (DelayOffsetSlider.LostFocusTextBoxEquals(textBox))
            {
                index = (int)ParamIndex.DelayOffset;
            }
            else if (FeedbackSlider.LostFocusTextBoxEquals(textBox))
            {
                index = (int)ParamIndex.FeedbackLevel;
            }
            else if (DRYWETSlider.LostFocusTextBoxEquals(textBox))
            {
                index = (int)ParamIndex.DryWet;
            }
            else
            {
                return;
            }

            string lostFocusText = textBox.Text;
            float valueNormalized;

            // LostFocusTextBox turns the typed text into a normalized value. On success, assigning
            // the committed property lets its change callback call CommitVsmValue.
            if (LostFocusTextBox(index, lostFocusText, out valueNormalized))
            {
                switch ((ParamIndex)index)
                {
                    case ParamIndex.LFOPmDepth:
                        DepthValue = valueNormalized;
                        break;
                    case ParamIndex.LFOFreq:
                        FreqValue = valueNormalized;
                        break;
                    case ParamIndex.SyncNote:
                        SyncNoteValue = valueNormalized;
                        break;
                    case ParamIndex.DelayOffset:
                        OffsetValue = valueNormalized;
                        break;
                    case ParamIndex.FeedbackLevel:
                        FeedbackValue = valueNormalized;
                        break;
                    case ParamIndex.DryWet:
                        DryWetValue = valueNormalized;
                        break;
                    default:
                        break;
                }
            }
            else
            {   // 入力エラーなので、テキストボックスを元に戻す。
                // Invalid input is undone by writing back the current formatted value, so the box
                // never keeps text that was not applied.
                textBox.Text = GetParameterString(index);
            }
            return;
        }

        /// <summary>
        /// タイプボタンクリックのハンドラ
        /// </summary>
        private void OnCheckedTypeBtn(object sender, RoutedEventArgs e)
        {
            // The clicked button's position j in _typeButton is used directly as the plain
            // TypeChange value.
            PushRadioButton button = sender as PushRadioButton;
            if (button == null)
            {
                return;
            }

            int i = (int)ParamIndex.TypeChange;
            for (int j = 0; j < _typeButton.Count; j++)
            {
                if (button.Equals(_typeButton[j]))
                {
                    // The commit is made only when the value differs. When
                    // OnUpdateAudioEffectValue checks a button to match the stored type, no second
                    // commit follows.
                    if (GetVsmPlainValue(i) != j)
                    {
                        CommitVsmValue(i, j);
                    }

                    //タイプの変更の “Chorus2“以外は、DLY オフセットと FEEDBACKのUI操作不能
                    IsNotSelectedChorus2 = !(j == (int)Type.Chorus2);
                    break;
                }
            }
        }

        /// <summary>
        /// テンポ同期ボタンクリックのハンドラ
        /// </summary>
        private void OnCheckedBtnTempoSyncSw(object sender, RoutedEventArgs e)
        {
            // The placeholders are overwritten in both accepted branches. Any other sender throws
            // before they are used.
            int value = -1;
            Visibility hzSlider = Visibility.Hidden;
            Visibility tempoSlider = Visibility.Hidden;

            if (BtnHz.Equals(sender))
            {
                value = 0;
                hzSlider = Visibility.Visible;
                tempoSlider = Visibility.Hidden;
            }
            else if (BtnTempo.Equals(sender))
            {
                value = 1;
                hzSlider = Visibility.Hidden;
                tempoSlider = Visibility.Visible;
            }
            else
            {
                throw new System.ApplicationException("不正なsender");
            }

            // Visibility is switched only when a commit happens. When the stored value already
            // matches, for example after OnUpdateAudioEffectValue checked the button, that method
            // has already set visibility.
            if (GetVsmPlainValue((int)ParamIndex.TempoSyncSw) != value)
            {
                CommitVsmValue((int)ParamIndex.TempoSyncSw, value);

                // 表示を切り替える
                RateHzSlider.Visibility = hzSlider;
                RateTempoSlider.Visibility = tempoSlider;
            }
        }

        /// <summary>
        /// エリアサイズの値が変化したときのハンドラです。
        /// （マウスドラッグなど）
        /// </summary>
        private void OnSpatialValuePreviewChanged(object sender, RoutedEventArgs args)
        {
            // Fires repeatedly while the spatial slider is dragged. It sends the value to the
            // effect block live, without committing.
            ChorusSpatialSliderControl slider = sender as ChorusSpatialSliderControl;
            if (slider == null)
            {
                return;
            }

            // The cast truncates toward zero, so a slider value of 2.7 is sent as plain value 2.
            int value = (int)slider.Value;               // Spatialは型が違うのでキャストしてあげる

            int index = (int)ParamIndex.Spatial;

            // VOCALOID VSMのオーディオエフェクトのパラメータを更新
            float valueNormalized = EffectController.PlainParamToNormalized((ulong)index, value);
            if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), valueNormalized))
            {
                throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
            }
        }

        /// <summary>
        /// エリアサイズの値が変化したときのハンドラです。
        /// （値が確定したとき）
        /// </summary>
        private void OnSpatialValueChanged(object sender, RoutedEventArgs args)
        {
            // Fires once the spatial value is final. It commits the truncated plain integer only
            // when it differs from the stored plain value.
            ChorusSpatialSliderControl slider = sender as ChorusSpatialSliderControl;
            if (slider == null)
            {
                return;
            }

            int value = (int)slider.Value;               // Spatialは型が違うのでキャストしてあげる

            int index = (int)ParamIndex.Spatial;

            // 異なる場合は更新
            if (GetVsmPlainValue(index) != value)
            {
                CommitVsmValue(index, value);
            }
        }

        /// <summary>
        /// Rate,PM Depth パラメータ変更のビジュアルフィードバック
        /// </summary>
        private void RedrawGraph(int index, float value)
        {
            // Only rate, depth and sync note affect the graph. Any other index leaves the graph
            // unchanged.
            switch ((ParamIndex)index)
            {
                case ParamIndex.LFOFreq:
                    // The normalized value is converted to a real-unit value before the graph gets
                    // it. The depth branch works the same way.
                    xChorusGraph.GphRateHz = ParamNormalizedToRealValue(index, value);
                    break;

                case ParamIndex.LFOPmDepth:
                    xChorusGraph.GphDepth = ParamNormalizedToRealValue(index, value);
                    break;

                case ParamIndex.SyncNote:
                    // Reads the tick value of the stored parameter, so for SyncNote the graph
                    // follows only committed values.
                    xChorusGraph.GphRateTempo = GetTickValue(index);
                    break;
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが変更されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void FreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The doubles are narrowed to float before comparing. Two doubles that differ only
            // beyond float precision compare equal and send nothing.
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;

            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.LFOFreq;

                // Sets the parameter live on the effect block under this effect's GUID and
                // parameter name, without committing. A false result throws.
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// VSM  のパラメーター値へのバインドが確定されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void FreqValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Compares against the stored value rather than the old property value. An echo from
            // OnUpdateAudioEffectValue therefore commits nothing and skips the redraw here.
            float newValue = (float)(double)args.NewValue;

            int index = (int)ParamIndex.LFOFreq;

            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが変更されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void SyncNoteValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;

            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.SyncNote;

                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }

                // This overload of GetTickValue takes the uncommitted preview value, so the graph
                // follows the drag even though the stored value has not changed yet.
                xChorusGraph.GphRateTempo = GetTickValue(index, newValue);
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが確定されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void SyncNoteValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newValue = (float)(double)args.NewValue;

            int index = (int)ParamIndex.SyncNote;

            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                // The redraw happens after the commit, because the SyncNote branch of RedrawGraph
                // reads the stored value. The 0.0f argument is ignored.
                RedrawGraph(index, 0.0f);
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが変更されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void DepthValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;

            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.LFOPmDepth;

                // Same live write as the rate preview, followed by a redraw of the depth curve
                // from the new value.
                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが確定されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void DepthValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newValue = (float)(double)args.NewValue;

            int index = (int)ParamIndex.LFOPmDepth;

            // Commits and redraws only when the value differs from the stored depth.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが変更されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void FeedbackValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;

            // Feedback, delay offset and dry/wet have no graph, so their preview handlers only
            // write to the effect block.
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.FeedbackLevel;

                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが確定されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void FeedbackValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newValue = (float)(double)args.NewValue;

            int index = (int)ParamIndex.FeedbackLevel;

            // Commits only when the value differs from the stored feedback level, which ignores
            // echoes from the effect.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが変更されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void OffsetValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;

            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.DelayOffset;

                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが確定されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void OffsetValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newValue = (float)(double)args.NewValue;

            int index = (int)ParamIndex.DelayOffset;

            // Commits only when the value differs from the stored delay offset.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが変更されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void DryWetValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float oldValue = (float)(double)args.OldValue;
            float newValue = (float)(double)args.NewValue;

            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.DryWet;

                if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), newValue))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        /// <summary>
        /// VSM のパラメーター値へのバインドが確定されたときに呼ばれるメソッドです。
        /// （VOCALOID 内部にあるパラメーター値）
        /// </summary>
        private void DryWetValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            float newValue = (float)(double)args.NewValue;

            int index = (int)ParamIndex.DryWet;

            // Commits only when the value differs from the stored dry/wet value.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        /// <summary>
        /// IsNotSelectedChorus2パラメータがセットされた時にコールされます。
        /// </summary>
        private void IsNotSelectedChorus2PropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Runs only on a real change, and both converters must already be assigned, because
            // they are cast and dereferenced without a check.
            var value = (bool)args.NewValue;
            
            (DelayOffsetSlider.ValueTextboxConverter as EffectParameterValueConverter).StopConvert = value;
            (FeedbackSlider.ValueTextboxConverter as EffectParameterValueConverter).StopConvert = value;

            // ForceText is replaced every time here. Switching to Chorus2 shows each formatted
            // value, and switching away blanks both fields.
            DelayOffsetSlider.ForceText = value ? "" : GetParameterString((int)ParamIndex.DelayOffset);
            FeedbackSlider.ForceText = value ? "" : GetParameterString((int)ParamIndex.FeedbackLevel);
        }

        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            int oldValue = (int)args.OldValue;
            int newValue = (int)args.NewValue;

            // Forwards the new index to PresetSelectedIndexDidChange only when it actually differs
            // from the old one.
            if (oldValue != newValue)
            {
                PresetSelectedIndexDidChange(newValue);
            }
        }
    }
}
