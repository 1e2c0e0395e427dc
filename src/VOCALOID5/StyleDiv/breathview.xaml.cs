/*
 * Shows and edits the Breath MIDI effect of the active part through three mode radio buttons, an
 * exhalation slider, a type pulldown and an on/off check box. Values come in from VSM through
 * InitializeView and Update, which call the SetToUI methods. User edits go back out through the
 * event handlers into SetParameterInt or SetBypass. Those two write only when the VSM value
 * differs, and they do so inside a Transaction on the view model's Sequence. This compare-first
 * rule and the _isViewInitialized flag keep values pushed in from VSM from being written straight
 * back. The Breath effect is looked up again on each call from the StyleViewModel held in
 * DataContext.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    /// <summary>
    /// BreathView.xaml の相互作用ロジック
    /// </summary>
    public partial class BreathView : UserControl
    {
        /// <summary>
        /// Set by SetToUIMode just before it checks a mode button. The next mode Checked handler
        /// clears it and returns without writing, so a mode read from VSM is not sent back as a
        /// user edit.
        /// </summary>
        private bool _isViewInitialized;

        #region Property

        /// <summary>
        /// Typeプルダウンメニューの選択肢
        /// </summary>
        public List<string> TypeList
        {
            // SetToUIType assigns a new list here instead of only filling the old one, because
            // only a new reference raises the property change that bindings see.
            set { this.SetValue(TypeListProperty, value); }
            get { return (List<string>)this.GetValue(TypeListProperty); }
        }

        #endregion

        #region DependencyProperty

        /// <summary>
        /// Typeプルダウンメニューの選択肢
        /// </summary>
        public static readonly DependencyProperty TypeListProperty = DependencyProperty.Register(
            "TypeList", typeof(List<string>), typeof(BreathView),
            new PropertyMetadata(new List<string>()));

        /// <summary>
        /// Typeプルダウンメニューの選択文字列
        /// </summary>
        public string TypeSelectedString
        {
            // Holds a display name, not an index. SetToUIType sets it to the name whose enum value
            // matches the VSM Type parameter.
            set { this.SetValue(TypeSelectedStringProperty, value); }
            get { return (string)this.GetValue(TypeSelectedStringProperty); }
        }

        /// <summary>
        /// Typeプルダウンメニューの選択文字列の依存関係
        /// </summary>
        public static readonly DependencyProperty TypeSelectedStringProperty = DependencyProperty.Register(
            "TypeSelectedString", typeof(string), typeof(BreathView));

        /// <summary>
        /// Typeプルダウンメニュー有効状態
        /// </summary>
        public bool IsEnabledTypePulldown
        {
            set { this.SetValue(IsEnabledTypePulldownProperty, value); }
            get { return (bool)this.GetValue(IsEnabledTypePulldownProperty); }
        }

        /// <summary>
        /// Typeプルダウンメニュー有効状態の依存関係
        /// </summary>
        public static readonly DependencyProperty IsEnabledTypePulldownProperty
            = DependencyProperty.Register("IsEnabledTypePulldown", typeof(bool), typeof(BreathView));

        #endregion

        public BreathView()
        {
            InitializeComponent();
            // The bypass event subscription is made in BreathViewLoaded, where DataContext is
            // read, not here in the constructor.
            this.Loaded += BreathViewLoaded;
        }

        #region Event handler

        /// <summary>
        /// Enables or disables the mode buttons and the pulldown. When a part exists, it then
        /// copies bypass, mode, exhalation and type from the active part's Breath effect into the
        /// UI, in that order. The first failing step stops the rest, so a failed mode read leaves
        /// exhalation and type showing old values and skips the bypass button refresh in the main
        /// window. Passing false only disables the controls and leaves their values as they were.
        /// </summary>
        public void InitializeView(bool exist)
        {
            // SetPartsEnable always returns true, so this return is never taken.
            if (!SetPartsEnable(exist))
            {
                return;
            }

            if (exist)
            {
                var effectManager = (this.DataContext as StyleViewModel)?.GetEffectManagerInActivePart();
                var midiEffect = effectManager?.GetMidiEffectByType(VSMMidiEffectType.Breath);
                if (midiEffect == null)
                {
                    return;
                }

                if (!SetToUIBypass(midiEffect))
                {
                    return;
                }
                if (!SetToUIMode(midiEffect))
                {
                    return;
                }
                if (!SetToUIExhalation(midiEffect))
                {
                    return;
                }
                if (!SetToUIType(midiEffect))
                {
                    return;
                }
                (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.RefreshBreathBypassButton();
            }
        }
        /// <summary>
        /// Applies one changed VSM parameter to the UI. ExpressionView.UpdateView routes Breath
        /// changes here and passes on a false result. The method returns false when any argument is
        /// null, when the effect ID is not the manager's Breath ID, or when the name matches none
        /// of Mode, Exhalation and Type.
        /// </summary>
        public bool Update(WIVSMEffectManager effectManager
                         , WIVSMMidiEffect midiEffect
                         , WIVSMEffectValue effectValue)
        {
            if (effectManager == null || midiEffect == null || effectValue == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(midiEffect.Id))
            {
                return false;
            }
            if (midiEffect.Id != effectManager.GetMidiEffectID(VSMMidiEffectType.Breath))
            {
                return false;
            }

            var paramName = effectValue.Name;

            if (string.IsNullOrEmpty(paramName))
            {
                return false;
            }

            // Parameter names are asked from the effect rather than fixed, and only the matching
            // control is refreshed. For example, an Exhalation change moves only the slider.
            if (paramName == midiEffect.GetParameterNameBreath(VSMBreathParameterType.Mode))
            {
                if (!SetToUIMode(midiEffect))
                {
                    return false;
                }
            }
            else if (paramName == midiEffect.GetParameterNameBreath(VSMBreathParameterType.Exhalation))
            {
                if (!SetToUIExhalation(midiEffect))
                {
                    return false;
                }
            }
            else if (paramName == midiEffect.GetParameterNameBreath(VSMBreathParameterType.Type))
            {
                if (!SetToUIType(midiEffect))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Runs only once because the handler removes itself. The subscription therefore uses the
        /// DataContext present at the first Loaded, and reloading the control does not subscribe a
        /// second time.
        /// </summary>
        private void BreathViewLoaded(object sender, RoutedEventArgs args)
        {
            // StyleViewModelのブレスバイパスボタンの変更通知イベントを購読する
            if (this.DataContext is StyleViewModel styleViewModel)
            {
                styleViewModel.BreathBypassDidChangedEvent += OnBreathBypassDidChanged;
            }

            this.Loaded -= BreathViewLoaded;
        }

        /// <summary>
        /// When the flag is set, this check came from SetToUIMode, so the flag is consumed and
        /// nothing is written. Unchecked is not handled, so only the newly checked button writes.
        /// </summary>
        private void OnCheckedModeButtonOften(object sender, RoutedEventArgs e)
        {
            if (_isViewInitialized == true)
            {
                _isViewInitialized = false;
                return;
            }

            var mode = VSMBreathModeType.Often;
            if (!SetParameterInt(VSMBreathParameterType.Mode, (int)mode))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }
        /// <summary>
        /// Same pattern as the Often handler, writing Sometimes.
        /// </summary>
        private void OnCheckedModeButtonSometimes(object sender, RoutedEventArgs e)
        {
            if (_isViewInitialized == true)
            {
                _isViewInitialized = false;
                return;
            }

            var mode = VSMBreathModeType.Sometimes;
            if (!SetParameterInt(VSMBreathParameterType.Mode, (int)mode))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }
        /// <summary>
        /// Same pattern as the Often handler, writing Rarely.
        /// </summary>
        private void OnCheckedModeButtonRarely(object sender, RoutedEventArgs e)
        {
            if (_isViewInitialized == true)
            {
                _isViewInitialized = false;
                return;
            }

            var mode = VSMBreathModeType.Rarely;
            if (!SetParameterInt(VSMBreathParameterType.Mode, (int)mode))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// No flag guard is needed here. When SetToUIExhalation moves the slider, SetParameterInt
        /// reads the same value from VSM and writes nothing. The cast truncates, so 49.7 becomes
        /// 49.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var exhValue = (int)xExhSlider.Value;
            if (!SetParameterInt(VSMBreathParameterType.Exhalation, exhValue))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// The selected index itself is written as the Type value, so positions must follow the
        /// order SetToUIType builds TypeList in, which is the Enum.GetValues order of
        /// VSMBreathTypeType. TypePullDown can be null if the event fires while the XAML is still
        /// loading.
        /// </summary>
        private void OnSelectionChangedTypePullDown(object sender, SelectionChangedEventArgs e)
        {
            if (TypePullDown == null)
                return;

            // 要素を起動したときなどSelectedIndex が -1 の時があるので対処
            if (TypePullDown.SelectedIndex == -1)
                return;

            if (!SetParameterInt(VSMBreathParameterType.Type, TypePullDown.SelectedIndex))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// Toggles the bypass state by reading the effect's current IsBypassed and asking the view
        /// model to apply the opposite.
        /// </summary>
        private void OnClickBreathBypass(object sender, RoutedEventArgs args)
        {
            var styleVM = (this.DataContext as StyleViewModel);
            var midiEffect = styleVM?.GetEffectManagerInActivePart()?.GetMidiEffectByType(VSMMidiEffectType.Breath);
            if (midiEffect == null)
            {
                return;
            }

            styleVM?.OnClickBreathBypass(! midiEffect.IsBypassed);
        }

        /// <summary>
        /// A checked box means the effect is active, so the box is the inverse of IsBypassed.
        /// SetBypass fails only when no Breath effect is found, and this handler turns that into an
        /// exception.
        /// </summary>
        private void OnCheckedxCheckBox(object sender, RoutedEventArgs e)
        {
            if (! SetBypass(false))
            {
                throw new ApplicationException("VSMへのバイパス設定に失敗");
            }
        }

        private void OnUncheckedxCheckBox(object sender, RoutedEventArgs e)
        {
            if (! SetBypass(true))
            {
                throw new ApplicationException("VSMへのバイパス設定に失敗");
            }
        }

        private bool SetPartsEnable(bool enable)
        {
            ModeBtnOften.IsEnabled = enable;
            ModeBtnSome.IsEnabled = enable;
            ModeBtnRare.IsEnabled = enable;
            IsEnabledTypePulldown = enable; // Slider、CheckBoxの有効化はMLパーツ作成でも行っているので、UCコンテナのBindingで可視状態を反映

            return true;
        }
        // VSMからUIへ設定
        private bool SetToUIMode(WIVSMMidiEffect midiEffect)
        {
            if (midiEffect == null)
            {
                return false;
            }

            #region 全非選択を確保
            // All three buttons are cleared first, so the following IsChecked = true raises
            // Checked even when the same mode is read again. That Checked event is the one the
            // flag absorbs.
            if (ModeBtnOften.IsChecked == true
                || ModeBtnSome.IsChecked == true
                || ModeBtnRare.IsChecked == true
               )
            {
                ModeBtnOften.IsChecked = false;
                ModeBtnSome.IsChecked = false;
                ModeBtnRare.IsChecked = false;
            }
            #endregion

            // Modeの取得
            _isViewInitialized = true;
            int mode = 0;
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameBreath(VSMBreathParameterType.Mode), out mode))
            {
                return false;
            }

            // どのRadioButtonを有効にするか
            switch ((VSMBreathModeType)mode)
            {
                case VSMBreathModeType.Often:
                    ModeBtnOften.IsChecked = true;
                    break;

                case VSMBreathModeType.Rarely:
                    ModeBtnRare.IsChecked = true;
                    break;

                // Any value outside the three known modes is shown as Sometimes.
                case VSMBreathModeType.Sometimes:
                default:
                    ModeBtnSome.IsChecked = true;
                    break;
            }

            return true;
        }

        // VSMからUIへ設定
        private bool SetToUIExhalation(WIVSMMidiEffect midiEffect)
        {
            if (midiEffect == null)
            {
                return false;
            }

            int exhValue = 0;
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameBreath(VSMBreathParameterType.Exhalation), out exhValue))
            {
                return false;
            }

            // Raises Slider_ValueChanged, which finds the VSM value unchanged and writes nothing.
            xExhSlider.Value = exhValue;

            return true;
        }

        private bool SetToUIType(WIVSMMidiEffect midiEffect)
        {
            if (midiEffect == null)
            {
                return false;
            }

            int typeValue = 0;
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameBreath(VSMBreathParameterType.Type), out typeValue))
            {
                return false;
            }

            // 全ての型を表示更新
            string outputTypeValue = null;
            List<string> strList = new List<string>();
            // Builds a name for every VSMBreathTypeType value. One empty name fails the update
            // before TypeList is touched. For example, with enum values 0, 1, 2 and VSM Type 1,
            // strList gets three names and outputTypeValue gets the second.
            foreach (int type in Enum.GetValues(typeof(VSMBreathTypeType)))
            {
                var str = midiEffect.GetTypeNameBreath((VSMBreathTypeType)type);
                if (string.IsNullOrEmpty(str))
                {
                    return false;
                }
                strList.Add(str);

                if (typeValue == type)
                {
                    outputTypeValue = str;
                }
            }

            TypeList.Clear();
            TypeList = strList;

            // 実際の設定値で状態を更新
            if (string.IsNullOrEmpty(outputTypeValue))
            {
                // Reached when the VSM value matches no enum value. TypeList has already been
                // replaced, but the selection is left unchanged.
                return false;
            }
            TypeSelectedString = outputTypeValue;

            return true;
        }

        private bool SetToUIBypass(WIVSMMidiEffect midiEffect)
        {
            if (midiEffect == null)
            {
                return false;
            }

             // Setting the box raises Checked or Unchecked, which calls SetBypass with the same
             // state. SetBypass then finds nothing to change.
             xCheckBox.IsChecked = !midiEffect.IsBypassed;
            return true;
        }

        /// <summary>
        /// Reads the current value first and writes only when it differs, so a value that came from
        /// VSM costs no transaction.
        /// </summary>
        private bool SetParameterInt(VSMBreathParameterType type, int parameter)
        {
            var styleVM = (this.DataContext as StyleViewModel);
            var midiEffect = styleVM?.GetEffectManagerInActivePart()?.GetMidiEffectByType(VSMMidiEffectType.Breath);
            if (midiEffect == null)
            {
                return false;
            }

            // VSMから値を取得
            int value = 0;
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameBreath(type), out value))
            {
                return false;
            }

            // 違っていたらVSMにSetする
            if (value != parameter)
            {
                using (Transaction tran = new Transaction(styleVM.Sequence, true))
                {
                    // The set result is stored on the transaction. The early return below still
                    // disposes it, because it sits inside the using block.
                    tran.Result = midiEffect.SetParameterInt(midiEffect.GetParameterNameBreath(type), parameter);
                    if (!tran.Result)
                    {
                        return false;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Writes IsBypassed in a transaction only when it differs, then mirrors it to the check
        /// box. That check box update re-raises its Checked or Unchecked handler, which calls back
        /// here with the same value and stops at the compare, so there is no loop.
        /// </summary>
        private bool SetBypass(bool isBypassed)
        {
            var styleVM = (this.DataContext as StyleViewModel);
            var midiEffect = styleVM?.GetEffectManagerInActivePart()?.GetMidiEffectByType(VSMMidiEffectType.Breath);
            if (midiEffect == null)
            {
                return false;
            }

            // 違っていたらVSMにSetする
            if (midiEffect.IsBypassed != isBypassed)
            {
                using (new Transaction(styleVM.Sequence, true))
                {
                    midiEffect.IsBypassed = isBypassed;
                }

                xCheckBox.IsChecked = !isBypassed;
            }
            return true;
        }

        // VSMから受け取るブレスバイパスボタンの変更通知
        private void OnBreathBypassDidChanged(bool isBypass)
        {
            // VSMのイベントの上がってくるスレッドはGUIスレッドなので
            // `this.Dispatcher.Invoke` はしなくても大丈夫
            SetBypass(isBypass);
        }

        #endregion
    }
}
