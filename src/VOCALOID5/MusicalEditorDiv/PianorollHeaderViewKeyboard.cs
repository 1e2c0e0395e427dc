/*
 * Defines the white and black piano keys as Button subclasses, each styled by its own default
 * style. Each key exposes layout values and a text as dependency properties. It also carries a
 * plain RealNumber that the header behaviours pass on when the key is pressed. Each key also
 * fetches one named template part, and SetHighlight changes that part's opacity.
 */
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	/// <summary>
	/// Declares the Border part that OnApplyTemplate fetches and SetHighlight fades.
	/// </summary>
	[TemplatePart(Name = "PART_Border", Type = typeof(Border))]
	public class WhiteKey : Button
	{
		private const string _c_nameKeyBorder = "PART_Border";
		#region Fields

		/// <summary>
		/// Stays null until OnApplyTemplate runs, which is why SetHighlight checks it first.
		/// </summary>
		private Border _keyBorder;
		/// <summary>
		/// Nothing in this class reads these five properties; they only hold values, with no change
		/// callbacks, and default to zero, an empty Thickness or an empty string.
		/// </summary>
		public static readonly DependencyProperty TextBlockHeightProperty =
			DependencyProperty.Register(
				"TextBlockHeight",
				typeof(double),
				typeof(WhiteKey),
				new PropertyMetadata(0.0d));

		public static readonly DependencyProperty TextBlockMarginProperty =
			DependencyProperty.Register(
				"TextBlockMargin",
				typeof(Thickness),
				typeof(WhiteKey),
				new PropertyMetadata(new Thickness()));

		public static readonly DependencyProperty BorderMargin1Property =
			DependencyProperty.Register(
				"BorderMargin1",
				typeof(Thickness),
				typeof(WhiteKey),
				new PropertyMetadata(new Thickness()));

		public static readonly DependencyProperty BorderMargin2Property =
			DependencyProperty.Register(
				"BorderMargin2",
				typeof(Thickness),
				typeof(WhiteKey),
				new PropertyMetadata(new Thickness()));

		public static readonly DependencyProperty OnmeiTextProperty =
			DependencyProperty.Register(
				"OnmeiText",
				typeof(string),
				typeof(WhiteKey),
				new PropertyMetadata(string.Empty));

		#endregion

		#region Properties

		public double TextBlockHeight
		{
			get => (double)GetValue(TextBlockHeightProperty);
			set => SetValue(TextBlockHeightProperty, value);
		}

		public Thickness TextBlockMargin
		{
			get => (Thickness)GetValue(TextBlockMarginProperty);
			set => SetValue(TextBlockMarginProperty, value);
		}

		public Thickness BorderMargin1
		{
			get => (Thickness)GetValue(BorderMargin1Property);
			set => SetValue(BorderMargin1Property, value);
		}

		public Thickness BorderMargin2
		{
			get => (Thickness)GetValue(BorderMargin2Property);
			set => SetValue(BorderMargin2Property, value);
		}

		public string OnmeiText
		{
			get => (string)GetValue(OnmeiTextProperty);
			set => SetValue(OnmeiTextProperty, value);
		}

		/// <summary>
		/// A plain CLR property, so it raises no change notification and cannot be a binding
		/// target. The header behaviours pass it to RedrawKeyboardHighlight and NoteGuideAudio.
		/// </summary>
		public int RealNumber
		{
			get;
			set;
		}

		#endregion

		#region Constructors

		static WhiteKey()
		{
			// Sets WhiteKey itself as the default style key, so the style declared for this type
			// is used instead of the one for Button.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WhiteKey), new FrameworkPropertyMetadata(typeof(WhiteKey)));
		}

		#endregion

		#region Methods

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			string errMes = "Templateにコントロールが定義されていない";
			// Looks up the part named PART_Border, passes it with the message above to
			// Convenient.CastWithNullCheck, and keeps the result for SetHighlight.
			_keyBorder = Convenient.CastWithNullCheck<Border>(GetTemplateChild(_c_nameKeyBorder), errMes);
		}

		public void SetHighlight(bool isHighlight)
		{
			if (_keyBorder == null)
			{
				return;//まだ固有属性が付加されていないからnullになる場合もあるだろうから
			}
			// A highlighted key is dimmed to 0.7 opacity, and 1.0 restores it; the write and
			// InvalidateVisual are skipped when the opacity already matches.
			double opacity = isHighlight ? 0.7 : 1.0;
			if (_keyBorder.Opacity != opacity)
			{
				_keyBorder.Opacity = opacity;
				InvalidateVisual();
			}
		}

		#endregion
	}

	/// <summary>
	/// The black counterpart of WhiteKey with the same properties. Its template part is a Canvas
	/// named PART_Canvas, and that Canvas is what FindBlackKey hit-tests.
	/// </summary>
	[TemplatePart(Name = "PART_Canvas", Type = typeof(Canvas))]
	public class BlackKey : Button
	{
		private const string _c_nameKeyCanvas = "PART_Canvas";
		#region Fields

		private Canvas _keyCanvas;
		/// <summary>
		/// As in WhiteKey, these properties are registered against BlackKey, and nothing in this
		/// class reads them.
		/// </summary>
		public static readonly DependencyProperty TextBlockHeightProperty =
			DependencyProperty.Register(
				"TextBlockHeight",
				typeof(double),
				typeof(BlackKey),
				new PropertyMetadata(0.0d));

		public static readonly DependencyProperty TextBlockMarginProperty =
			DependencyProperty.Register(
				"TextBlockMargin",
				typeof(Thickness),
				typeof(BlackKey),
				new PropertyMetadata(new Thickness()));

		public static readonly DependencyProperty BorderMargin1Property =
			DependencyProperty.Register(
				"BorderMargin1",
				typeof(Thickness),
				typeof(BlackKey),
				new PropertyMetadata(new Thickness()));

		public static readonly DependencyProperty BorderMargin2Property =
			DependencyProperty.Register(
				"BorderMargin2",
				typeof(Thickness),
				typeof(BlackKey),
				new PropertyMetadata(new Thickness()));

		public static readonly DependencyProperty OnmeiTextProperty =
			DependencyProperty.Register(
				"OnmeiText",
				typeof(string),
				typeof(BlackKey),
				new PropertyMetadata(string.Empty));

		#endregion

		#region Properties

		public double TextBlockHeight
		{
			get => (double)GetValue(TextBlockHeightProperty);
			set => SetValue(TextBlockHeightProperty, value);
		}

		public Thickness TextBlockMargin
		{
			get => (Thickness)GetValue(TextBlockMarginProperty);
			set => SetValue(TextBlockMarginProperty, value);
		}

		public Thickness BorderMargin1
		{
			get => (Thickness)GetValue(BorderMargin1Property);
			set => SetValue(BorderMargin1Property, value);
		}

		public Thickness BorderMargin2
		{
			get => (Thickness)GetValue(BorderMargin2Property);
			set => SetValue(BorderMargin2Property, value);
		}

		public string OnmeiText
		{
			get => (string)GetValue(OnmeiTextProperty);
			set => SetValue(OnmeiTextProperty, value);
		}

		/// <summary>
		/// The same plain number as on WhiteKey, passed on by the highlighting and guide-sound
		/// behaviours when a black key is hit.
		/// </summary>
		public int RealNumber
		{
			get;
			set;
		}

		#endregion

		#region Constructors

		static BlackKey()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BlackKey), new FrameworkPropertyMetadata(typeof(BlackKey)));
		}

		#endregion

		#region Methods

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			string errMes = "Templateにコントロールが定義されていない";
			// Fetches the Canvas named PART_Canvas in the same way that WhiteKey fetches its
			// Border.
			_keyCanvas = Convenient.CastWithNullCheck<Canvas>(GetTemplateChild(_c_nameKeyCanvas), errMes);
		}

		public void SetHighlight(bool isHighlight)
		{
			if (_keyCanvas == null)
			{
				return;//まだ固有属性が付加されていないからnullになる場合もあるだろうから
			}

			// Unlike the white key, this Canvas is invisible at opacity 0 and appears at 0.9 only
			// while highlighted. Setting the same value again skips the redraw.
			double opacity = isHighlight ? 0.9 : 0.0;
			if (_keyCanvas.Opacity != opacity)
			{
				_keyCanvas.Opacity = opacity;
				InvalidateVisual();
			}

		}

		#endregion
	}
}
