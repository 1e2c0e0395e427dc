/*
 * Singing-skill slider built on ExpressionSliderBase, with its layout loaded from XAML.
 */
namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
	public partial class SingingSkillSliderControl : ExpressionSliderBase
	{
		public SingingSkillSliderControl()
		{
			InitializeComponent();
		}
	}
}
