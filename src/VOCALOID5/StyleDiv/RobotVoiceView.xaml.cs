/*
 * Shows and edits the RobotVoice MIDI effect of the active part: mode buttons choose the Hard,
 * Normal or Soft mode and a check box toggles the effect's bypass. InitializeView caches the
 * effect's "Mode" value and checks the button at that index; every later access goes through that
 * cached value and its Parent effect. Checking a button calls ChangeMode, which writes the mode,
 * the matching Lua script path from App.LuaManager and the BeforeRendering timing in one
 * Transaction on the sequence. Programmatic checks also reach ChangeMode but stop there, because
 * the mode is unchanged.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    /// <summary>
    /// ロボットボイスのビューを表すオブジェクトの定義。
    /// </summary>
    public partial class RobotVoiceView : UserControl
    {
        #region 依存関係プロパティ

        /// <summary>
        /// Defaults to false; changes are routed to IsBypassCheckedPropertyChanged on the owning
        /// view.
        /// </summary>
        public static readonly DependencyProperty IsBypassCheckedProperty = DependencyProperty.Register(
            nameof(IsBypassChecked),
            typeof(bool),
            typeof(RobotVoiceView),
            new PropertyMetadata(
                false,
                (d, e) => (d as RobotVoiceView).IsBypassCheckedPropertyChanged(e)
            )
        );

        /// <summary>
        /// Registered without metadata, so it starts false; InitializeView sets it according to
        /// whether an active part exists.
        /// </summary>
        public static readonly DependencyProperty IsEnabledUIProperty = DependencyProperty.Register(
            nameof(IsEnabledUI),
            typeof(bool),
            typeof(RobotVoiceView)
        );

        public bool IsBypassChecked
        {
            get => (bool)GetValue(IsBypassCheckedProperty);
            set => SetValue(IsBypassCheckedProperty, value);
        }

        public bool IsEnabledUI
        {
            get => (bool)GetValue(IsEnabledUIProperty);
            set => SetValue(IsEnabledUIProperty, value);
        }

        #endregion 依存関係プロパティ

        #region メンバ変数

        /// <summary>
        /// モード変更用のエフェクト値オブジェクト。
        /// </summary>
        private WIVSMEffectValue _modeEffectValue = null;

        /// <summary>
        /// モード変更用のボタング群。
        /// </summary>
        private PushRadioButton[] _modeButtons = null;

        #endregion メンバ変数

        /// <summary>
        /// 生成処理。
        /// </summary>
        public RobotVoiceView()
        {
            InitializeComponent();

            // Buttons are kept in the order they appear in ModeButtonsGroup, and the mode's raw
            // integer is used directly as an index, so that order must match the
            // VSMRobotVoiceModeType values.
            _modeButtons = ModeButtonsGroup.Children.OfType<PushRadioButton>().ToArray();
        }

        /// <summary>
        /// ビューを初期化する。
        /// </summary>
        public void InitializeView()
        {
            /* エフェクト値オブジェクトを初期化 */
            _modeEffectValue = null;

            /* アクティブパートを取得 */
            var activePart = (DataContext as StyleViewModel)?.ActivePart;

            // With an active part but no effect or Mode value, the UI stays enabled while
            // ChangeMode and the bypass handler do nothing, since _modeEffectValue remains null.
            IsEnabledUI = (activePart != null);

            if (activePart != null)
            {
                /* エフェクトオブジェクトを取得 */
                var midiEffect = activePart.EffectManager?.GetMidiEffectByType(VSMMidiEffectType.RobotVoice);
                if (midiEffect == null)
                {
                    return;
                }

                /* モードパラメータのエフェクト値オブジェクトを取得 */
                _modeEffectValue = midiEffect.GetValueByName("Mode");
                if (_modeEffectValue == null)
                {
                    return;
                }

                /* UIにバイパス状態を反映 */
                IsBypassChecked = (!midiEffect.IsBypassed);

                /* UIにパラメータを反映 */
                _modeButtons[_modeEffectValue.RawInt].IsChecked = true;
            }
        }

        /// <summary>
        /// モードボタンの選択状態を更新する。
        /// </summary>
        public bool UpdateView()
        {
            if (_modeEffectValue == null)
            {
                return false;
            }

            /* UIにパラメータを反映 */
            if (_modeButtons[_modeEffectValue.RawInt].IsChecked != true)
            {
                // Checking only an unchecked button avoids a redundant Checked event; any event
                // that is raised reaches ChangeMode, which returns because the value already
                // matches.
                _modeButtons[_modeEffectValue.RawInt].IsChecked = true;
            }

            return true;
        }

        /// <summary>
        /// ハードボタンのチェックが有効になった時のイベント。
        /// </summary>
        private void OnCheckedModeButtonHard(object sender, RoutedEventArgs e)
        {
            ChangeMode(VSMRobotVoiceModeType.Hard);
        }

        /// <summary>
        /// ノーマルボタンのチェックが有効になった時のイベント。
        /// </summary>
        private void OnCheckedModeButtonNormal(object sender, RoutedEventArgs e)
        {
            ChangeMode(VSMRobotVoiceModeType.Normal);
        }

        /// <summary>
        /// ソフトボタンのチェックが有効になった時のイベント。
        /// </summary>
        private void OnCheckedModeButtonSoft(object sender, RoutedEventArgs e)
        {
            ChangeMode(VSMRobotVoiceModeType.Soft);
        }

        /// <summary>
        /// ロボットボイスモードを変更する。
        /// </summary>
        private void ChangeMode(VSMRobotVoiceModeType mode)
        {
            if (_modeEffectValue == null)
            {
                return;
            }

            /* パラメータに変更がなければ何もしない */
            if (_modeEffectValue.RawInt == (int)mode)
            {
                return;
            }

            /* シーケンスを取得 */
            var sequence = (DataContext as StyleViewModel)?.Sequence;
            if (sequence == null)
            {
                return;
            }

            /* モードに対応したスクリプトのパスを取得 */
            var scriptPath = App.LuaManager?.GetRobotVoiceScriptPath(mode);
            // A missing script for the mode cancels the whole change, including the mode value.
            if (string.IsNullOrEmpty(scriptPath))
            {
                return;
            }

            /* MIDIエフェクトを取得 */
            var midiEffect = _modeEffectValue.Parent as WIVSMMidiEffect;
            // The parent must be a WIVSMMidiEffect, because the script path and timing are set on
            // it.
            if (midiEffect == null)
            {
                return;
            }

            // Mode, script path and timing are set together inside one transaction on the
            // sequence.
            using (var transaction = new Transaction(sequence, true))
            {
                /* VSMへのパラメータ設定 */
                _modeEffectValue.RawInt = (int)mode;

                midiEffect.ScriptFilePath = scriptPath;

                midiEffect.Timing = VSMMidiEffectTiming.BeforeRendering;
            }
        }

        /// <summary>
        /// 依存関係プロパティの変更の通知を受ける。(バイパス状態が変更された時のイベント)
        /// </summary>
        private void IsBypassCheckedPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            /* シーケンスを取得 */
            var sequence = (DataContext as StyleViewModel)?.Sequence;
            if (sequence == null)
            {
                return;
            }

            // Reaches the effect through the cached value, so before a successful InitializeView
            // the check box changes nothing.
            var midiEffect = _modeEffectValue?.Parent;
            if (midiEffect == null)
            {
                return;
            }

            // Checked means active, so the new bypass flag is the inverse; equal values return
            // early, which keeps InitializeView's copy of the state from being written back.
            bool parameterValue = !((bool)args.NewValue);
            if (midiEffect.IsBypassed == parameterValue)
            {
                return;
            }

            using (var transaction = new Transaction(sequence, true))
            {
                /* エフェクト自体をバイパス状態変更 */
                midiEffect.IsBypassed = parameterValue;
            }
        }
    }
}
