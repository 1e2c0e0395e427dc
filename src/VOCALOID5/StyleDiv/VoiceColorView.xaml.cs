/*
 * Binds six sliders and a check box to the VoiceColor MIDI effect of the active part, reached
 * through a StyleViewModel DataContext. InitializeView enables or disables the sliders. When
 * enabled, it copies the effect's bypass flag and its six integer parameters into the controls.
 * UpdateView rewrites all six sliders when a changed effect value names one of them. User edits
 * flow the other way: a slider writes its value, and the check box writes the inverse of its state
 * as bypass. Each write happens inside a Transaction on the view model's Sequence, and only when
 * the stored value differs. A write that cannot reach the effect, or that fails, ends in an
 * ApplicationException from the event handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    /// <summary>
    /// VoiceColorView.xaml の相互作用ロジック
    /// </summary>
    public partial class VoiceColorView : UserControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VoiceColorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// VSMの初期化に応じてビューを初期化する
        /// </summary>
        /// <param name="exist"></param>
        public void InitializeView(
            bool exist)
        {
            // コントローラの入力を禁止/許可
            if (!SetPartsEnable(exist))
            {
                return;
            }
            // VSMが初期化の場合
            if (exist)
            {
                // VSMから設定値を取得
                var midiEffect = (this.DataContext as StyleViewModel)?.GetEffectManagerInActivePart()
                    ?.GetMidiEffectByType(VSMMidiEffectType.VoiceColor);
                // With exist false, the sliders are only disabled and keep their last values. When
                // no StyleViewModel, effect manager or VoiceColor effect is reachable, the
                // controls are left as they are. If the bypass step fails, the sliders are not
                // rewritten.
                if (midiEffect == null)
                {
                    return;
                }
                // チェックボックス
                if (!SetToUIBypass(midiEffect))
                {
                    return;
                }
                // UI設定
                SetToUIColors(midiEffect);
            }
        }

        /// <summary>
        /// エフェクトが変化した時の情報更新前にビューを更新する
        /// </summary>
        /// <param name="effectManager"></param>
        /// <param name="midiEffect"></param>
        /// <param name="effectValue"></param>
        /// <returns></returns>
        public bool UpdateView(
            WIVSMEffectManager effectManager,
            WIVSMMidiEffect midiEffect,
            WIVSMEffectValue effectValue)
        {
            // 引数チェック
            if (effectManager == null || midiEffect == null || effectValue == null)
            {
                // A false return means the change was not shown. That covers a missing argument,
                // an empty effect Id, an effect that is not VoiceColor, or a value for a parameter
                // outside the six.
                return false;
            }
            // エフェクトの個別IDが無効な場合
            if (string.IsNullOrEmpty(midiEffect.Id))
            {
                return false;
            }
            // エフェクトの種類が思ったものと違う場合
            if (midiEffect.Id != effectManager.GetMidiEffectID(VSMMidiEffectType.VoiceColor))
            {
                // The effect is recognized by comparing its Id with the Id the manager reports for
                // VoiceColor.
                return false;
            }
            // エフェクトの情報(個別部分)のパラメータの名前が無い場合
            string name = effectValue.Name;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // パラメータが全て表示に影響するため、以下の判定無し
            if (name == midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Exciter)
             || name == midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Growl)
             || name == midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Breathiness)
             || name == midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Air)
             || name == midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Mouth)
             || name == midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Character))
            {
                // A change to any one of the six parameters rereads all six, because SetToUIColors
                // has no per-parameter path. For example, a Growl change also rewrites the Exciter
                // slider with its stored value.
                if (!SetToUIColors(midiEffect))
                {
                    return false;
                }
            }
            // 対象外のパラメータの場合
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// xCheckBoxのCheckedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCheckedxCheckBox(
            object sender,
            RoutedEventArgs e)
        {
            // VSMへ有効に設定
            if (!SetBypass(false))
            {
                // Checked means the effect is active, so bypass is set to false. A missing effect
                // or a failed write surfaces as an exception from the event.
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// xCheckBoxのUncheckedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUncheckedxCheckBox(
            object sender,
            RoutedEventArgs e)
        {
            // VSMへ無効に設定
            if (!SetBypass(true))
            {
                // Unchecked is the reverse: bypass is set to true, with the same failure rule.
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// sliderExciterのValueChangedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnValueChangedSliderExciter(
            object sender,
            RoutedEventArgs e)
        {
            // The int cast truncates the slider's double toward zero before it is compared and
            // stored; for example, 12.7 becomes 12. The other five slider handlers follow this
            // same path with their own parameter type.
            var parameter = (int)ExciterSlider.Value;
            if (!SetParameterInt(VSMVoiceColorParameterType.Exciter, parameter))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// sliderGrowlのValueChangedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnValueChangedSliderGrowl(
            object sender,
            RoutedEventArgs e)
        {
            var parameter = (int)GrowlSlider.Value;
            if (!SetParameterInt(VSMVoiceColorParameterType.Growl, parameter))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// sliderBreathinessのValueChangedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnValueChangedSliderBreathiness(
            object sender,
            RoutedEventArgs e)
        {
            var parameter = (int)BreathinessSlider.Value;
            if (!SetParameterInt(VSMVoiceColorParameterType.Breathiness, parameter))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// sliderAirのValueChangedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnValueChangedSliderAir(
            object sender,
            RoutedEventArgs e)
        {
            var parameter = (int)AirSlider.Value;
            if (!SetParameterInt(VSMVoiceColorParameterType.Air, parameter))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// sliderMouthのValueChangedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnValueChangedSliderMouth(
            object sender,
            RoutedEventArgs e)
        {
            var parameter = (int)MouthSlider.Value;
            if (!SetParameterInt(VSMVoiceColorParameterType.Mouth, parameter))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// sliderCharacterのValueChangedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnValueChangedSliderCharacter(
            object sender,
            RoutedEventArgs e)
        {
            var parameter = (int)CharacterSlider.Value;
            if (!SetParameterInt(VSMVoiceColorParameterType.Character, parameter))
            {
                throw new ApplicationException("VSMへのパラメータ設定に失敗");
            }
        }

        /// <summary>
        /// コントローラを操作可能にするかどうかを設定する
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        private bool SetPartsEnable(
            bool enable)
        {
            // 入出力用
            ExciterSlider.IsEnabled = enable;
            GrowlSlider.IsEnabled = enable;
            BreathinessSlider.IsEnabled = enable;
            AirSlider.IsEnabled = enable;
            MouthSlider.IsEnabled = enable;
            CharacterSlider.IsEnabled = enable;
            // The result is true in every case, so InitializeView never stops on it. xCheckBox is
            // not among the controls switched.
            return true;
        }

        /// <summary>
        /// UIにBypass設定を書き込む
        /// </summary>
        /// <param name="midiEffect"></param>
        /// <returns></returns>
        private bool SetToUIBypass(
            WIVSMMidiEffect midiEffect)
        {
            if (midiEffect == null)
            {
                return false;
            }
            // The box shows the effect as active, which is the inverse of IsBypassed. A change of
            // IsChecked raises Checked or Unchecked, and that calls SetBypass with the flag the
            // effect already has, so no Transaction is opened.
            xCheckBox.IsChecked = !midiEffect.IsBypassed;
            return true;
        }

        /// <summary>
        /// UIに全パラメータを書き込む
        /// </summary>
        /// <param name="midiEffect"></param>
        /// <returns></returns>
        private bool SetToUIColors(
            WIVSMMidiEffect midiEffect)
        {
            if (midiEffect == null)
            {
                return false;
            }
            // Parameters are read in a fixed order, and each slider is set right after its read.
            // If one read fails, the method stops: earlier sliders are updated and later ones are
            // not. A changed Value raises the slider's handler, which finds the stored value equal
            // and writes nothing. If the slider's Minimum or Maximum coerces the number, the
            // handler instead sees a different value and writes that back.
            int numVal = 0;
            // 入力機能
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Exciter), out numVal))
            {
                return false;
            }
            ExciterSlider.Value = numVal;
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Growl), out numVal))
            {
                return false;
            }
            GrowlSlider.Value = numVal;
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Breathiness), out numVal))
            {
                return false;
            }
            BreathinessSlider.Value = numVal;
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Air), out numVal))
            {
                return false;
            }
            AirSlider.Value = numVal;
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Mouth), out numVal))
            {
                return false;
            }
            MouthSlider.Value = numVal;
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameVoiceColor(VSMVoiceColorParameterType.Character), out numVal))
            {
                return false;
            }
            CharacterSlider.Value = numVal;
            return true;
        }

        /// <summary>
        /// VSMにIntのパラメータを設定する
        /// </summary>
        /// <param name="type"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool SetParameterInt(
            VSMVoiceColorParameterType type,
            int parameter)
        {
            // The effect is looked up again on every call through the current DataContext, so the
            // write goes to whichever part is active at the time of the edit.
            var sv = this.DataContext as StyleViewModel;
            var effectManager = sv?.GetEffectManagerInActivePart();
            var midiEffect = effectManager?.GetMidiEffectByType(VSMMidiEffectType.VoiceColor);
            if (midiEffect == null)
            {
                return false;
            }
            int orgVal = 0;
            // The stored value is read first. When it equals the new one, for example 40 over 40,
            // true is returned without opening a Transaction.
            if (!midiEffect.GetParameterInt(midiEffect.GetParameterNameVoiceColor(type), out orgVal))
            {
                return false;
            }
            if (orgVal != parameter)
            {
                // Undo開始
                using (var t = new Transaction(sv.Sequence, true))
                {
                    // The Transaction is opened on sv.Sequence with true as its second argument,
                    // and its Result is set from the write. The using block disposes it on both
                    // the success and the failure path.
                    t.Result = midiEffect.SetParameterInt(midiEffect.GetParameterNameVoiceColor(type), parameter);
                    if (!t.Result)
                    {
                        return false;
                    }
                }
                // Undo終了
            }
            return true;
        }

        /// <summary>
        /// VSMにStringのパラメータを設定する
        /// </summary>
        /// <param name="type"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool SetParameterStr(
            VSMVoiceColorParameterType type,
            string parameter)
        {
            // Works like SetParameterInt for string parameters, but opens no Transaction. A null
            // stored string counts as failure.
            var effectManager = (this.DataContext as StyleViewModel)?.GetEffectManagerInActivePart();
            var midiEffect = effectManager?.GetMidiEffectByType(VSMMidiEffectType.VoiceColor);
            if (midiEffect == null)
            {
                return false;
            }
            string orgVal = null;
            if (!midiEffect.GetParameterString(midiEffect.GetParameterNameVoiceColor(type), out orgVal))
            {
                return false;
            }
            if (orgVal == null)
            {
                return false;
            }
            // The || short-circuits, so SetParameterString is called only when the new value
            // differs from the stored one.
            return orgVal == parameter || midiEffect.SetParameterString(midiEffect.GetParameterNameVoiceColor(type), parameter);
        }

        /// <summary>
        /// VSMにBypassを設定する
        /// </summary>
        /// <param name="isBypassed"></param>
        /// <returns></returns>
        private bool SetBypass(
            bool isBypassed)
        {
            var sv = this.DataContext as StyleViewModel;
            var effectManager = sv?.GetEffectManagerInActivePart();
            var midiEffect = effectManager?.GetMidiEffectByType(VSMMidiEffectType.VoiceColor);
            if (midiEffect == null)
            {
                return false;
            }

            // Bypass is written only when it changes, inside a Transaction that the using block
            // disposes right after the single assignment.
            if (midiEffect.IsBypassed != isBypassed)
            {
                using (new Transaction(sv.Sequence, true))
                {
                    midiEffect.IsBypassed = isBypassed;
                }
            }
            return true;
        }

        /// <summary>
        /// パートの情報部分からボイスの一覧を取得する
        /// </summary>
        /// <returns></returns>
        private System.Collections.Generic.List<VDM.VoiceBank> GetAllVoiceBanks()
        {
            // The voice list comes from the SingerViewModel behind the main window's xSingerDiv,
            // not from this control's DataContext. A missing link anywhere in that chain yields
            // null.
            var svm = ((System.Windows.Application.Current?.MainWindow as MainWindow)
                ?.xSingerDiv?.DataContext as SingerDiv.SingerViewModel);
            if (svm == null)
            {
                return null;
            }
            return svm.GetAllVoiceList();
        }

        /// <summary>
        /// ボイス名からVDMのIDを取得する
        /// </summary>
        /// <param name="voiceName"></param>
        /// <returns></returns>
        private string GetVoiceBankIDByVoiceName(
            string voiceName)
        {
            if (string.IsNullOrEmpty(voiceName))
            {
                return null;
            }
            var voiceBanks = GetAllVoiceBanks();
            if (voiceBanks == null)
            {
                return null;
            }
            VDM.VoiceBank voiceBank = null;
            // The first bank whose Name equals voiceName supplies the CompID. The scan stops with
            // null at any null bank, or any bank with an empty Name or CompID, met before the
            // match. For example, searching [A, (empty name), B] for B returns null.
            foreach (VDM.VoiceBank vb in voiceBanks)
            {
                if (vb == null)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(vb.Name))
                {
                    return null;
                }
                if (string.IsNullOrEmpty(vb.CompID))
                {
                    return null;
                }
                if (voiceName == vb.Name)
                {
                    voiceBank = vb;
                    break;
                }
            }

            // voiceBank is still null when no name matched, which gives null.
            return voiceBank?.CompID;
        }
    }
}
