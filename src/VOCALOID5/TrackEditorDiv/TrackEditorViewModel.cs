using System;
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackEditorViewModel : DependencyObject
    {
    }
}
