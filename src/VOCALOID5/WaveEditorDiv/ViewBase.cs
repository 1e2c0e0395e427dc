using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv
{
    /// <summary>
    /// Base of the wave editor's views: once loaded, a view receives the updates of its
    /// WaveEditorViewModel.
    /// </summary>
    public abstract class ViewBase : UserControl
    {
        protected abstract void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null);

        protected void ViewBaseLoaded()
        {
            WaveEditorViewModel vm = DataContext as WaveEditorViewModel;
            if (vm == null) { return; }

            vm.UpdateViewEvent += UpdateView;
            UpdateView(this, UpdateViewTypeFlag.InitializeAfterLoaded);
        }
    }
}
