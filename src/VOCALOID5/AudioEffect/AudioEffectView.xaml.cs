using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    /// <summary>
    /// Hosts the effect controls of one effect chain (master, track or part): it shows the
    /// effects of the view model's target manager in chain order, adds the effects chosen in the
    /// add popup and deletes an effect from the context menu.
    /// </summary>
    public partial class AudioEffectView : UserControl
    {
        /// <summary>
        /// One control per effect type, reused when the target changes, so that each control keeps
        /// its preset choice per owner.
        /// </summary>
        private readonly Dictionary<WEffectController.Type, EffectBase> _effectControls = new Dictionary<WEffectController.Type, EffectBase>();

        /// <summary>
        /// The manager whose chain the add popup was opened for.
        /// </summary>
        private WIVSMEffectManager _popupTargetManager;
        private EffectBase _contextEffectControl;

        public AudioEffectView()
        {
            InitializeComponent();

            xAddEffectMenuItem.Header = Properties.Resources.ContextMenu_AudioEffect_AddEffect;
            xDelEffectMenuItem.Header = Properties.Resources.ContextMenu_AudioEffect_DelEffect;
            xEffectStackPanel.ContextMenuOpening += OnEffectStackPanelContextMenuOpening;

            _vm.UpdateViewEvent += UpdateView;
            Loaded += AudioEffectViewLoaded;
        }

        private void AudioEffectViewLoaded(object sender, RoutedEventArgs args)
        {
            // The three behaviors share one drag state; together they move an effect in the chain.
            BehaviorCollection behaviors = Interaction.GetBehaviors(xEffectStackPanel);
            behaviors.Add(new AudioEffectStackPanelIdleBehavior());
            behaviors.Add(new AudioEffectStackPanelEffectDragWaitBehavior());
            behaviors.Add(new AudioEffectStackPanelEffectMoveBehavior());

            UpdateEffectControls();
            Loaded -= AudioEffectViewLoaded;
        }

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.Sequence:
                    foreach (var control in _effectControls.Values)
                    {
                        control.EffectUpdateSequence();
                    }
                    break;

                case UpdateViewTypeFlag.UITargetEffectManager:
                    UpdateEffectControls();
                    break;

                case UpdateViewTypeFlag.Model:
                    // Bypass and value changes are shown by the effect controls themselves; a
                    // changed chain is rebuilt.
                    if (observer?.ObjectsType == typeof(WIVSMAudioEffect) &&
                        (observer.NotifyType == VSMNotifyType.DidInsert || observer.NotifyType == VSMNotifyType.DidRemove || observer.NotifyType == VSMNotifyType.DidUpdatePos))
                    {
                        UpdateEffectControls();
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the real effects of the target manager in its order.
        /// </summary>
        private void UpdateEffectControls()
        {
            foreach (var control in xEffectStackPanel.Children.OfType<EffectBase>())
            {
                control.Remove();
            }
            xEffectStackPanel.Children.Clear();

            WIVSMEffectManager manager = _vm.UITargetEffectManager;
            List<WEffectController.Type> types = EffectTypesOf(manager);
            _vm.IsEnabledPlusButton = manager != null && types.Count < WEffectController.NumEffects;
            if (manager == null || _vm.UITargetEffectBlock == null) { return; }

            for (ulong i = 0; i < manager.NumAudioEffect; ++i)
            {
                WIVSMAudioEffect effect = manager.GetAudioEffect(i);
                WEffectController.Type type = WEffectController.GetType(effect?.Id);
                if (type == WEffectController.Type.Invalid) { continue; }

                EffectBase control = EffectControlOf(type);
                xEffectStackPanel.Children.Add(control);
                control.Initialize(effect);
            }
        }

        private EffectBase EffectControlOf(WEffectController.Type type)
        {
            if (!_effectControls.TryGetValue(type, out EffectBase control))
            {
                switch (type)
                {
                    case WEffectController.Type.GAIN: control = new Gain(); break;
                    case WEffectController.Type.DEESSER: control = new DeEsser(); break;
                    case WEffectController.Type.COMP: control = new Compressor(); break;
                    case WEffectController.Type.EQ: control = new Equalizer(); break;
                    case WEffectController.Type.DISTORTION: control = new Distortion(); break;
                    case WEffectController.Type.CHORUS: control = new Chorus(); break;
                    case WEffectController.Type.PHASER: control = new Phaser(); break;
                    case WEffectController.Type.TREMOLO: control = new Tremolo(); break;
                    case WEffectController.Type.AUTOPAN: control = new AutoPan(); break;
                    case WEffectController.Type.DELAY: control = new Delay(); break;
                    case WEffectController.Type.REVERB: control = new Reverb(); break;
                    default: throw new ApplicationException("エフェクト種類が不正");
                }
                _effectControls.Add(type, control);
            }
            return control;
        }

        private static List<WEffectController.Type> EffectTypesOf(WIVSMEffectManager manager)
        {
            var types = new List<WEffectController.Type>();
            if (manager == null) { return types; }
            for (ulong i = 0; i < manager.NumAudioEffect; ++i)
            {
                WEffectController.Type type = WEffectController.GetType(manager.GetAudioEffect(i)?.Id);
                if (type != WEffectController.Type.Invalid) { types.Add(type); }
            }
            return types;
        }

        #region Add effect

        private void OnPlusButtonChecked(object sender, RoutedEventArgs args)
        {
            _popupTargetManager = _vm.UITargetEffectManager;
            if (_popupTargetManager == null)
            {
                _vm.IsCheckedPlusButton = false;
                return;
            }

            _vm.IsSelectedOKButton = false;
            xAddEffectsPopup.Child = new AddEffectsPopupDisp(EffectTypesOf(_popupTargetManager)) { DataContext = _vm };
            _vm.IsPopupOpen = true;
        }

        /// <summary>
        /// OK and Cancel both clear the plus button; after OK the selected effects are added to
        /// the chain the popup was opened for.
        /// </summary>
        private void OnPlusButtonUnchecked(object sender, RoutedEventArgs args)
        {
            _vm.IsPopupOpen = false;
            AddEffectsPopupDisp disp = xAddEffectsPopup.Child as AddEffectsPopupDisp;
            WIVSMEffectManager manager = _popupTargetManager;
            _popupTargetManager = null;
            xAddEffectsPopup.Child = null;

            if (!_vm.IsSelectedOKButton || disp == null || manager == null) { return; }

            var types = new List<WEffectController.Type>();
            for (int i = 0; i < disp.EffectStatusList.Length; i++)
            {
                if (disp.EffectStatusList[i] == AddEffectListStatus.SELECTED) { types.Add((WEffectController.Type)i); }
            }
            InsertEffects(manager, types);
        }

        private void OnAddEffectsPopupClosed(object sender, EventArgs args)
        {
            // Closing by a click outside counts as cancel.
            if (_vm.IsCheckedPlusButton) { _vm.IsCheckedPlusButton = false; }
        }

        /// <summary>
        /// Appends the effects to the chain with the effect's default values. The observer then
        /// loads them into the effect block and the view shows them.
        /// </summary>
        private void InsertEffects(WIVSMEffectManager manager, List<WEffectController.Type> types)
        {
            WEffectBlock block = App.EffectEngine?.EffectBlockOf(manager.Parent);
            if (block == null || types.Count == 0) { return; }

            using (Transaction transaction = new Transaction(_vm.Sequence, true))
            {
                foreach (var type in types)
                {
                    string guid = WEffectController.GetGuid(type);
                    WIVSMAudioEffect effect = manager.InsertAudioEffect(manager.NumAudioEffect, guid);
                    transaction.Result = effect != null && AddDefaultValues(block, guid, effect);
                    if (!transaction.Result) { return; }
                }
            }
        }

        private static bool AddDefaultValues(WEffectBlock block, string guid, WIVSMAudioEffect effect)
        {
            // The controller is loaded here only to read its defaults; the observer loads it again
            // at its place in the chain.
            bool isLoaded = block.EffectController(guid) == null && block.AddLoadEffect(guid) != null;
            try
            {
                WEffectController controller = block.EffectController(guid);
                string[] names = block.GetEditableParameterNames(guid);
                if (controller == null || names == null) { return false; }

                foreach (string name in names)
                {
                    float value = controller.DefaultParamNormalized((ulong)block.ToParameterIndex(guid, name));
                    if (effect.AddValueFloat(name, value) == null) { return false; }
                }
                return true;
            }
            finally
            {
                if (isLoaded) { block.UnloadEffect(guid); }
            }
        }

        #endregion

        #region Context menu

        private void OnEffectStackPanelContextMenuOpening(object sender, ContextMenuEventArgs args)
        {
            _contextEffectControl = xEffectStackPanel.FindEffectControl(Mouse.GetPosition(xEffectStackPanel)).EffectControl;
            xAddEffectMenuItem.IsEnabled = _vm.IsEnabledPlusButton;
            xDelEffectMenuItem.IsEnabled = _contextEffectControl != null;
        }

        private void OnAddEffectMenuItemClick(object sender, RoutedEventArgs args)
        {
            _vm.IsCheckedPlusButton = true;
        }

        private void OnDelEffectMenuItemClick(object sender, RoutedEventArgs args)
        {
            WIVSMEffectManager manager = _vm.UITargetEffectManager;
            WIVSMAudioEffect effect = manager?.GetAudioEffect(_contextEffectControl?.EffectGuid);
            _contextEffectControl = null;
            if (effect == null) { return; }

            using (Transaction transaction = new Transaction(_vm.Sequence, true))
            {
                transaction.Result = manager.RemoveAudioEffect(effect);
            }
        }

        #endregion
    }
}
