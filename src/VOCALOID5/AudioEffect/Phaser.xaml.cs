/*
 * A WPF panel for the phaser audio effect that keeps its sliders, radio buttons and graph in step
 * with the effect's parameters. Each slider parameter has two double dependency properties. The
 * Preview one writes straight to EffectBlock.SetParameterValue under the effect GUID and throws if
 * that fails. The plain one compares against GetVsmNormalizedValue and commits through
 * CommitVsmValue only when the two differ. Values coming from VSM arrive through
 * OnUpdateAudioEffectValue, which sets the plain properties, the type and tempo-sync buttons and
 * the rate slider visibility, and redraws rate and depth on the graph. Initialize must run before
 * use: it binds the effect, registers parameters and converters, pulls every current value, and
 * subscribes to UpdateObserver last; Terminate undoes this.
 */
namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// フェイザーウインドウ
    /// </summary>
    public partial class Phaser : EffectBase
    {
        /// <summary>
        /// Fixed effect kind returned by EffectType; the same PHASER kind is used to look up
        /// _effectGuid, so the two always describe the same effect.
        /// </summary>
        private const VEM.WEffectController.Type _effectType = VEM.WEffectController.Type.PHASER;

        //--------------------
        // パラメータインデックス
        //--------------------
        public enum ParamIndex : int
        {
            /// <summary>
            /// These numbers are the effect's own parameter indices as passed to GetParameterName,
            /// GetVsmNormalizedValue, CommitVsmValue and DefaultParamNormalized, so they have gaps
            /// and must not be renumbered; Initialize iterates every member of this enum.
            /// </summary>
            LFOFreq = 0,
            LFODepth = 1,
            PhaseOffset = 2,
            FeedbackLevel = 3,
            DryWet = 9,
            Stage = 10,
            TempoSyncSw = 16,
            SyncNote = 17,
            TypeChange = 18,
        }

        //--------------------
        // タイプの値
        //--------------------
        public enum PhaserType : int
        {
            /// <summary>
            /// Plain (not normalized) values of the TypeChange parameter; OnUpdateAudioEffectValue
            /// matches NormalizedParamToPlain's result against these, and OnCheckedTypeBtn commits
            /// them directly.
            /// </summary>
            Phaser1 = 1,
            Phaser2 = 2,
        }

        /// <summary>
        /// エフェクト種別の取得
        /// </summary>
        public override VEM.WEffectController.Type EffectType
        {
            get { return _effectType; }
        }

        /// <summary>
        /// エフェクトGUIDの取得
        /// </summary>
        public override string EffectGuid
        {
            get { return _effectGuid; }
        }

        /// <summary>
        /// 他ビューで使用するプレビュー用のLFO周波数に使うバインディングプロパティ
        /// </summary>
        public double FreqValuePreview
        {
            // Setting this only drives the Preview callback, which writes to EffectBlock without
            // going through CommitVsmValue; the plain FreqValue keeps its value.
            get { return (double)GetValue( FreqValuePreviewProperty ); }
            set { SetValue( FreqValuePreviewProperty, value ); }
        }

        /// <summary>
        /// LFO周波数に使うバインディングプロパティ
        /// </summary>
        public double FreqValue
        {
            // Values are normalized 0..1 like the other plain properties; setting one runs
            // FreqValuePropertyChanged, which commits to VSM only when the value differs from what
            // VSM reports.
            get { return (double)GetValue( FreqValueProperty ); }
            set { SetValue( FreqValueProperty, value ); }
        }

        /// <summary>
        /// 他ビューで使用するプレビュー用のテンポに同期させる音価に使うバインディングプロパティ
        /// </summary>
        public double SyncNoteValuePreview
        {
            get { return (double)GetValue( SyncNoteValuePreviewProperty ); }
            set { SetValue( SyncNoteValuePreviewProperty, value ); }
        }

        /// <summary>
        /// テンポに同期させる音価に使うバインディングプロパティ
        /// </summary>
        public double SyncNoteValue
        {
            get { return (double)GetValue( SyncNoteValueProperty ); }
            set { SetValue( SyncNoteValueProperty, value ); }
        }

        /// <summary>
        /// 他ビューで使用するプレビュー用のLFO深さに使うバインディングプロパティ
        /// </summary>
        public double DepthValuePreview
        {
            get { return (double)GetValue( DepthValuePreviewProperty ); }
            set { SetValue( DepthValuePreviewProperty, value ); }
        }

        /// <summary>
        /// LFO深さに使うバインディングプロパティ
        /// </summary>
        public double DepthValue
        {
            get { return (double)GetValue( DepthValueProperty ); }
            set { SetValue( DepthValueProperty, value ); }
        }
        
        /// <summary>
        /// 他ビューで使用するプレビュー用のフィードバック量に使うバインディングプロパティ
        /// </summary>
        public double FeedbackValuePreview
        {
            get { return (double)GetValue( FeedbackValuePreviewProperty ); }
            set { SetValue( FeedbackValuePreviewProperty, value ); }
        }

        /// <summary>
        /// フィードバック量に使うバインディングプロパティ
        /// </summary>
        public double FeedbackValue
        {
            get { return (double)GetValue( FeedbackValueProperty ); }
            set { SetValue( FeedbackValueProperty, value ); }
        }

        /// <summary>
        /// 他ビューで使用するプレビュー用の位相差に使うバインディングプロパティ
        /// </summary>
        public double OffsetValuePreview
        {
            get { return (double)GetValue( OffsetValuePreviewProperty ); }
            set { SetValue( OffsetValuePreviewProperty, value ); }
        }

        /// <summary>
        /// 位相差に使うバインディングプロパティ
        /// </summary>
        public double OffsetValue
        {
            get { return (double)GetValue( OffsetValueProperty ); }
            set { SetValue( OffsetValueProperty, value ); }
        }

        /// <summary>
        /// 他ビューで使用するプレビュー用の段数に使うバインディングプロパティ
        /// </summary>
        public double StageValuePreview
        {
            get { return (double)GetValue( StageValuePreviewProperty ); }
            set { SetValue( StageValuePreviewProperty, value ); }
        }

        /// <summary>
        /// 段数に使うバインディングプロパティ
        /// </summary>
        public double StageValue
        {
            get { return (double)GetValue( StageValueProperty ); }
            set { SetValue( StageValueProperty, value ); }
        }

        /// <summary>
        /// 他ビューで使用するプレビュー用のDry/Wetに使うバインディングプロパティ
        /// </summary>
        public double DryWetValuePreview
        {
            get { return (double)GetValue( DryWetValuePreviewProperty ); }
            set { SetValue( DryWetValuePreviewProperty, value ); }
        }

        /// <summary>
        /// Dry/Wetに使うバインディングプロパティ
        /// </summary>
        public double DryWetValue
        {
            get { return (double)GetValue( DryWetValueProperty ); }
            set { SetValue( DryWetValueProperty, value ); }
        }

        /// <summary>
        /// 他ビューで使用するプレビュー用のLFO周波数指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty FreqValuePreviewProperty =
            DependencyProperty.Register( "FreqValuePreview", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).FreqValuePreviewPropertyChanged( e ); } ) );

        /// <summary>
        /// LFO周波数指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty FreqValueProperty =
            DependencyProperty.Register( "FreqValue", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).FreqValuePropertyChanged( e ); } ) );

        /// <summary>
        /// 他ビューで使用するプレビュー用のテンポに同期させる音価指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty SyncNoteValuePreviewProperty =
            DependencyProperty.Register( "SyncNoteValuePreview", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).SyncNoteValuePreviewPropertyChanged( e ); } ) );

        /// <summary>
        /// テンポに同期させる音価指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty SyncNoteValueProperty =
            DependencyProperty.Register( "SyncNoteValue", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).SyncNoteValuePropertyChanged( e ); } ) );

        /// <summary>
        /// 他ビューで使用するプレビュー用のLFO深さ指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty DepthValuePreviewProperty =
            DependencyProperty.Register( "DepthValuePreview", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).DepthValuePreviewPropertyChanged( e ); } ) );

        /// <summary>
        /// LFO深さ指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty DepthValueProperty =
            DependencyProperty.Register( "DepthValue", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).DepthValuePropertyChanged( e ); } ) );

        /// <summary>
        /// 他ビューで使用するプレビュー用のフィードバック量指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty FeedbackValuePreviewProperty =
            DependencyProperty.Register( "FeedbackValuePreview", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).FeedbackValuePreviewPropertyChanged( e ); } ) );

        /// <summary>
        /// フィードバック量指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty FeedbackValueProperty =
            DependencyProperty.Register( "FeedbackValue", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).FeedbackValuePropertyChanged( e ); } ) );

        /// <summary>
        /// 他ビューで使用するプレビュー用の位相差指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty OffsetValuePreviewProperty =
            DependencyProperty.Register( "OffsetValuePreview", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).OffsetValuePreviewPropertyChanged( e ); } ) );

        /// <summary>
        /// 位相差指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty OffsetValueProperty =
            DependencyProperty.Register( "OffsetValue", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).OffsetValuePropertyChanged( e ); } ) );

        /// <summary>
        /// 他ビューで使用するプレビュー用の段数指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty StageValuePreviewProperty =
            DependencyProperty.Register( "StageValuePreview", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).StageValuePreviewPropertyChanged( e ); } ) );

        /// <summary>
        /// 段数指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty StageValueProperty =
            DependencyProperty.Register( "StageValue", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).StageValuePropertyChanged( e ); } ) );

        /// <summary>
        /// 他ビューで使用するプレビュー用のDry/Wet指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty DryWetValuePreviewProperty =
            DependencyProperty.Register( "DryWetValuePreview", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).DryWetValuePreviewPropertyChanged( e ); } ) );

        /// <summary>
        /// Dry/Wet指定のバインディングプロパティ
        /// </summary>
        public static readonly DependencyProperty DryWetValueProperty =
            DependencyProperty.Register( "DryWetValue", typeof( double ), typeof( Phaser ),
                new PropertyMetadata( 0.0, ( d, e ) => { ( d as Phaser ).DryWetValuePropertyChanged( e ); } ) );

        /// <summary>
        /// PresetViewへ渡すプリセットの選択情報を通知するプロパティ
        /// 外部からの選択指定は不可
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
            DependencyProperty.Register( "PresetSelectedIndex", typeof( int ), typeof( Phaser ),
                new PropertyMetadata( -1, ( d, e ) => { ( d as Phaser ).PresetSelectedIndexPropertyChanged( e ); } ) );

        /// <summary>
        /// FreqValuePreviewの値が変更された時が呼ばれる
        /// </summary>
        private void FreqValuePreviewPropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            // The boxed doubles are narrowed to float before comparing, so two doubles that differ
            // only below float precision, such as 0.5 and 0.5000000001, count as equal and nothing
            // is written.
            float valueOld = (float)((double)args.OldValue);
            float valueNew = (float)((double)args.NewValue);

            if (valueOld != valueNew)
            {
                ParamIndex index = ParamIndex.LFOFreq;
                string paramName = GetParameterName((int)index);
                // A false result from the effect block is treated as fatal; the dependency
                // property already holds the new value when this throws, but the graph is not
                // redrawn.
                if (false == EffectBlock.SetParameterValue(EffectGuid, paramName, valueNew))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }

                // RedrawGraph converts the normalized value with ParamNormalizedToRealValue before
                // handing it to the graph.
                RedrawGraph((int)index, (float)valueNew);
            }
        }

        /// <summary>
        /// FreqValueの値が変更された時が呼ばれる
        /// </summary>
        private void FreqValuePropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueNew = (float)((double)args.NewValue);
            ParamIndex index = ParamIndex.LFOFreq;
            // When the value was set from GetVsmNormalizedValue, as in Initialize's loop, the two
            // are equal and nothing is committed back, which keeps a VSM-driven update from being
            // echoed as a new commit.
            if (GetVsmNormalizedValue((int)index) != valueNew)
            {
                // The commit goes through the VSM path; only the Preview callbacks write through
                // EffectBlock.SetParameterValue.
                CommitVsmValue((int)index, (float)valueNew);

                RedrawGraph((int)index, (float)valueNew);
            }
        }

        /// <summary>
        /// SyncNoteValuePreviewの値が変更された時が呼ばれる
        /// </summary>
        private void SyncNoteValuePreviewPropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueOld = (float)((double)args.OldValue);
            float valueNew = (float)((double)args.NewValue);

            if (valueOld != valueNew)
            {
                // After a successful write, the tempo rate on the graph comes from the
                // two-argument GetTickValue with the new preview value, whereas RedrawGraph asks
                // GetTickValue for the index alone.
                ParamIndex index = ParamIndex.SyncNote;
                string paramName = GetParameterName((int)index);
                if (false == EffectBlock.SetParameterValue(EffectGuid, paramName, valueNew))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }

                // グラフを再描画する
                xPhaserGraph.GphRateTempo = GetTickValue((int)index, valueNew);
            }
        }

        /// <summary>
        /// SyncNoteValueの値が変更された時が呼ばれる
        /// </summary>
        private void SyncNoteValuePropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueNew = (float)((double)args.NewValue);
            ParamIndex index = ParamIndex.SyncNote;
            if (GetVsmNormalizedValue((int)index) != valueNew)
            {
                // RedrawGraph is given 0 because its SyncNote branch ignores the value and reads
                // the tick value through GetTickValue(index).
                CommitVsmValue((int)index, (float)valueNew);

                // グラフを再描画する
                RedrawGraph((int)index, (float)0);
            }
        }

        /// <summary>
        /// DepthValuePreviewの値が変更された時が呼ばれる
        /// </summary>
        private void DepthValuePreviewPropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueOld = (float)((double)args.OldValue);
            float valueNew = (float)((double)args.NewValue);

            // Same flow as the frequency preview: write through EffectBlock, throw on failure,
            // then update the depth shown on the graph.
            if (valueOld != valueNew)
            {
                ParamIndex index = ParamIndex.LFODepth;
                string paramName = GetParameterName((int)index);
                if (false == EffectBlock.SetParameterValue(EffectGuid, paramName, valueNew))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }

                // グラフを再描画する
                RedrawGraph((int)index, (float)valueNew);
            }
        }

        /// <summary>
        /// DepthValueの値が変更された時が呼ばれる
        /// </summary>
        private void DepthValuePropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueNew = (float)((double)args.NewValue);
            ParamIndex index = ParamIndex.LFODepth;
            // Depth is redrawn here only when a commit was made; if VSM already held this value
            // the graph is left untouched, which is why OnUpdateAudioEffectValue redraws depth
            // itself after setting DepthValue.
            if (GetVsmNormalizedValue((int)index) != valueNew)
            {
                CommitVsmValue((int)index, (float)valueNew);

                // グラフを再描画する
                RedrawGraph((int)index, (float)valueNew);
            }
        }

        /// <summary>
        /// FeedbackValuePreviewの値が変更された時が呼ばれる
        /// </summary>
        private void FeedbackValuePreviewPropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueOld = (float)((double)args.OldValue);
            float valueNew = (float)((double)args.NewValue);

            // Feedback, phase offset, stage and dry/wet previews only write the parameter; the
            // graph is not touched because RedrawGraph handles only LFOFreq, LFODepth and
            // SyncNote.
            if (valueOld != valueNew)
            {
                string paramName = GetParameterName((int)ParamIndex.FeedbackLevel);
                if (false == EffectBlock.SetParameterValue(EffectGuid, paramName, valueNew))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        /// <summary>
        /// FeedbackValueの値が変更された時が呼ばれる
        /// </summary>
        private void FeedbackValuePropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueNew = (float)((double)args.NewValue);
            ParamIndex index = ParamIndex.FeedbackLevel;
            // Only the VSM commit happens here, with no redraw, for the same reason as in the
            // preview callback.
            if (GetVsmNormalizedValue((int)index) != valueNew)
            {
                CommitVsmValue((int)index, (float)valueNew);
            }
        }

        /// <summary>
        /// OffsetValuePreviewの値が変更された時が呼ばれる
        /// </summary>
        private void OffsetValuePreviewPropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueOld = (float)((double)args.OldValue);
            float valueNew = (float)((double)args.NewValue);

            if (valueOld != valueNew)
            {
                string paramName = GetParameterName((int)ParamIndex.PhaseOffset);
                if (false == EffectBlock.SetParameterValue(EffectGuid, paramName, valueNew))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        /// <summary>
        /// OffsetValueの値が変更された時が呼ばれる
        /// </summary>
        private void OffsetValuePropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueNew = (float)((double)args.NewValue);
            ParamIndex index = ParamIndex.PhaseOffset;
            if (GetVsmNormalizedValue((int)index) != valueNew)
            {
                CommitVsmValue((int)index, (float)valueNew);
            }
        }

        /// <summary>
        /// StageValuePreviewの値が変更された時が呼ばれる
        /// </summary>
        private void StageValuePreviewPropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueOld = (float)((double)args.OldValue);
            float valueNew = (float)((double)args.NewValue);

            if (valueOld != valueNew)
            {
                string paramName = GetParameterName((int)ParamIndex.Stage);
                if (false == EffectBlock.SetParameterValue(EffectGuid, paramName, valueNew))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        /// <summary>
        /// StageValueの値が変更された時が呼ばれる
        /// </summary>
        private void StageValuePropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueNew = (float)((double)args.NewValue);
            ParamIndex index = ParamIndex.Stage;
            // Stage follows the same commit-only-on-difference rule as the other sliders, and no
            // graph update is tied to it.
            if (GetVsmNormalizedValue((int)index) != valueNew)
            {
                CommitVsmValue((int)index, (float)valueNew);
            }
        }

        /// <summary>
        /// DryWetValuePreviewの値が変更された時が呼ばれる
        /// </summary>
        private void DryWetValuePreviewPropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueOld = (float)((double)args.OldValue);
            float valueNew = (float)((double)args.NewValue);

            if (valueOld != valueNew)
            {
                string paramName = GetParameterName((int)ParamIndex.DryWet);
                if (false == EffectBlock.SetParameterValue(EffectGuid, paramName, valueNew))
                {
                    throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        /// <summary>
        /// DryWetValueの値が変更された時が呼ばれる
        /// </summary>
        private void DryWetValuePropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            float valueNew = (float)((double)args.NewValue);
            ParamIndex index = ParamIndex.DryWet;
            // Dry/wet likewise commits only when VSM's normalized value differs and does not
            // affect the graph.
            if (GetVsmNormalizedValue((int)index) != valueNew)
            {
                CommitVsmValue((int)index, (float)valueNew);
            }
        }

        /// <summary>
        /// PresetSelectedIndexの値が変更された時が呼ばれる
        /// </summary>
        private void PresetSelectedIndexPropertyChanged( DependencyPropertyChangedEventArgs args )
        {
            // The int casts match the property's registered type; because the default is -1, the
            // first selection of any other index counts as a change and is forwarded.
            int valueOld = (int)args.OldValue;
            int valueNew = (int)args.NewValue;

            if (valueOld != valueNew)
            {
                PresetSelectedIndexDidChange(valueNew);
            }
        }

        /// <summary>
        /// Looked up once per instance at construction; EffectGuid returns it and the Preview
        /// callbacks pass it to EffectBlock.SetParameterValue.
        /// </summary>
        private readonly string _effectGuid = VEM.WEffectController.GetGuid( VEM.WEffectController.Type.PHASER );

        public Phaser()
        {
            // InitializeComponent must come first so the named sliders from XAML exist before
            // their events are hooked.
            InitializeComponent();

            // テキストボックスからフォーカスが外れたイベントの登録
            DepthSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            // All seven sliders share OnLostFocusTextBox, which works out the parameter from
            // whichever slider owns the sender.
            RateHzSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            RateTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            PhaseOffsetSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            FeedbackSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            StageSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            DRYWETSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public override void Initialize( VSM.WIVSMAudioEffect phaserEffect )
        {
            // These three assignments are made before the base Initialize() call so they are
            // already in place when it runs.
            AudioEffect = phaserEffect;     // 操作対象のオーディオエフェクトを保持しておく
            Expander = PhaserExpander;      // 使用するEffectExpanderの設定
            PresetComboBox = PresetPullDown;    // 使用するFlatComboBoxの設定
            Initialize();

            // パラメータ辞書への登録
            AddParameterDictionary( (int)ParamIndex.LFOFreq );
            // Every ParamIndex member is registered, including TempoSyncSw and TypeChange, which
            // have no slider; Terminate empties the dictionary again with
            // ClearParameterDictionary.
            AddParameterDictionary( (int)ParamIndex.LFODepth );
            AddParameterDictionary( (int)ParamIndex.PhaseOffset );
            AddParameterDictionary( (int)ParamIndex.FeedbackLevel );
            AddParameterDictionary( (int)ParamIndex.DryWet );
            AddParameterDictionary( (int)ParamIndex.Stage );
            AddParameterDictionary( (int)ParamIndex.TempoSyncSw );
            AddParameterDictionary( (int)ParamIndex.SyncNote );
            AddParameterDictionary( (int)ParamIndex.TypeChange );

            // Each slider gets a text box converter bound to this window and its parameter index,
            // plus a default taken from the effect controller's normalized default;
            // DefaultParamNormalized takes the index as ulong.
            DepthSlider.ValueTextboxConverter =
                new EffectParameterValueConverter( this, (int)ParamIndex.LFODepth );
            DepthSlider.CtlDefValue = EffectController.DefaultParamNormalized( (ulong)ParamIndex.LFODepth );

            RateHzSlider.ValueTextboxConverter =
                new EffectParameterValueConverter( this, (int)ParamIndex.LFOFreq );
            RateHzSlider.CtlDefValue = EffectController.DefaultParamNormalized( (ulong)ParamIndex.LFOFreq );

            RateTempoSlider.ValueTextboxConverter =
                new EffectParameterValueConverter( this, (int)ParamIndex.SyncNote );
            RateTempoSlider.CtlDefValue = EffectController.DefaultParamNormalized( (ulong)ParamIndex.SyncNote );

            PhaseOffsetSlider.ValueTextboxConverter =
                new EffectParameterValueConverter( this, (int)ParamIndex.PhaseOffset );
            PhaseOffsetSlider.CtlDefValue = EffectController.DefaultParamNormalized( (ulong)ParamIndex.PhaseOffset );

            FeedbackSlider.ValueTextboxConverter =
                new EffectParameterValueConverter( this, (int)ParamIndex.FeedbackLevel );
            FeedbackSlider.CtlDefValue = EffectController.DefaultParamNormalized( (ulong)ParamIndex.FeedbackLevel );

            StageSlider.ValueTextboxConverter =
                new EffectParameterValueConverter( this, (int)ParamIndex.Stage );
            StageSlider.CtlDefValue = EffectController.DefaultParamNormalized( (ulong)ParamIndex.Stage );

            DRYWETSlider.ValueTextboxConverter =
                new EffectParameterValueConverter( this, (int)ParamIndex.DryWet );
            DRYWETSlider.CtlDefValue = EffectController.DefaultParamNormalized( (ulong)ParamIndex.DryWet );

            // Pulls each parameter's current normalized value from VSM and routes it through
            // OnUpdateAudioEffectValue, so sliders, buttons and graph start in the VSM state; the
            // slider properties' callbacks then see equal values and commit nothing.
            foreach (ParamIndex index in System.Enum.GetValues( typeof( ParamIndex ) ))
            {
                // ノーマライズされた値を渡す
                OnUpdateAudioEffectValue( (int)index, GetVsmNormalizedValue( (int)index ) );
            }

            // VSMからの更新通知イベントを受け取るハンドラを登録する。
            UpdateObserver.Notified += OnUpdateObserverNotified;
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        protected override void Terminate()
        {
            // VSMからの更新通知イベントを受け取るハンドラを登録解除する。
            UpdateObserver.Notified -= OnUpdateObserverNotified;

            // The dictionary is cleared only after the notification handler is removed, so no VSM
            // update arrives while it is being emptied.
            ClearParameterDictionary();

            // コンバーターを外しておく
            DepthSlider.ValueTextboxConverter = null;
            // Drops each slider's converter that Initialize created with this window, so a later
            // Initialize starts from fresh converters.
            RateHzSlider.ValueTextboxConverter = null;
            RateTempoSlider.ValueTextboxConverter = null;
            PhaseOffsetSlider.ValueTextboxConverter = null;
            FeedbackSlider.ValueTextboxConverter = null;
            StageSlider.ValueTextboxConverter = null;
            DRYWETSlider.ValueTextboxConverter = null;
        }

        /// <summary>
        /// VSMからの更新通知
        /// </summary>
        /// <param name="index">更新通知されたAudioエフェクトのパラメータ番号</param>
        /// <param name="valueNormalized">値の0～1表現値</param>
        protected override void
        OnUpdateAudioEffectValue( int index, float valueNormalized )
        {
            // Only the nine ParamIndex members are handled, and an index outside them falls
            // through and changes nothing. Slider properties take the normalized value as given,
            // while TypeChange and TempoSyncSw are first converted to plain values.
            switch ((ParamIndex)index)
            {
                // Type
                case ParamIndex.TypeChange:
                    {
                        // NormalizedParamToPlain yields the plain type number; for example, a
                        // plain 2 maps to PhaserType.Phaser2 and checks xPhaser2Btn.
                        var value = (PhaserType)EffectController.NormalizedParamToPlain( (uint)index, valueNormalized );
                        // A plain value other than 1 or 2 matches no case and leaves both radio
                        // buttons as they were.
                        switch (value)
                        {
                            case PhaserType.Phaser1:
                                xPhaser1Btn.IsChecked = true;
                                break;

                            case PhaserType.Phaser2:
                                xPhaser2Btn.IsChecked = true;
                                break;
                        }
                    }
                    break;

                // Depth is redrawn here because DepthValuePropertyChanged redraws only when it
                // commits, and a value VSM already holds is never committed.
                case ParamIndex.LFODepth:
                    {
                        DepthValue = valueNormalized;
                        RedrawGraph(index, (float)valueNormalized);
                        break;
                    }

                case ParamIndex.TempoSyncSw:
                    // A plain 0 selects Hz mode and any other plain value selects tempo mode; the
                    // two rate sliders are swapped by Visibility so only the active one shows.
                    if (0 == EffectController.NormalizedParamToPlain( (uint)index, valueNormalized ))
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
                    break;

                // Frequency is redrawn here for the same reason as depth, since its property
                // callback skips the redraw when VSM already holds the value.
                case ParamIndex.LFOFreq:
                    FreqValue = valueNormalized;
                    RedrawGraph( index, (float)valueNormalized );
                    break;

                // The SyncNote redraw passes 0 because RedrawGraph reads the tempo from
                // GetTickValue(index), not from the value.
                case ParamIndex.SyncNote:
                    SyncNoteValue = valueNormalized;
                    RedrawGraph(index, 0);
                    break;

                // Offset, feedback, stage and dry/wet only update their properties, because the
                // graph does not display them.
                case ParamIndex.PhaseOffset:
                    OffsetValue = valueNormalized;
                    break;

                case ParamIndex.FeedbackLevel:
                    FeedbackValue = valueNormalized;
                    break;

                case ParamIndex.Stage:
                    StageValue = valueNormalized;
                    break;

                case ParamIndex.DryWet:
                    DryWetValue = valueNormalized;
                    break;
            }
        }

        /// <summary>
        /// テキストボックスから入力フォーカスが外れた時
        /// </summary>
        private void OnLostFocusTextBox( object sender, RoutedEventArgs args )
        {
            // -1 means no parameter was found; every path that leaves it at -1 returns before it
            // is used.
            int index = -1;

            TextBox textBox = sender as TextBox;
            // A sender that is not a TextBox is ignored.
            if (null == textBox)
            {
                return;
            }

            // Each slider is asked whether the text box is its own, and the first match decides
            // the parameter; a text box belonging to none of the seven sliders is ignored.
            if (DepthSlider.LostFocusTextBoxEquals( textBox ))
                index = (int)ParamIndex.LFODepth;
            else if (RateHzSlider.LostFocusTextBoxEquals( textBox ))
                index = (int)ParamIndex.LFOFreq;
            else if (RateTempoSlider.LostFocusTextBoxEquals( textBox ))
                index = (int)ParamIndex.SyncNote;
            else if (PhaseOffsetSlider.LostFocusTextBoxEquals( textBox ))
                index = (int)ParamIndex.PhaseOffset;
            else if (FeedbackSlider.LostFocusTextBoxEquals( textBox ))
                index = (int)ParamIndex.FeedbackLevel;
            else if (StageSlider.LostFocusTextBoxEquals( textBox ))
                index = (int)ParamIndex.Stage;
            else if (DRYWETSlider.LostFocusTextBoxEquals( textBox ))
                index = (int)ParamIndex.DryWet;
            else
                return;             // スライダーが見つからなかった

            string str = textBox.Text;
            float value = 0f;
            // LostFocusTextBox parses the text for this parameter and, on success, returns through
            // value what is stored in the matching property.
            if (false == LostFocusTextBox( index, str, out value ))
            {
                // When parsing fails, the text is reset to the parameter's current display string
                // and no property changes.
                textBox.Text = GetParameterString( index );
            }
            else
            {
                // Setting the property runs its changed callback, which commits to VSM only if the
                // value differs from VSM's. TempoSyncSw and TypeChange cannot reach here because
                // no slider maps to them.
                switch( (ParamIndex)index )
                {
                    case ParamIndex.LFODepth:
                        DepthValue = value;
                        break;

                    case ParamIndex.LFOFreq:
                        FreqValue = value;
                        break;
                    case ParamIndex.SyncNote:
                        SyncNoteValue = value;
                        break;

                    case ParamIndex.PhaseOffset:
                        OffsetValue = value;
                        break;

                    case ParamIndex.FeedbackLevel:
                        FeedbackValue = value;
                        break;

                    case ParamIndex.Stage:
                        StageValue = value;
                        break;

                    case ParamIndex.DryWet:
                        DryWetValue = value;
                        break;
                }
            }
        }

        /// <summary>
        /// タイプラジオボタン
        /// </summary>
        private void OnCheckedTypeBtn(object sender, RoutedEventArgs args)
        {
            // Any sender other than the two type buttons throws.
            int value = -1;

            if (xPhaser1Btn.Equals(sender))
                value = (int)PhaserType.Phaser1;
            else if (xPhaser2Btn.Equals(sender))
                value = (int)PhaserType.Phaser2;
            else
                throw new System.ApplicationException("不正なsender");

            int index = (int)ParamIndex.TypeChange;
            // Plain values are compared here rather than normalized ones, because value is a
            // PhaserType number; if VSM already holds the chosen type, nothing is committed.
            if (GetVsmPlainValue(index) != value)
            {
                // VSMに値の変更を伝える
                CommitVsmValue(index, value);
            }
        }

        /// <summary>
        /// テンポ同期のスイッチ
        /// </summary>
        private void OnCheckedBtnTempoSyncSw(object sender, RoutedEventArgs e)
        {
            int value = -1;
            // Both visibilities start Hidden, but each accepted sender sets them explicitly, and
            // an unknown sender throws before they are used.
            Visibility HzVisibility = Visibility.Hidden;
            Visibility TempoVisibility = Visibility.Hidden;
            if (BtnHz.Equals(sender))
            {
                value = 0;
                HzVisibility = Visibility.Visible;
                TempoVisibility = Visibility.Hidden;
            }
            else if (BtnTempo.Equals(sender))
            {
                value = 1;
                HzVisibility = Visibility.Hidden;
                TempoVisibility = Visibility.Visible;
            }
            else
                throw new System.ApplicationException("不正なsender");

            int index = (int)ParamIndex.TempoSyncSw;
            // Visibility changes only together with a commit; when VSM already holds the chosen
            // mode, the sliders keep whatever OnUpdateAudioEffectValue set.
            if (GetVsmPlainValue(index) != value)
            {
                // VSMに値の変更を伝える
                CommitVsmValue(index, value);

                RateHzSlider.Visibility = HzVisibility;
                RateTempoSlider.Visibility = TempoVisibility;
            }
        }

        /// <summary>
        /// グラフの再描画
        /// </summary>
        /// <param name="index">対象のパラメーターインデックス</param>
        /// <param name="value">値</param>
        private void RedrawGraph( int index, float value )
        {
            // Other parameter indices are ignored, so only rate and depth changes reach the graph.
            switch (index)
            {
                // 周波数
                case (int)ParamIndex.LFOFreq:
                    // Frequency and depth are converted from normalized to real values with
                    // ParamNormalizedToRealValue for this parameter before the graph gets them.
                    xPhaserGraph.GphRateHz = ParamNormalizedToRealValue( index, value );
                    break;

                // 深さ
                case (int)ParamIndex.LFODepth:
                    xPhaserGraph.GphDepth = ParamNormalizedToRealValue( index, value );
                    break;

                // テンポ
                case (int)ParamIndex.SyncNote:
                    // The value argument is not used for SyncNote; the tempo rate comes from
                    // GetTickValue for the index alone.
                    xPhaserGraph.GphRateTempo = GetTickValue( index );
                    break;
            }
        }
    }
}
