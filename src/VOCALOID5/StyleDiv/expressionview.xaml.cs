/*
 * Hosts the five expression sub-views (singing skill, voice color, robot voice, default lyric,
 * breath) and passes calls on to them. InitializeView shows or hides all five together and
 * initializes each one. UpdateView takes a changed VSM effect value and hands it to the one
 * sub-view whose effect ID matches, after checking that the effect belongs to the StyleViewModel's
 * active part. UpdateSingerToMidiEffects refreshes only the default lyric view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    /// <summary>
    /// ExpressionView.xaml の相互作用ロジック
    /// </summary>
    public partial class ExpressionView : UserControl
    {
        public ExpressionView()
        {
            InitializeComponent();
            
        }
        #region Public method
        /// <summary>
        /// 表情タブの初期化を行う
        /// </summary>
        /// <param name="hasActivePart">パートが存在する場合:true</param>
        public bool InitializeView(bool hasActivePart)
        {
            // 表情の可視状態を設定。

            SetExpressionVisibility(hasActivePart);
            // Visibility is set before the sub-views initialize. RobotVoice and DefaultLyric take
            // no part flag. Sub-view results are not checked, so this method always returns true.
            SingingSkill.InitializeView(hasActivePart);
            VoiceColor.InitializeView(hasActivePart);
            RobotVoice.InitializeView();
            DefaultLyric.InitializeView();
            Breath.InitializeView(hasActivePart);
            return true;
        }

        /// <summary>
        /// VSMの値とPlugInへのUIとの同期を図る。
        /// </summary>
        public bool UpdateView(WIVSMMidiEffect midiEffect, WIVSMEffectValue effectValue)
        {
            // Returns false for null input, a missing manager, an empty ID or an ID matching none
            // of the five effects. It returns true without touching any view when the change
            // belongs to something other than the active MIDI part.
            if (null == midiEffect || null == effectValue)
            {
                return false;
            }

            WIVSMEffectManager effectManager = midiEffect.Parent;

            if (null == effectManager)
            {
                return false;
            }

            object parentObj = effectManager.Parent;

            // Uses an exact type comparison, so a null parent or one of any other type counts as
            // not a part and is ignored with true.
            if (typeof(Ralleria.VOCALOID.VSM.WIVSMMidiPart) != parentObj?.GetType())
            {
                // 現状コレクションなのでこの方法でビューとの整合性をとる。
                return true;
            }

            // Viewとの整合性をとる
            StyleViewModel styleVM = DataContext as StyleViewModel;
            WIVSMMidiPart midiPart = styleVM?.ActivePart;

            // The comparison with the active part filters out edits to other parts, whose values
            // this tab does not show.
            if (null == midiPart || !midiPart.Equals(parentObj))
            {
                return true;
            }

            // 表現プラグインイン更新
            string id = midiEffect.Id;

            // Each branch asks the manager for the ID of one effect type and compares it with this
            // effect's ID. The first match decides which sub-view is updated.
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            else if (id == effectManager.GetMidiEffectID(VSMMidiEffectType.SingingSkill))
            {
                if (!SingingSkill.UpdateView(effectManager, midiEffect, effectValue))
                {
                    return false;
                }
            }
            else if (id == effectManager.GetMidiEffectID(VSMMidiEffectType.VoiceColor))
            {
                if (!VoiceColor.UpdateView(effectManager, midiEffect, effectValue))
                {
                    return false;
                }
            }
            else if (id == effectManager.GetMidiEffectID(VSMMidiEffectType.RobotVoice))
            {
                // RobotVoice.UpdateView takes no arguments, so it is not told which value changed.
                if (!RobotVoice.UpdateView())
                {
                    return false;
                }
            }
            else if (id == effectManager.GetMidiEffectID(VSMMidiEffectType.DefaultLyric))
            {
                if (!DefaultLyric.UpdateView(effectManager, midiEffect, effectValue))
                {
                    return false;
                }
            }
            else if (id == effectManager.GetMidiEffectID(VSMMidiEffectType.Breath))
            {
                if (!Breath.Update(effectManager, midiEffect, effectValue))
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

        /// <summary>
        /// Called on a singer change. Of the five sub-views, only the default lyric view is
        /// refreshed here.
        /// </summary>
        public bool UpdateSingerToMidiEffects()
        {
            // 歌手切り替わりの際に、表情に対して行う処理。内部状態の変更は行わず、あくまでVSMとの同期のみを行う。

            // ノーマル発声デフォルト歌詞の切り替えを行う
            if (!DefaultLyric.UpdateSingerDisplayByUpdateSinger())
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Private method

        /// <summary>
        /// 表情の可視状態を設定する
        /// </summary>
        /// <param name="isVisible">可視状態</param>
        private void SetExpressionVisibility(bool isVisible)
        {
            // Hidden rather than Collapsed, so the sub-views keep their layout space while no part
            // exists.
            if (!isVisible)
            {
                SingingSkill.Visibility = Visibility.Hidden;
                VoiceColor.Visibility = Visibility.Hidden;
                RobotVoice.Visibility = Visibility.Hidden;
                DefaultLyric.Visibility = Visibility.Hidden;
                Breath.Visibility = Visibility.Hidden;
            }
            else
            {
                SingingSkill.Visibility = Visibility.Visible;
                VoiceColor.Visibility = Visibility.Visible;
                RobotVoice.Visibility = Visibility.Visible;
                DefaultLyric.Visibility = Visibility.Visible;
                Breath.Visibility = Visibility.Visible;
            }
        }

        #endregion
    }
}
