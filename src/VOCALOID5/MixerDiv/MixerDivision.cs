/*
 * Connects the mixer view model's UpdateAudioEffect event to the handler on the embedded
 * audio-effect view's model, and sets that model's NotifyResponse to MasterOrTrack.
 */
using Ralleria.VOCALOID.VOCALOID5.AudioEffect;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv {
	public partial class MixerDivision : UserControl {
		public MixerDivision() {
			InitializeComponent();
			this._vm.UpdateAudioEffect += this.xAudioEffectView._vm.UpdateAudioEffect;
			this.xAudioEffectView._vm.NotifyResponse = NotifyResponseType.MasterOrTrack;
		}
	}
}
