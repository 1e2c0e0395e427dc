/*
 * Connects one gain parameter of an audio effect to a WPF view, and draws a phaser modulation
 * curve. Gain has two double dependency properties. GainValue takes plain values converted from
 * normalized engine updates and writes them to EffectBlock when their integer part changes.
 * GainDefinitiveValue commits through CommitVsmValue when it differs from the stored plain value.
 * Initialize sets up the slider range, the starting values and the UpdateObserver subscription,
 * which Terminate removes. PhaserGraph draws a sine curve of 240 points from its depth and rate
 * properties and redraws whenever one of them changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VOCALOID5.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public partial class Gain : EffectBase
    {
        #region enum

        /// <summary>
        /// Index of the parameter, used with the controller and the parameter dictionary. GAIN is
        /// its only member.
        /// </summary>
        public enum ParamIndex
        {
            GAIN = 0
        }

        #endregion

        #region Dependency Property

        /// <summary>
        /// Plain gain value shown by the view. Its change callback writes the new value into the
        /// effect block.
        /// </summary>
        public static readonly DependencyProperty GainValueProperty =
            DependencyProperty.Register(
                "GainValue",
                typeof(double),
                typeof(Gain),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Gain)?.GainValuePropertyChanged(e);
                }));

        public double GainValue
        {
            get => (double)GetValue(GainValueProperty);
            set => SetValue(GainValueProperty, value);
        }

        /// <summary>
        /// Its change callback commits the new value through CommitVsmValue instead of writing to
        /// EffectBlock directly.
        /// </summary>
        public static readonly DependencyProperty GainDefinitiveValueProperty =
            DependencyProperty.Register(
                "GainDefinitiveValue",
                typeof(double),
                typeof(Gain),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    (d as Gain)?.GainDefinitiveValuePropertyChanged(e);
                }));

        public double GainDefinitiveValue
        {
            get => (double)GetValue(GainDefinitiveValueProperty);
            set => SetValue(GainDefinitiveValueProperty, value);
        }

        #endregion

        public override Ralleria.VOCALOID.VEM.WEffectController.Type EffectType =>
            VEM.WEffectController.Type.GAIN;

        private const VEM.WEffectController.Type _effectType =
            VEM.WEffectController.Type.GAIN;

        /// <summary>
        /// Looked up once per instance from the GAIN type and returned as EffectGuid for each
        /// EffectBlock call.
        /// </summary>
        private readonly string _effectGuid =
            VEM.WEffectController.GetGuid(VEM.WEffectController.Type.GAIN);

        public override string EffectGuid => _effectGuid;

        public Gain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// AudioEffect and Expander are set before the base Initialize call. The GAIN dictionary
        /// entry is added before the range and value lookups below.
        /// </summary>
        public override void Initialize(VSM.WIVSMAudioEffect gainEffect)
        {
            AudioEffect = gainEffect;

            Expander = this.GainExpander;
            PresetComboBox = null;

            Initialize();
            AddParameterDictionary((int)ParamIndex.GAIN);

            var paramIndex = (int)ParamIndex.GAIN;
            // Slider bounds come from the controller's plain range, so the slider and GainValue
            // use the same plain units.
            EffectController.PlainParamRange((ulong)paramIndex, out int min, out int max);
            GainSlider.Minimum = min;
            GainSlider.Maximum = max;
            // Sends the stored normalized value through the live-update handler to set GainValue.
            // If the integer part differs from the previous value, which starts at 0, the callback
            // writes it back to EffectBlock.
            OnUpdateAudioEffectValue(paramIndex, GetVsmNormalizedValue(paramIndex));

            // Brings the definitive value in line with the loaded value. Its callback commits only
            // when the stored plain value differs.
            if (GainDefinitiveValue != GainValue)
            {
                GainDefinitiveValue = GainValue;
            }

            // Subscribed only after the values are in place. Terminate removes this same handler.
            UpdateObserver.Notified += OnUpdateObserverNotified;
        }

        protected override void Terminate()
        {
            UpdateObserver.Notified -= OnUpdateObserverNotified;
            ClearParameterDictionary();
        }

        /// <summary>
        /// Ignores every index except GAIN and converts the normalized value to plain units before
        /// assigning it.
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            if (index == (int)ParamIndex.GAIN)
            {
                var plain = EffectController.NormalizedParamToPlain((ulong)index, valueNormalized);

                if (GainValue != plain)
                {
                    GainValue = plain;
                }
            }
        }

        /// <summary>
        /// Both values are truncated to int before they are compared. A move from 3.2 to 3.8 gives
        /// 3 and 3, so nothing is written. A move from 3.8 to 4.1 writes 4. A rejected write throws
        /// an exception, and GainValue keeps the new value.
        /// </summary>
        private void GainValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            int oldValue = (int)(double)args.OldValue;
            int newValue = (int)(double)args.NewValue;

            if (oldValue != newValue)
            {
                string name = GetParameterName((int)ParamIndex.GAIN);
                float valueNormalized = EffectBlock.ToNormalized(EffectGuid, name, newValue);

                if (!EffectBlock.SetParameterValue(EffectGuid, name, valueNormalized))
                {
                    throw new ApplicationException("Audioエフェクトのパラメーター設定に失敗した");
                }
            }
        }

        private void GainDefinitiveValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Truncates to int, so setting the same whole value again does not commit a second
            // time.
            int newValue = (int)(double)args.NewValue;
            var param = (int)ParamIndex.GAIN;

            if (GetVsmPlainValue(param) != newValue)
            {
                CommitVsmValue(param, newValue);
            }
        }
    }

/// <summary>
/// フェイザーグラフ
/// </summary>
public class PhaserGraph : System.Windows.Controls.Border
{
    #region Private Field ==============================================================================

    /// <summary>
    /// 描画用の座標値リスト X
    /// </summary>
    private double[] _graphValueX = new double[count];

    /// <summary>
    /// 描画用の座標値リスト Y
    /// </summary>
    private double[] _graphValueY = new double[count];

    /// <summary>
    /// 描画用の線分の終点リスト
    /// </summary>
    private Point[] _points = new Point[count - 1];

    /// <summary>
    /// グラフの線の色
    /// </summary>
    private SolidColorBrush _sbrush =
      new SolidColorBrush(Color.FromArgb(255, 41, 171, 226));

    #endregion =========================================================================================

    #region DependencyProperty =========================================================================

    /// <summary>
    /// 描画点数
    /// </summary>
    private const int count = 240;

    /// <summary>
    /// Defaults to a grey brush.
    /// </summary>
    public static readonly DependencyProperty LineBrushProperty =
      DependencyProperty.Register("LineBrush", typeof(SolidColorBrush), typeof(PhaserGraph),
      new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))));

    public SolidColorBrush LineBrush
    {
      get { return (SolidColorBrush)GetValue(LineBrushProperty); }
      set { SetValue(LineBrushProperty, value); }
    }

    /// <summary>
    /// 深さ
    /// </summary>
    public static readonly DependencyProperty GphDepthProperty =
      DependencyProperty.Register("GphDepth", typeof(double), typeof(PhaserGraph),
      new PropertyMetadata(0.0, (d, e) => { (d as PhaserGraph).InvalidateVisual(); }));

    public double GphDepth
    {
      get { return (double)GetValue(GphDepthProperty); }
      set { SetValue(GphDepthProperty, value); }
    }

    /// <summary>
    /// 変調レート(Hz)
    /// </summary>
    public static readonly DependencyProperty GphRateHzProperty =
      DependencyProperty.Register("GphRateHz", typeof(double), typeof(PhaserGraph),
      new PropertyMetadata(0.0, (d, e) => { (d as PhaserGraph).InvalidateVisual(); }));

    public double GphRateHz
    {
      get { return (double)GetValue(GphRateHzProperty); }
      set { SetValue(GphRateHzProperty, value); }
    }

    /// <summary>
    /// 変調レート(Tempo)
    /// </summary>
    public static readonly DependencyProperty GphRateTempoProperty =
      DependencyProperty.Register("GphRateTempo", typeof(double), typeof(PhaserGraph),
      new PropertyMetadata(0.0, (d, e) => { (d as PhaserGraph).InvalidateVisual(); }));

    public double GphRateTempo
    {
      get { return (double)GetValue(GphRateTempoProperty); }
      set { SetValue(GphRateTempoProperty, value); }
    }

    /// <summary>
    /// テンポがONならtrue
    /// </summary>
    public static readonly DependencyProperty GphIsTempoProperty =
      DependencyProperty.Register("GphIsTempo", typeof(bool), typeof(PhaserGraph),
      new PropertyMetadata(true, (d, e) => { (d as PhaserGraph).InvalidateVisual(); }));

    public bool GphIsTempo
    {
      get { return (bool)GetValue(GphIsTempoProperty); }
      set { SetValue(GphIsTempoProperty, value); }
    }

    #endregion ==========================================================================================

    #region OnRender 描画処理 ==========================================================================

    /// <summary>
    /// gphrate is the number of sine cycles across the width. In tempo mode it is 960 divided by
    /// GphRateTempo, so a tempo value of 480 gives 2 cycles. A tempo value of 0 returns before any
    /// curve is drawn. In Hz mode GphRateHz is used directly as the cycle count.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
      base.OnRender(dc);

      double gphrate = 0;

      if (GphIsTempo)
      {
        double rateTempo = GphRateTempo;
        if (rateTempo == 0)
        {
          return;
        }
        gphrate = 960.0 / rateTempo;
      }
      else
      {
        gphrate = GphRateHz;
      }

      // 各位置の値
      for (int i = 0; i < count; i++)
      {
        // pos runs from 0 up to 239/240, so the curve stops just short of the right edge.
        double pos = (double)i / count;

        double value = 0;
        // Dividing depth by 127 scales the curve. A depth of 127 gives amplitude 1, which reaches
        // the top and bottom edges, and a depth of 63.5 reaches halfway.
        value = GphDepth * Math.Sin(2.0 * Math.PI * pos * gphrate) / 127.0;

        _graphValueX[i] = pos;
        _graphValueY[i] = value;
      }

      // 線の属性
      var p = new Pen()
      {
        Thickness = 2,
        Brush = _sbrush,
      };

      // Freezing makes the pen read-only, and the geometry is frozen the same way, so they can be
      // used for drawing without change notifications.
      p.Freeze();

      // 始点
      var center = this.ActualHeight / 2;
      // x is 0 and sin(0) is 0, so the start point sits at the vertical center and matches the
      // first sample.
      var pt0 = new Point(_graphValueX[0], center);

      // 線を描画する
      var sg = new StreamGeometry();
      using (StreamGeometryContext gc = sg.Open())
      {
        gc.BeginFigure(pt0, false, false);

        // Fills the segment end points from samples 1 to 239. x is scaled by the width. y is the
        // center minus half the height times the value, so positive values go upward.
        for (int i = 0; i < count - 1; i++)
        {
          _points[i].X = _graphValueX[i + 1] * this.ActualWidth;
          _points[i].Y = this.ActualHeight / 2 - this.ActualHeight / 2 * _graphValueY[i + 1];
        }

        // Draws every segment stroked, with smooth joins.
        gc.PolyLineTo(_points, true, true);
      }

      sg.Freeze();

      // The fill is null, so only the curve's stroke is drawn.
      dc.DrawGeometry(null, p, sg);
    }
    #endregion ===========================================================================================
  }
}
