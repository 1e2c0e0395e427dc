/*
 * Draws the magnitude response, in decibels, of an equalizer chain as a curve across the control.
 * The chain is a high-pass stage, a low shelf, two peaking bands and a high shelf. The constructor
 * fixes 128 log-spaced frequencies. OnRender loads each stage's biquad coefficients into the
 * shared _Cof array, then uses GetPower to evaluate that stage at every frequency. It sums the dB
 * values and maps the totals onto a polyline. Adding dB values is the same as multiplying the
 * stages' linear gains, so the curve is the response of the whole cascade.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public class EQGraph : Border
    {
        /// <summary>
        /// Sample rate used by every bilinear prewarp (tan(π·f/_FS)) and by GetPower; it also
        /// serves as the high-pass cutoff when low cut is off.
        /// </summary>
        private const double _FS = 44100;
        private const double _QFMIN = 0.1;
        private const double _QFTH2K = 2000;
        private const double _CHSTRIP_M_LN2_P = 1.4426950408889634;
        /// <summary>
        /// Floor returned by toDB2 for non-positive power; toMAG maps exactly this value back to
        /// zero gain.
        /// </summary>
        private const double _SMALL_MAG = -100;
        /// <summary>
        /// Holds 127 points because the first of the 128 curve points is passed separately as the
        /// figure's start point; the array is refilled on every render.
        /// </summary>
        private Point[] _points = new Point[_numGraphPoint - 1];
        private SolidColorBrush _sbrush = new SolidColorBrush(Color.FromArgb(255, 41, 171, 226));
        private double _logFreqMax = Math.Log10(_freqMax);
        private double _logFreqMin = Math.Log10(_freqMin);
        private double _fHPFFreq = _FS;
        private const double _fHPFOnFreq = 80;
        /// <summary>
        /// Exponent that splits the shelf's corner scaling between the band gain (1 − 0.32) and the
        /// 18 dB reference level (0.32).
        /// </summary>
        private const double _fLSHOption = 0.32;
        /// <summary>
        /// Exponent applied to the gain-dependent bandwidth factor in SetCoefPEQ_C.
        /// </summary>
        private const double _fLMPropQ = 0.7;
        private const double _fHMPropQ = 0.7;
        private const double _fHSHOption = 0.32;
        /// <summary>
        /// Reference level in dB; toMAG turns 18 into about 7.94.
        /// </summary>
        private const double _fLSHLvRef = 18;
        private const double _fLMLvRef = 18;
        private const double _fHMLvRef = 18;
        private const double _fHSHLvRef = 18;
        private const double _freqMax = 20000;
        private const double _freqMin = 20;
        /// <summary>
        /// The plot spans 40 dB, from +20 at the top to −20 at the bottom; values outside that
        /// range are drawn beyond the control's edges.
        /// </summary>
        private const double _dbMax = 20;
        private const double _dbMin = -20;
        private const int _numGraphPoint = 128;
        double[] _graphDataX = new double[_numGraphPoint];
        double[] _graphDataY = new double[_numGraphPoint];
        /// <summary>
        /// Coefficients of the current biquad: indexes 0–2 are numerator terms for z⁰, z⁻¹ and z⁻².
        /// Indexes 3–4 are the z⁻¹ and z⁻² feedback terms, stored with the opposite sign to the
        /// denominator. Every SetCoef method overwrites this array, so GetPower always evaluates
        /// the stage loaded last.
        /// </summary>
        private double[] _Cof = new double[5];

        public SolidColorBrush LineBrush
        {
            get { return (SolidColorBrush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }
        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register("LineBrush", typeof(SolidColorBrush), typeof(EQGraph),
            new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))));

        public double LowFreqValue
        {
            get { return (double)GetValue(LowFreqValueProperty); }
            set { SetValue(LowFreqValueProperty, value); }
        }

        /// <summary>
        /// Like the other band properties, any change only invalidates the visual, so the full
        /// curve is recomputed in the next OnRender.
        /// </summary>
        public static readonly DependencyProperty LowFreqValueProperty =
            DependencyProperty.Register("LowFreqValue", typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public double LowGainValue
        {
            get { return (double)GetValue(LowGainValueProperty); }
            set { SetValue(LowGainValueProperty, value); }
        }

        public static readonly DependencyProperty LowGainValueProperty =
            DependencyProperty.Register("LowGainValue", typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public double LowMidFreqValue
        {
            get { return (double)GetValue(LowMidFreqValueProperty); }
            set { SetValue(LowMidFreqValueProperty, value); }
        }

        public static readonly DependencyProperty LowMidFreqValueProperty =
            DependencyProperty.Register("LowMidFreqValue", typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public double LowMidGainValue
        {
            get { return (double)GetValue(LowMidGainValueProperty); }
            set { SetValue(LowMidGainValueProperty, value); }
        }

        public static readonly DependencyProperty LowMidGainValueProperty =
            DependencyProperty.Register("LowMidGainValue", typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public double LowMidQValue
        {
            get { return (double)GetValue(LowMidQValueProperty); }
            set { SetValue(LowMidQValueProperty, value); }
        }

        public static readonly DependencyProperty LowMidQValueProperty =
            DependencyProperty.Register("LowMidQValue", typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public double HighMidFreqValue
        {
            get { return (double)GetValue(HighMidFreqValueProperty); }
            set { SetValue(HighMidFreqValueProperty, value); }
        }

        public static readonly DependencyProperty HighMidFreqValueProperty =
            DependencyProperty.Register("HighMidFreqValue", typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public double HighMidGainValue
        {
            get { return (double)GetValue(HighMidGainValueProperty); }
            set { SetValue(HighMidGainValueProperty, value); }
        }

        public static readonly DependencyProperty HighMidGainValueProperty =
            DependencyProperty.Register("HighMidGainValue", typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public double HighMidQValue
        {
            get { return (double)GetValue(HighMidQValueProperty); }
            set { SetValue(HighMidQValueProperty, value); }
        }

        public static readonly DependencyProperty HighMidQValueProperty =
            DependencyProperty.Register("HighMidQValue", typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public double HighFreqValue
        {
            get { return (double)GetValue(HighFreqValueProperty); }
            set { SetValue(HighFreqValueProperty, value); }
        }

        public static readonly DependencyProperty HighFreqValueProperty =
            DependencyProperty.Register("HighFreqValue", typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public double HighGainValue
        {
            get { return (double)GetValue(HighGainValueProperty); }
            set { SetValue(HighGainValueProperty, value); }
        }

        public static readonly DependencyProperty HighGainValueProperty =
            DependencyProperty.Register("HighGainValue", typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public bool LowCutBtnIsChecked
        {
            get { return (bool)GetValue(LowCutBtnIsCheckedProperty); }
            set { SetValue(LowCutBtnIsCheckedProperty, value); }
        }

        /// <summary>
        /// When true, the high-pass stage runs at 80 Hz; when false, it is set to _FS, which makes
        /// it flat.
        /// </summary>
        public static readonly DependencyProperty LowCutBtnIsCheckedProperty =
            DependencyProperty.Register("LowCutBtnIsChecked", typeof(bool), typeof(EQGraph),
                new PropertyMetadata(false, (d, e) => {
                    (d as EQGraph).InvalidateVisual();
                }));

        public EQGraph()
        {
            // Spaces points evenly in log10 frequency: i = 0 gives 20 Hz, i = 127 gives 20000 Hz,
            // and each step multiplies the frequency by 1000^(1/127), about 1.056.
            for (int i = 0; i < _numGraphPoint; i++)
            {
                double frq = Math.Pow(10, i / (_numGraphPoint - 1.0) * (_logFreqMax - _logFreqMin) + _logFreqMin);
                _graphDataX[i] = frq;
                _graphDataY[i] = 0;              
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // With the cutoff at _FS, tan(π) is essentially zero, so setCoefHPF yields numerator
            // {1, −2, 1} matching its denominator, and the stage adds about 0 dB everywhere.
            _fHPFFreq = (LowCutBtnIsChecked ? _fHPFOnFreq : _FS);
            setCoefHPF(_fHPFFreq);

            // This loop assigns rather than adds, which clears the previous render's totals before
            // the other bands accumulate.
            for (int i = 0; i < _numGraphPoint; i++)
            {
                _graphDataY[i] = GetPower(_graphDataX[i]);
            }

            // Each SetCoef call must come directly before its own loop, because all stages share
            // _Cof and the next call replaces it.
            SetCoefLowShelf_C(LowFreqValue, LowGainValue, _fLSHOption, _fLSHLvRef);
            for (int i = 0; i < _numGraphPoint; i++)
            {
                _graphDataY[i] += GetPower(_graphDataX[i]);
            }

            SetCoefPEQ_C(LowMidFreqValue, LowMidGainValue, LowMidQValue, _fLMPropQ, _fLMLvRef);
            for (int i = 0; i < _numGraphPoint; i++)
            {
                _graphDataY[i] += GetPower(_graphDataX[i]);
            }

            SetCoefPEQ_C(HighMidFreqValue, HighMidGainValue, HighMidQValue, _fHMPropQ, _fHMLvRef);
            for (int i = 0; i < _numGraphPoint; i++)
            {
                _graphDataY[i] += GetPower(_graphDataX[i]);
            }
            
            SetCoefHiShelf_C(HighFreqValue, HighGainValue, _fHSHOption, _fHSHLvRef);
            for (int i = 0; i < _numGraphPoint; i++)
            {
                _graphDataY[i] += GetPower(_graphDataX[i]);
            }

            Pen pen = new Pen { Thickness = 2.0, Brush = _sbrush };
            pen.Freeze();

            // Maps dB to pixels: with height 100, +10 dB gives 100 − (30/40)·100 = 25, 0 dB sits
            // at the middle, and −20 dB at the bottom.
            double y = ActualHeight - (_graphDataY[0] - _dbMin) / (_dbMax - _dbMin) * ActualHeight;
            Point StartPoint = new Point(0, y);
            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(StartPoint, false, false);
                for (int i = 0; i < _numGraphPoint - 1; i++)
                {
                    // X spacing is width/128 per point, so the last point lands at 127/128 of the
                    // width, not at the right edge.
                    _points[i].X = ActualWidth / _numGraphPoint * (i + 1);
                    _points[i].Y = ActualHeight - (_graphDataY[i + 1] - _dbMin) / (_dbMax - _dbMin) * ActualHeight;
                }
                context.PolyLineTo(_points, true, true);
            }
            
            geometry.Freeze();
            dc.DrawGeometry(null, pen, geometry);
        }

        /// <summary>
        /// Evaluates the current _Cof biquad at frequency fq by setting z = e^{jω}. It divides the
        /// complex numerator by the complex denominator and returns the power in dB. With _Cof =
        /// {1, 0, 0, 0, 0} the result is 0 dB.
        /// </summary>
        private double GetPower(double fq)
        {
            const double M_PI = 3.141592653589793;
            double omega = 2 * M_PI * fq / _FS;
            var c = Math.Cos(omega);
            var s = -Math.Sin(omega);
            var c2 = Math.Cos(2.0 * omega);
            var s2 = -Math.Sin(2.0 * omega);
            // Real part a and imaginary part b of b0 + b1·e^{−jω} + b2·e^{−j2ω}; c and s are the
            // cosine and the negated sine.
            var a = _Cof[0] + _Cof[1] * c + _Cof[2] * c2;
            var b = _Cof[1] * s + _Cof[2] * s2;
            // Denominator 1 − c3·e^{−jω} − c4·e^{−j2ω}, which matches the negated storage of the
            // feedback terms.
            var d = 1.0 - _Cof[3] * c - _Cof[4] * c2;
            var e = -_Cof[3] * s - _Cof[4] * s2;
            var f = d * d + e * e;
            var re = (a * d + b * e) / f;
            var im = (b * d - a * e) / f;
            // The squared magnitude goes through 10·log10, so the result equals 20·log10 of the
            // linear gain.
            return toDB2(re * re + im * im);
        }

        /// <summary>
        /// Builds a first-order high shelf. Since tan(atan(y)) = y, A reduces to a^∓0.68 ·
        /// lv_ref^−0.32 · x. Gain is passed signed, so a negative dGain gives a &lt; 1.
        /// </summary>
        private void SetCoefHiShelf_C(double dFq, double dGain, double dOp, double dLvRef)
        {
            const double M_PI = 3.141592653589793;
            double a = toMAG(dGain);
            double lv_ref = toMAG(dLvRef);
            double x = Math.Tan(M_PI * dFq / _FS);
            double A = (dGain >= 0) ? Math.Pow(a, -(1.0 - dOp)) * Math.Tan(Math.Atan(Math.Pow(1.0 / lv_ref, dOp) * x)) : Math.Pow(a, 1.0 - dOp) * Math.Tan(Math.Atan(Math.Pow(1.0 / lv_ref, dOp) * x));
            double attHS = a * A;

            double t;
            // In both branches, at DC (z = 1) the numerator and denominator are equal, giving 0
            // dB. At Nyquist (z = −1) the ratio is a, so the full dGain applies at the top of the
            // band.
            if (dGain >= 0)
            {
                t = 1.0 + attHS;
                _Cof[0] = (a * (1.0 + A)) / t;
                _Cof[1] = (-a * (1.0 - A)) / t;
                _Cof[2] = 0;
                _Cof[3] = (1.0 - attHS) / t;
                _Cof[4] = 0;
            }
            else
            {
                t = 1.0 + A;
                _Cof[0] = (a + A) / t;
                _Cof[1] = (-a + A) / t;
                _Cof[2] = 0;
                _Cof[3] = (1.0 - A) / t;
                _Cof[4] = 0;
            }
        }

        /// <summary>
        /// Builds a peaking biquad at dFq whose Q depends on the gain and, above 2 kHz, on the
        /// frequency itself.
        /// </summary>
        private void SetCoefPEQ_C(double dFq, double dGain, double dQf, double dQPref, double dLvRef)
        {
            const double M_PI = 3.141592653589793;
            double[] alpha = new double[3] { 1.25513, 0.0301, 0.00004817 };
            double Q = dQf;
            double lf = dFq;
            if (lf > _QFTH2K)
            {
                // Multiplying the natural log by this constant (1/ln 2) gives log2(Q). For
                // example, with Q = 1 at 10 kHz, dCf = 1.25513 − 0.4817 = 0.773, so Q shrinks to
                // 0.773. At 4 kHz, dCf is about 1.062, which is above 1, so Q is left unchanged.
                double dCf = (alpha[0] - alpha[1] * Math.Log(Q) * _CHSTRIP_M_LN2_P - alpha[2] * lf);
                if (dCf <= 1)
                {
                    Q = Q * dCf;
                    if (Q <= _QFMIN)
                    {
                        Q = _QFMIN;
                    }
                }
            }
            // Bandwidth factor: at |gain| = 18, MQ is 1/Q. At 0 dB, the term 10^(−18·0.7/20) ≈
            // 0.234 makes MQ ≈ 4.27/Q, a wider band.
            double MQ = 1 / (Q * Math.Pow(toMAG(Math.Abs(dGain) - dLvRef), dQPref));
            double ML = toMAG(Math.Abs(dGain));
            double X = Math.Tan(M_PI * dFq / _FS);
            double XX = X * MQ;
            double MLX = ML * XX;
            double XP = 1.0 + X * X;

            double t;
            // The boost and cut branches swap ML between the numerator and denominator. A cut of
            // −g dB is therefore the exact reciprocal of a +g dB boost, and 0 dB (ML = 1) is flat.
            if (dGain >= 0)
            {
                t = 1.0 + X * MQ + X * X;
                _Cof[0] = (MLX + XP) / t;
                _Cof[1] = 2.0 * (X * X - 1.0) / t;
                _Cof[2] = (-MLX + XP) / t;
                _Cof[3] = -2.0 * (X * X - 1.0) / t;
                _Cof[4] = (XX - XP) / t;
            }
            else
            {
                t = 1.0 + ML * X * MQ + X * X;
                _Cof[0] = (XX + XP) / t;
                _Cof[1] = 2.0 * (X * X - 1.0) / t;
                _Cof[2] = (-XX + XP) / t;
                _Cof[3] = -2.0 * (X * X - 1.0) / t;
                _Cof[4] = (MLX - XP) / t;
            }
        }

        /// <summary>
        /// Builds a first-order low shelf from |dGain|. Here A = a^0.68 · lv_ref^0.32 · x, so the
        /// reference level scales the corner opposite to the high shelf.
        /// </summary>
        private void SetCoefLowShelf_C(double dFq, double dGain, double dOp, double dLvRef)
        {
            const double M_PI = 3.141592653589793;
            double a = toMAG(Math.Abs(dGain));
            double lv_ref = toMAG(dLvRef);
            double x = Math.Tan(M_PI * dFq / _FS);
            double A = Math.Pow(a, 1.0 - dOp) * Math.Tan(Math.Atan(Math.Pow(lv_ref, dOp) * x));
            double attLS = (dGain >= 0) ? a * A : A / a;
            double t;
            // For a boost, DC gets the ratio a and Nyquist gets 1. The cut branch uses attLS =
            // A/a, which gives 1/a at DC and 1 at Nyquist. Either way, only the low end moves.
            if (dGain >= 0)
            {
                t = a + A;
                _Cof[0] = (a * (1.0 + A)) / t;
                _Cof[1] = (-a * (1.0 - A)) / t;
                _Cof[2] = 0;
                _Cof[3] = (a - A) / t;
                _Cof[4] = 0;
            }
            else
            {
                t = 1.0 + A;
                _Cof[0] = (1.0 + attLS) / t;
                _Cof[1] = (-(1.0 - attLS)) / t;
                _Cof[2] = 0;
                _Cof[3] = (1.0 - A) / t;
                _Cof[4] = 0;
            }
        }

        /// <summary>
        /// Builds a second-order high-pass with a bilinear prewarped cutoff; the result is {1, −2,
        /// 1}/a0 over the denominator 1 + √2·ω + ω².
        /// </summary>
        private void setCoefHPF(double dFq)
        {
            const double M_PI = 3.141592653589793;
            var omega = Math.Tan(M_PI * dFq / _FS);

            // −cos(3π/4) equals √2/2. Doubling it gives the √2 damping term of a Butterworth
            // section.
            var a0 = -Math.Cos(M_PI * 3.0 / 4.0);
            var a1 = 2.0 * a0 * omega;
            var a2 = omega * omega;
            a0 = 1.0 + a1 + a2;
            _Cof[0] = 1 / a0;
            _Cof[1] = -2 / a0;
            _Cof[2] = 1 / a0;
            _Cof[3] = 2 * (1 - a2) / a0;
            _Cof[4] = -(1 - a1 + a2) / a0;
        }

        /// <summary>
        /// Converts power to dB; zero or negative input returns −100 instead of taking a logarithm.
        /// </summary>
        private static double toDB2(double x)
        {
            return (x > 0f) ? 10f * Math.Log10(x) : _SMALL_MAG;
        }

        /// <summary>
        /// Converts dB to linear amplitude: 20 gives 10, −20 gives 0.1, and exactly −100 gives 0.
        /// </summary>
        private static double toMAG(double x)
        {
            return (x != _SMALL_MAG) ? Math.Pow(10f, (x) / 20f) : 0f;
        }
    }
}
