using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Shows the active part's name, singer and style. Subclasses call the Update methods when
    /// their view model reports a change.
    /// </summary>
    public class PartInfoPanelControl : UserControl
    {
        private readonly TextBlock _partName = new TextBlock();
        private readonly TextBlock _singerName = new TextBlock();
        private readonly TextBlock _styleName = new TextBlock();

        public PartInfoPanelControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(_partName);
            panel.Children.Add(_singerName);
            panel.Children.Add(_styleName);
            Content = panel;
        }

        /// <summary>
        /// Shows every field of the main window's active part.
        /// </summary>
        protected void InitializePartInfo()
        {
            var part = ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.ActivePart as WIVSMMidiPart;
            UpdatePartName(part);
            UpdateSingerName(part);
            UpdateStyleName(part);
        }

        /// <summary>
        /// The Update methods clear their field and return false when there is no part.
        /// </summary>
        protected bool UpdatePartName(WIVSMMidiPart part)
        {
            _partName.Text = part?.Name ?? string.Empty;
            return part != null;
        }

        protected bool UpdateSingerName(WIVSMMidiPart part)
        {
            _singerName.Text = part?.VoiceName ?? string.Empty;
            return part != null;
        }

        protected bool UpdateStyleName(WIVSMMidiPart part)
        {
            _styleName.Text = part?.StyleName ?? string.Empty;
            return part != null;
        }
    }
}
