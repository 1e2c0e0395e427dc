namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv
{
    /// <summary>
    /// The output bus ComboBox of a mixer fader.
    /// </summary>
    public class MixerFlatComboBox : FlatComboBox
    {
    }
}
