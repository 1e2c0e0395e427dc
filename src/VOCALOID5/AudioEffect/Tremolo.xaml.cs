/*
 * WPF view for the tremolo audio effect. Each parameter has two dependency properties. The Preview
 * one sends a value straight to the running effect through EffectBlock.SetParameterValue without
 * committing it. The plain one commits through CommitVsmValue, but only when the value differs
 * from what VSM already stores. Initialize must run once the view exists: it sets up the base
 * class, registers six parameters and pushes current VSM values into the controls. It then
 * subscribes to UpdateObserver, and Terminate undoes this. Model changes reach the controls
 * through OnUpdateAudioEffectValue. Because every commit compares against VSM first, pushing a
 * model value back into a property does not commit it again.
 */
using System.Windows;
using System.Windows.Controls;
using VEM = Ralleria.VOCALOID.VEM;
using VSM = Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
  /// <summary>
  /// トレモロエフェクトのビュー
  /// </summary>
  public partial class Tremolo : EffectBase
  {
#region モデル
    private const VEM.WEffectController.Type _effectType = VEM.WEffectController.Type.TREMOLO;
    /// <summary>
    /// Resolved once per instance from the constant effect type; EffectGuid returns this same
    /// string.
    /// </summary>
    private readonly string _effectGuid = VEM.WEffectController.GetGuid(_effectType);

    public override VEM.WEffectController.Type EffectType { 
      get { return VEM.WEffectController.Type.TREMOLO; }
    }
    public override string EffectGuid { get { return _effectGuid; } }
    
    // ビューとして、モデルから通知を受け取ったものを表現する。
    public static readonly DependencyProperty AMDepthValuePreviewProperty = DependencyProperty.Register(
       "AMDepthValuePreview", typeof(double), typeof(Tremolo),
       new PropertyMetadata(0.0, (d, e) => (d as Tremolo).AMDepthValuePreviewPropertyChanged(e)));
    public double AMDepthValuePreview
    {
      get { return (double)GetValue(AMDepthValuePreviewProperty); }
      set { this.SetValue(AMDepthValuePreviewProperty, value); }
    }

    /// <summary>
    /// Setting this commits to VSM through AMDepthValuePropertyChanged when it differs from the
    /// stored normalized value.
    /// </summary>
    public static readonly DependencyProperty AMDepthValueProperty = DependencyProperty.Register(
        "AMDepthValue", typeof(double), typeof(Tremolo),
        new PropertyMetadata(0.0, (d, e) => (d as Tremolo).AMDepthValuePropertyChanged(e)));

    public double AMDepthValue
    {
      get { return (double)GetValue(AMDepthValueProperty); }
      set { this.SetValue(AMDepthValueProperty, value); }
    }

    public static readonly DependencyProperty PMDepthValuePreviewProperty = DependencyProperty.Register(
        "PMDepthValuePreview", typeof(double), typeof(Tremolo),
        new PropertyMetadata(0.0, (d, e) => (d as Tremolo).PMDepthValuePreviewPropertyChanged(e)));
    public double PMDepthValuePreview
    {
      get { return (double)GetValue(PMDepthValuePreviewProperty); }
      set { this.SetValue(PMDepthValuePreviewProperty, value); }
    }

    public static readonly DependencyProperty PMDepthValueProperty = DependencyProperty.Register(
        "PMDepthValue", typeof(double), typeof(Tremolo),
        new PropertyMetadata(0.0, (d, e) => (d as Tremolo).PMDepthValuePropertyChanged(e)));

    public double PMDepthValue
    {
       get { return (double)GetValue(PMDepthValueProperty); }
       set { this.SetValue(PMDepthValueProperty, value); }
    }

    public static readonly DependencyProperty RateValuePreviewProperty = DependencyProperty.Register(
        "RateValuePreview", typeof(double), typeof(Tremolo),
        new PropertyMetadata(0.0, (d, e) => (d as Tremolo).RateValuePreviewPropertyChanged(e)));
    public double RateValuePreview
    {
       get { return (double)GetValue(RateValuePreviewProperty); }
       set { this.SetValue(RateValuePreviewProperty, value); }
    }

    public static readonly DependencyProperty RateValueProperty = DependencyProperty.Register(
        "RateValue", typeof(double), typeof(Tremolo),
        new PropertyMetadata(0.0, (d, e) => (d as Tremolo).RateValuePropertyChanged(e)));

    public double RateValue {
       get { return (double)GetValue(RateValueProperty); }
       set { this.SetValue(RateValueProperty, value); }
    }
   
    public static readonly DependencyProperty SyncNoteValuePreviewProperty = DependencyProperty.Register(
        "SyncNoteValuePreview", typeof(double), typeof(Tremolo),
        new PropertyMetadata(0.0, (d, e) => (d as Tremolo).SyncNoteValuePreviewPropertyChanged(e)));

    public double SyncNoteValuePreview
    {
       get { return (double)GetValue(SyncNoteValuePreviewProperty); }
       set { this.SetValue(SyncNoteValuePreviewProperty, value); }
    }
    public static readonly DependencyProperty SyncNoteValueProperty = DependencyProperty.Register(
        "SyncNoteValue", typeof(double), typeof(Tremolo),
        new PropertyMetadata(0.0, (d, e) => (d as Tremolo).SyncNoteValuePropertyChanged(e)));
    public double SyncNoteValue {
       get { return (double)GetValue(SyncNoteValueProperty); }
       set { this.SetValue(SyncNoteValueProperty, value); }
    }
    
    // プリセットのコンボボックスで選択している項目
    public static readonly DependencyProperty PresetSelectedIndexProperty = DependencyProperty.Register(
        "PresetSelectedIndex", typeof(int), typeof(Tremolo),
        new PropertyMetadata(-1, (d, e) => (d as Tremolo).PresetSelectedIndexPropertyChanged(e)));
#endregion
   
#region コントローラ
    public Tremolo()
    {
      InitializeComponent();
      // 数値入力の値を反映するタイミング
      PMDepthSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
      // All four sliders share one handler, which tells them apart by the text box that lost
      // focus.
      DepthSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
      RateHzSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
      RateTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
    }

    public override void Initialize(VSM.WIVSMAudioEffect tremoloEffect)
    {
      AudioEffect = tremoloEffect;
      // 必ず派生先で設定すること
      Expander = TremoloExpander;
      PresetComboBox = PresetPullDown;

      // 必ず基底クラスの Initialize を最初に呼ぶこと
      Initialize();
      // Registers all six ParamIndex values; Terminate clears them with ClearParameterDictionary.
      AddParameterDictionary((int)ParamIndex.LFOFreq);
      AddParameterDictionary((int)ParamIndex.AMDepth);
      AddParameterDictionary((int)ParamIndex.PMDepth);
      AddParameterDictionary((int)ParamIndex.TempoSyncSw);
      AddParameterDictionary((int)ParamIndex.SyncNote);
      AddParameterDictionary((int)ParamIndex.ShapeType);

      // 数値入力に表示するときの相互変換ロジックを提供する
      PMDepthSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.PMDepth);
      // Each slider gets a converter bound to its parameter index and the effect's normalized
      // default for that index.
      PMDepthSlider.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.PMDepth);
      DepthSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.AMDepth);
      DepthSlider.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.AMDepth);
      RateHzSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LFOFreq);
      RateHzSlider.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.LFOFreq);
      RateTempoSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.SyncNote);
      RateTempoSlider.CtlDefValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.SyncNote);

      // パラメーターの初期化
      foreach (int p in System.Enum.GetValues(typeof(ParamIndex)))
      {
        OnUpdateAudioEffectValue(p, GetVsmNormalizedValue(p));
      }
      
      // Subscribed last; Terminate removes this handler before clearing the parameters and
      // converters.
      UpdateObserver.Notified += OnUpdateObserverNotified;
    }

    protected override void Terminate()
    {  
      UpdateObserver.Notified -= OnUpdateObserverNotified;
      ClearParameterDictionary();
      // Dropping the converters releases their references back to this view.
      PMDepthSlider.ValueTextboxConverter = null;
      DepthSlider.ValueTextboxConverter = null;
      RateHzSlider.ValueTextboxConverter = null;
      RateTempoSlider.ValueTextboxConverter = null;
    }

    protected override void OnUpdateAudioEffectValue(int index, float valueNormalized) {
      switch ((ParamIndex)index) {
      case ParamIndex.ShapeType:
        // A plain value of 0 selects sine; any other plain value selects square.
        if(EffectController.NormalizedParamToPlain((ulong)index, valueNormalized) == 0) {
          TypeBtnSine.IsChecked = true;
        }
        else {
          TypeBtnSquare.IsChecked = true;
        }
        break;
      case ParamIndex.PMDepth:
        // PMDepth has no graph branch, so only the property is updated.
        PMDepthValue = valueNormalized;
        break;
      case ParamIndex.AMDepth:
        AMDepthValue = valueNormalized;
        RedrawGraph(index, valueNormalized);
        break;
      case ParamIndex.TempoSyncSw:
        // キーはHzかTimeか？
        if (EffectController.NormalizedParamToPlain((ulong)index, valueNormalized) == 0) {
          BtnHz.IsChecked = true;
          RateHzSlider.Visibility = Visibility.Visible;
          RateTempoSlider.Visibility = Visibility.Hidden;
        }
        else {
          BtnTempo.IsChecked = true;
          RateHzSlider.Visibility = Visibility.Hidden;
          RateTempoSlider.Visibility = Visibility.Visible;
        }
        break;
      case ParamIndex.LFOFreq:
        RateValue = valueNormalized;
        RedrawGraph(index, valueNormalized);
        break;
      case ParamIndex.SyncNote:
        SyncNoteValue = valueNormalized;
        // The 0 is ignored, because RedrawGraph's SyncNote branch reads the tick value from the
        // index alone.
        RedrawGraph(index, 0);
        break;
      default:
        break;
      }
    }

    private void OnCheckedShapeTypeBtn(object sender, RoutedEventArgs e)
    {
      // Sine maps to plain 0 and square to plain 1. Any other sender throws.
      int value = -1;
      if (TypeBtnSine.Equals(sender)) {
        value = 0;
      }
      else if (TypeBtnSquare.Equals(sender)) {
        value = 1;
      }
      else throw new System.ApplicationException("不正なsender");
      // Checking the button that already matches the stored value commits nothing.
      if (GetVsmPlainValue((int)ParamIndex.ShapeType) != value) { 
        CommitVsmValue((int)ParamIndex.ShapeType, value);
      }
    }

    private void OnCheckedBtnHzTempo(object sender, RoutedEventArgs e)
    {
      int value = -1;
      Visibility hz = Visibility.Hidden;
      Visibility tempo = Visibility.Hidden;
      if (BtnHz.Equals(sender)) {
        value = 0;
        hz = Visibility.Visible;
        tempo = Visibility.Hidden;
      }
      else if (BtnTempo.Equals(sender)) {
        value = 1;
        hz = Visibility.Hidden;
        tempo = Visibility.Visible;
      }
      else throw new System.ApplicationException("不正なsender");
      // Slider visibility changes only together with a commit. When the value already matches,
      // OnUpdateAudioEffectValue has set visibility on the model path.
      if (GetVsmPlainValue((int)ParamIndex.TempoSyncSw) != value) { 
        CommitVsmValue((int)ParamIndex.TempoSyncSw, value);
        RateHzSlider.Visibility = hz;
        RateTempoSlider.Visibility = tempo;
      }
    }

    /// <summary>
    /// 表示されているテキストボックスでEnter、Tabを押下されたかフォーカスが外れた時に来る
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void OnLostFocusTextBox(object sender, RoutedEventArgs args)
    {
      TextBox txtbox = sender as TextBox;
      if (txtbox == null) {
        return;
      }

      // TextBoxの値をParameterに反映する。
      int index = -1;
      // The literals 1, 2 and 0 equal ParamIndex.AMDepth, PMDepth and LFOFreq.
      if (DepthSlider.LostFocusTextBoxEquals(txtbox)) {
        index = 1;
      }
      else if (PMDepthSlider.LostFocusTextBoxEquals(txtbox)) {
        index = 2;
      }
      else if (RateHzSlider.LostFocusTextBoxEquals(txtbox)) {
        index = 0;
      }
      else if (RateTempoSlider.LostFocusTextBoxEquals(txtbox)) {
        index = (int)ParamIndex.SyncNote;
      }
      else {
        return;
      }
      // スライダーの値をパラメーターに反映する
      string valueString = txtbox.Text;
      float valueNormalized = 0;
      // On success the committed property is set. For example, text typed into DepthSlider sets
      // AMDepthValue, whose callback commits and redraws the graph.
      if (LostFocusTextBox(index, valueString, out valueNormalized)) {
        switch ((ParamIndex)index) {
        case ParamIndex.AMDepth:
          AMDepthValue = valueNormalized;
          break;
        case ParamIndex.PMDepth:
          PMDepthValue = valueNormalized;
          break;
        case ParamIndex.LFOFreq:
          RateValue = valueNormalized;
          break;
        case ParamIndex.SyncNote:
          SyncNoteValue = valueNormalized;
          break;
        default:
          // ここにはこないはず
          break;
        }
      }
      else {
        // LostFocusTextBox が例外扱いの時は invalid な値を戻す
        txtbox.Text = GetParameterString(index);
      }
    }

    private void RedrawGraph(int index, float value)
    {
      string valueText = "";
      switch (index) {
      case (int)ParamIndex.LFOFreq:     // レート
        // The normalized value is turned into its display string and parsed back, so the graph
        // gets display units rather than 0–1 values.
        valueText = StringValueFrom(value, index);
        xTremoroGraph.GphRateHz = System.Double.Parse(valueText);
        break;
      case (int)ParamIndex.AMDepth:     // モジュレーション
        valueText = StringValueFrom(value, index);
        xTremoroGraph.GphAMDepth = System.Double.Parse(valueText);
        break;
      case (int)ParamIndex.SyncNote:    // ノート
        // Only the index is passed, so this draws from the stored value rather than the value
        // argument.
        xTremoroGraph.GphRateTempo = GetTickValue(index);
        break;
      default:
        break;
      }
    }

    private void AMDepthValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      // Both values are narrowed to float before comparing, so a change smaller than float
      // precision sends nothing.
      float before = (float)(double)args.OldValue; 
      float after = (float)(double)args.NewValue;
      
      if(before != after) {
        int index = (int)ParamIndex.AMDepth;
        // Sends the value to the live effect by GUID and parameter name; a false result throws
        // ApplicationException, and the graph is not redrawn.
        if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), after)) {
          throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
        }
        RedrawGraph(index, after);
      }
    }

    private void AMDepthValuePropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      var after = (float)(double)args.NewValue;
      var index = (int)ParamIndex.AMDepth;
      // Compares with the VSM value, not the previous property value, so model-driven updates do
      // not commit again.
      if (GetVsmNormalizedValue(index) != after) { 
        CommitVsmValue(index, after);
        RedrawGraph(index, after);

      }
    }

    private void PMDepthValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      float before = (float)(double)args.OldValue; 
      float after = (float)(double)args.NewValue;
      if(before != after) {
        int index = (int)ParamIndex.PMDepth;
        // PMDepth preview updates only the effect, with no graph redraw.
        if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), after)) {
          throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
        }
      }
    }

    private void PMDepthValuePropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      var after = (float)(double)args.NewValue;
      var index = (int)ParamIndex.PMDepth;
      if (GetVsmNormalizedValue(index) != after) { 
        CommitVsmValue(index, after);
      }
    }

    private void RateValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      float before = (float)(double)args.OldValue; 
      float after = (float)(double)args.NewValue;
      if(before != after) {
        int index = (int)ParamIndex.LFOFreq;
        if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), after)) {
          throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
        }
        RedrawGraph(index, after);
      }
    }

    private void RateValuePropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      var after = (float)(double)args.NewValue;
      var index = (int)ParamIndex.LFOFreq;
      if (GetVsmNormalizedValue(index) != after) { 
        CommitVsmValue(index, after);
        RedrawGraph(index, after);
      }
    }

    private void SyncNoteValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      float before = (float)(double)args.OldValue; 
      float after = (float)(double)args.NewValue;
      if(before != after) {
        int index = (int)ParamIndex.SyncNote;
        if (!EffectBlock.SetParameterValue(EffectGuid, GetParameterName(index), after)) {
          throw new System.ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
        }
        // RedrawGraph's SyncNote branch passes no value, so the two-argument overload is called
        // directly with the preview value.
        xTremoroGraph.GphRateTempo = GetTickValue(index, after);
        // no redraw
      }
    }

    private void SyncNoteValuePropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      var after = (float)(double)args.NewValue;
      var index = (int)ParamIndex.SyncNote;
      if (GetVsmNormalizedValue(index) != after) { 
        CommitVsmValue(index, after);
        // The commit runs before the redraw that reads the tick value for this index.
        RedrawGraph(index, 0);
      }
    }

    private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      var before = (int)args.OldValue;
      var after = (int)args.NewValue;
      if (before != after) {
        // Only an actual index change is forwarded to the base class.
        PresetSelectedIndexDidChange(after);
      }
    }
#endregion

    /// <summary>
    /// These are the effect's parameter indices. There is a gap after PMDepth (2) up to TempoSyncSw
    /// (16). Enum.GetValues in Initialize walks exactly these six, and they are cast to ulong for
    /// EffectController calls.
    /// </summary>
    public enum ParamIndex
    {
      LFOFreq = 0,
      AMDepth = 1,
      PMDepth = 2,
      TempoSyncSw = 16,
      SyncNote = 17,
      ShapeType = 18,
    }

    public enum ShapeType
    {
      /// <summary>
      /// Sine is 0 and Square is 1, the same plain values OnCheckedShapeTypeBtn commits as
      /// literals.
      /// </summary>
      Sine,
      Square
    }
  }
}
