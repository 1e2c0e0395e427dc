/*
 * VoiceColorBlendSlider is a Slider whose template must supply four image parts, and it shows one
 * pair of them depending on whether it is enabled. When enabled, the light blue and light orange
 * images are visible; when disabled, the two dark images are shown instead. OnApplyTemplate looks
 * the parts up and applies the current IsEnabled state. VoiceColorBlendSliderControl forwards
 * later enabled changes of its PART_Slider to SetIsEnableToSliderImage.
 */
using System.Windows;
using Ralleria.VOCALOID.VSM;
namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
	using Convenient = Ralleria.VOCALOID.VSM.Convenient;

	[TemplatePart(Name = "PART_UpRightLightBlueImage", Type = typeof(VoiceColorBlendSliderUpRightLightBlueImage))]
	[TemplatePart(Name = "PART_DownLeftLightOrangeImage", Type = typeof(VoiceColorBlendSliderDownLeftLightOrangeImage))]
	[TemplatePart(Name = "PART_UpRightDarkImage", Type = typeof(VoiceColorBlendSliderUpRightDarkImage))]
	[TemplatePart(Name = "PART_DownLeftDarkImage", Type = typeof(VoiceColorBlendSliderDownLeftDarkImage))]
	public class VoiceColorBlendSlider : System.Windows.Controls.Slider
	{
		/// <summary>
		/// These names must match both the TemplatePart attributes above and the x:Name values in
		/// the control template.
		/// </summary>
		private const string _c_nameUpRightLightBlueImage = "PART_UpRightLightBlueImage";
		private const string _c_nameDownLeftLightOrangeImage = "PART_DownLeftLightOrangeImage";
		private const string _c_nameUpRightDarkImage = "PART_UpRightDarkImage";
		private const string _c_nameDownLeftDarkImage = "PART_DownLeftDarkImage";
		/// <summary>
		/// Null until OnApplyTemplate runs and looks up the template parts.
		/// </summary>
		private VoiceColorBlendSliderUpRightLightBlueImage _sliderUpRightLightBlueImage = null;
		private VoiceColorBlendSliderDownLeftLightOrangeImage _sliderDownLeftLightOrangeImage = null;
		private VoiceColorBlendSliderUpRightDarkImage _sliderUpRightDarkImage = null;
		private VoiceColorBlendSliderDownLeftDarkImage _sliderDownLeftDarkImage = null;
		
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			string errorMessage = "Templateにコントロールが定義されていない";
			_sliderUpRightLightBlueImage = Convenient.CastWithNullCheck<VoiceColorBlendSliderUpRightLightBlueImage>( this.GetTemplateChild(_c_nameUpRightLightBlueImage), errorMessage );
			_sliderDownLeftLightOrangeImage = Convenient.CastWithNullCheck<VoiceColorBlendSliderDownLeftLightOrangeImage>( this.GetTemplateChild(_c_nameDownLeftLightOrangeImage), errorMessage );
			_sliderUpRightDarkImage = Convenient.CastWithNullCheck<VoiceColorBlendSliderUpRightDarkImage>( this.GetTemplateChild(_c_nameUpRightDarkImage), errorMessage );
			_sliderDownLeftDarkImage = Convenient.CastWithNullCheck<VoiceColorBlendSliderDownLeftDarkImage>( this.GetTemplateChild(_c_nameDownLeftDarkImage), errorMessage );

			// Applying the state here sets the initial visibility, because enabled changes that
			// happen before the template exists find no images to update.
			SetIsEnableToSliderImage(this.IsEnabled);
		}
		
		public void SetIsEnableToSliderImage(bool isEnable)
		{
			// Before the template is applied, any missing image makes the call a no-op, so calling
			// it early is harmless.
			if (_sliderUpRightLightBlueImage == null)			return;
			if (_sliderDownLeftLightOrangeImage == null)		return;
			if (_sliderUpRightDarkImage == null)				return;
			if (_sliderDownLeftDarkImage == null)				return;

			if (isEnable == true)
			{
				_sliderUpRightLightBlueImage.Visibility = Visibility.Visible;
				_sliderDownLeftLightOrangeImage.Visibility = Visibility.Visible;
				// Hidden rather than Collapsed keeps each image's layout space, so swapping pairs
				// does not resize the slider.
				_sliderUpRightDarkImage.Visibility = Visibility.Hidden;
				_sliderDownLeftDarkImage.Visibility = Visibility.Hidden;
			}
			else
			{
				_sliderUpRightLightBlueImage.Visibility = Visibility.Hidden;
				_sliderDownLeftLightOrangeImage.Visibility = Visibility.Hidden;
				_sliderUpRightDarkImage.Visibility = Visibility.Visible;
				_sliderDownLeftDarkImage.Visibility = Visibility.Visible;
			}
		}
	}
	
	public partial class VoiceColorBlendSliderControl : ExpressionSliderBase
	{
		public VoiceColorBlendSliderControl()
		{
			InitializeComponent();
		}

		private void PART_Slider_IsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// Reads IsEnabled from the slider after the change, so it matches the new value
			// carried by e.
			PART_Slider.SetIsEnableToSliderImage(PART_Slider.IsEnabled);
		}
	}
}
