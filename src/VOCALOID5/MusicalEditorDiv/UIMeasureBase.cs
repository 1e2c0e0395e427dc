/*
 * Abstract base for measure controls: the time signature, the beat-line flag and the pens can be
 * set from outside, but only derived classes can read them.
 */
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	public abstract class UIMeasureBase : UIControl
	{
		public VSMTimeSigEvent TimeSigValue { protected get; set; }

		public bool IsHideBeatLine { protected get; set; }

		public Pen MeasureLinePen { protected get; set; }

		public Pen BeatLinePen { protected get; set; }

		protected UIMeasureBase()
		{
		}
	}
}
