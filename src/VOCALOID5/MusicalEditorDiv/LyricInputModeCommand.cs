namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// Job menu, Lyric Input Mode: sets the piano roll's lyric input mode to the command
    /// parameter, a LyricInputModeEnum or its name.
    /// </summary>
    public class LyricInputModeCommand : MusicalEditorModeCommand<LyricInputModeEnum>
    {
        protected override void Apply(MusicalEditorViewModel mehvm, LyricInputModeEnum mode)
        {
            mehvm.LyricInputMode = mode;
        }
    }
}
