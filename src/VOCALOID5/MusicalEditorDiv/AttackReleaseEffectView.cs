using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// The panel under the piano roll: the lyric and phonetic symbol boxes of the selected note
    /// and its attack and release effects. The lyric boxes return focus here when they are done.
    /// </summary>
    public class AttackReleaseEffectView : ViewBase
    {
        public AttackReleaseEffectView()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new LetterPhoneticControl());
            panel.Children.Add(new AttackReleaseEffectControl { IsAttack = true });
            panel.Children.Add(new AttackReleaseEffectControl { IsAttack = false });
            Content = panel;
        }
    }
}
