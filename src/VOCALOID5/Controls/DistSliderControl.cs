namespace Ralleria.VOCALOID.VOCALOID5.Controls {
    /// <summary>
    /// The distortion's drive slider: the same slider and text box, value and events as the
    /// chorus spatial slider.
    /// </summary>
    public class DistSliderControl : ChorusSpatialSliderControl {
    }
}
