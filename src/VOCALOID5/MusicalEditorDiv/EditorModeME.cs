using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// The piano roll's edit tool. Shift and Alt switch to the pencil or emotion tool for as long
    /// as they are held; the switch happens only while no mouse operation is under way, and the
    /// release returns to the tool chosen before.
    /// </summary>
    public class EditorModeME : DependencyObject
    {
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode), typeof(EditModeME), typeof(EditorModeME), new PropertyMetadata(EditModeME.Arrow));

        private EditModeME? _modeBeforeTemporaryPencil;
        private EditModeME? _modeBeforeTemporaryEmotion;

        public EditModeME Mode
        {
            get => (EditModeME)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        /// <summary>
        /// True while the behaviors are idle, so a tool switch does not cut into a drag.
        /// </summary>
        public bool IsIdleMouseOperation { get; set; } = true;

        public bool RequestSetTemporaryPencilTool()
        {
            return SetTemporary(EditModeME.Pencil, ref _modeBeforeTemporaryPencil);
        }

        public bool RequestReleaseTemporaryPencilTool()
        {
            return Release(ref _modeBeforeTemporaryPencil);
        }

        public bool RequestSetTemporaryEmotionTool()
        {
            return SetTemporary(EditModeME.Emotion, ref _modeBeforeTemporaryEmotion);
        }

        public bool RequestReleaseTemporaryEmotionTool()
        {
            return Release(ref _modeBeforeTemporaryEmotion);
        }

        /// <summary>
        /// Forgets the temporary tools and returns to the tool chosen before the first of them.
        /// </summary>
        public void ClearTemporarySettings()
        {
            EditModeME? original = _modeBeforeTemporaryPencil ?? _modeBeforeTemporaryEmotion;
            // With both held, the tool saved by the later switch is the earlier temporary tool.
            if (_modeBeforeTemporaryPencil == EditModeME.Emotion && _modeBeforeTemporaryEmotion.HasValue)
            {
                original = _modeBeforeTemporaryEmotion;
            }
            _modeBeforeTemporaryPencil = null;
            _modeBeforeTemporaryEmotion = null;
            if (original.HasValue)
            {
                Mode = original.Value;
            }
        }

        private bool SetTemporary(EditModeME mode, ref EditModeME? saved)
        {
            if (saved.HasValue || !IsIdleMouseOperation || Mode == mode)
            {
                return false;
            }
            saved = Mode;
            Mode = mode;
            return true;
        }

        private bool Release(ref EditModeME? saved)
        {
            if (!saved.HasValue || !IsIdleMouseOperation)
            {
                return false;
            }
            Mode = saved.Value;
            saved = null;
            return true;
        }
    }
}
