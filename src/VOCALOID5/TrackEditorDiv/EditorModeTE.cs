/*
 * Holds the track editor's current tool as a dependency property that starts as Arrow, and manages
 * a temporary pencil tool. A request saves the current mode in _modeBeforeTemporaryPencil and
 * switches to Pencil; a release restores the saved mode. ClearTemporarySettings restores the mode
 * whatever the mouse state.
 */
using System;
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// トラックエディタの編集ツール。Shift を押している間だけ鉛筆ツールに切り替わり、離すと元のツールに戻る。
    /// 切り替えはマウス操作が行われていないときだけ。
    /// </summary>
    public class EditorModeTE : DependencyObject
    {
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode), typeof(EditMode), typeof(EditorModeTE), new PropertyMetadata(EditMode.Arrow));

        private EditMode? _modeBeforeTemporaryPencil;

        public EditMode Mode
        {
            get => (EditMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        public bool IsIdleMouseOperation { get; set; } = true;

        /// <summary>
        /// ツールの切り替え（パラメータは EditMode の名前）
        /// </summary>
        public DelegateCommand SetModeCommand { get; } = new DelegateCommand();

        public EditorModeTE()
        {
            // The parameter's text must be an EditMode member name; Enum.Parse throws on any other
            // text.
            SetModeCommand.Set(parameter => Mode = (EditMode)Enum.Parse(typeof(EditMode), parameter.ToString()));
        }

        public bool RequestSetTemporaryPencilTool()
        {
            // Refused while a temporary pencil is already active, so a second request can't
            // overwrite the saved mode with Pencil; also refused when already in Pencil, where
            // nothing would need restoring.
            if (_modeBeforeTemporaryPencil.HasValue || !IsIdleMouseOperation || Mode == EditMode.Pencil)
            {
                return false;
            }
            _modeBeforeTemporaryPencil = Mode;
            Mode = EditMode.Pencil;
            return true;
        }

        public bool RequestReleaseTemporaryPencilTool()
        {
            if (!_modeBeforeTemporaryPencil.HasValue || !IsIdleMouseOperation)
            {
                return false;
            }
            Mode = _modeBeforeTemporaryPencil.Value;
            // Clearing the saved mode lets the next request be accepted again.
            _modeBeforeTemporaryPencil = null;
            return true;
        }

        public void ClearTemporarySettings()
        {
            if (_modeBeforeTemporaryPencil.HasValue)
            {
                Mode = _modeBeforeTemporaryPencil.Value;
                _modeBeforeTemporaryPencil = null;
            }
        }
    }
}
