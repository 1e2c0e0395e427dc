/*
 * Callback that receives the song position as a double time value.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public delegate void SongPositionProceedEventHandler(
        double time);
}
