using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Shown while the engine writes mixdown files. The engine reports through
    /// CallbackMixdownProgress and CallbackMixdownCompletion (VEC.VECMixdownProgress and
    /// VEC.VECMixdownCompletion); the dialog closes after the given number of files have
    /// answered, failed or not.
    /// </summary>
    public partial class AudioMixdownProgressDlg : DialogBase
    {
        private readonly int _fileCount;
        private int _completedCount;

        /// <summary>
        /// Progress of the current file, 0 to 1. The bar moves only while this is set.
        /// </summary>
        public Action<float> MixdownProgress { get; set; }

        /// <summary>
        /// Called once per finished file with its success.
        /// </summary>
        public Action<bool> MixdownCompletion { get; set; }

        public bool Iscompleted { get; private set; }

        public AudioMixdownProgressDlg(int fileCount)
        {
            InitializeComponent();
            Icon = new BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico", UriKind.Absolute));
            _fileCount = fileCount;
        }

        public void CallbackMixdownProgress(IntPtr ptr, float progress)
        {
            // The engine may call from its own thread.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (MixdownProgress == null)
                {
                    return;
                }
                MixdownProgress(progress);
                xProgressBar.Value = (_completedCount + progress) / _fileCount;
            }));
        }

        public void CallbackMixdownCompletion(IntPtr ptr, int success)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                bool isSuccess = success != 0;
                _completedCount++;
                if (_fileCount <= _completedCount)
                {
                    Iscompleted = true;
                }
                // The completion handler may start the next file, or close this dialog by
                // ForceClose.
                MixdownCompletion?.Invoke(isSuccess);
                if (Iscompleted && IsVisible)
                {
                    DialogResult = isSuccess;
                }
            }));
        }

        /// <summary>
        /// The engine goes on writing until the last completion, so the dialog stays open until
        /// then: its caller drops its callbacks once ShowDialog returns.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!Iscompleted)
            {
                e.Cancel = true;
            }
        }

        public void ForceClose()
        {
            Iscompleted = true;
            if (IsVisible)
            {
                DialogResult = false;
            }
        }
    }
}
