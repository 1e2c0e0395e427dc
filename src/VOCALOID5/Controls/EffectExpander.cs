using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.Controls
{
    /// <summary>
    /// The expander of an audio effect panel. Its header check box shows the bypass state, and a
    /// change of IsBypass is reported through BypassChanged.
    /// </summary>
    public class EffectExpander : Expander
    {
        public static readonly DependencyProperty IsBypassProperty = DependencyProperty.Register(
            "IsBypass", typeof(bool), typeof(EffectExpander),
            new PropertyMetadata(false, (d, e) => ((EffectExpander)d).IsBypassChanged((bool)e.NewValue)));

        private readonly CheckBox _bypassCheckBox = new CheckBox();

        public bool IsBypass
        {
            get { return (bool)GetValue(IsBypassProperty); }
            set { SetValue(IsBypassProperty, value); }
        }

        public BypassChangedEventHandler BypassChanged { get; set; }

        public EffectExpander()
        {
            Header = _bypassCheckBox;
            _bypassCheckBox.Checked += (s, e) => IsBypass = true;
            _bypassCheckBox.Unchecked += (s, e) => IsBypass = false;
        }

        private void IsBypassChanged(bool isBypass)
        {
            _bypassCheckBox.IsChecked = isBypass;
            BypassChanged?.Invoke(isBypass);
        }
    }
}
