namespace Ralleria.VOCALOID.VEM
{
    /// <summary>
    /// Plain values of the delay's SelectMode parameter, in the order of its mode buttons.
    /// </summary>
    public enum WStereoCross
    {
        STEREO = 0,
        CROSS = 1,
    }
}
