using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.VST
{
    /// <summary>
    /// The class the plug-in host creates through COM: it starts the editor, passes the host's
    /// notifications on, and keeps the document in the host's saved state.
    /// </summary>
    [ComVisible(true)]
    [Guid("1331EBF4-1AAB-4F5C-8655-5E84A8480F5B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class VocAudioPlayer : IVocAudioPlayer
    {
        private const uint WM_KEYDOWN = 0x0100;
        private const uint WM_KEYUP = 0x0101;
        private const int VK_SPACE = 0x20;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private VocVstiContext _context;
        private FuncRequestSampleRate _requestSampleRate;
        private FuncSetDirty _setDirty;
        /// <summary>
        /// The host's window, given by NotifyParent.
        /// </summary>
        private IntPtr _parent;
        /// <summary>
        /// Set once this player holds the App, so Terminate of a refused second start leaves the
        /// running editor alone.
        /// </summary>
        private App _app;
        private MainWindow _mainWindow;
        /// <summary>
        /// The document as written by WriteStatePrepare, until WriteState copies it out.
        /// </summary>
        private byte[] _state;

        #region IVocAudioPlayer
        public void Initialize(VocVstiContext context, ref int state)
        {
            _context = context;
            if (context.RequestSampleRate != IntPtr.Zero)
            {
                _requestSampleRate = Marshal.GetDelegateForFunctionPointer<FuncRequestSampleRate>(context.RequestSampleRate);
            }
            if (context.SetDirty != IntPtr.Zero)
            {
                _setDirty = Marshal.GetDelegateForFunctionPointer<FuncSetDirty>(context.SetDirty);
            }

            var app = App.CreateAndLoadResource(this);
            var splash = new SplashWindow();
            splash.Show();
            App.DoEvents();
            bool started = Start(app, splash);
            splash.Close();
            if (!started)
            {
                state = (int)App.ExitCode.Failure;
                return;
            }
            state = (int)App.ExitCode.Success;
            _mainWindow.Show();
        }

        public void Terminate()
        {
            if (_app == null)
            {
                return;
            }
            _mainWindow?.GenuinClose();
            _mainWindow = null;
            _app.TerminateVST();
            _app.IsLaunching = false;
            _app.Unlock();
            _app = null;
        }

        public void ShowMainWindow()
        {
            if (_mainWindow == null)
            {
                return;
            }
            _mainWindow.Show();
            _mainWindow.Activate();
        }

        public void DestroyMainWindow()
        {
            _mainWindow?.Hide();
        }

        public void NotifyProcessActive(Int16 enabled)
        {
        }

        public void NotifyProcessInfo(VocVstiProcessInfo info)
        {
            if (App.AudioEngine != null)
            {
                App.AudioEngine.IsPlaying = info.Playing != 0;
            }
        }

        public void NotifyEventInfo(VocVstiEventInfo info)
        {
            App.AudioEngine?.ReceiveEventInfo?.Invoke(info);
        }

        public void NotifyHostInfo(VocVstiHostInfo info)
        {
        }

        public void PostProcess()
        {
        }

        public void VRWPDidSetSampleRate(int sampleRate)
        {
            App.AudioEngine?.NTReWireSampleRateDidChange(IntPtr.Zero, (uint)sampleRate);
        }

        public void VRWPDidSetCurrentPosition(Int32 tick, UInt32 tempo, UInt32 playMode)
        {
            App.AudioEngine?.NTReWireCurrentPositionDidChange(IntPtr.Zero, tick, tempo);
        }

        public void VRWPDidPlayback(Int16 startStop)
        {
            if (App.AudioEngine != null)
            {
                App.AudioEngine.IsPlaying = startStop != 0;
            }
            // Recording from a MIDI keyboard follows the host's transport.
            Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
            {
                var vm = (Application.Current.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorDiv.TrackEditorViewModel;
                if (startStop != 0) vm?.StartRealtimeRecorder();
                else vm?.ClearRealtimeRecorder();
            }));
        }

        public void VRWPDidChangedLoopEnabled(Int16 enabled, Int32 startTick, Int32 endTick)
        {
            var engine = App.AudioEngine;
            if (engine == null)
            {
                return;
            }
            // The host's ticks are engine units, as the engine's own position callback gets them.
            double begin = engine.TickToTime(IntPtr.Zero, startTick);
            engine.NTReWireLoopDidChange(IntPtr.Zero, enabled, new Ralleria.VOCALOID.AudioEngine.VEC.VETimeRange { pos = begin, len = engine.TickToTime(IntPtr.Zero, endTick) - begin });
        }

        public Int16 VRWPRenderWaveData(IntPtr data, Int32 dataSize)
        {
            return 0;
        }

        /// <summary>
        /// The bytes are a project file. Before the main window has rendered, it opens this file
        /// in place of a new document; afterwards it is opened at once. An empty state (written
        /// without a sequence) opens nothing.
        /// </summary>
        public Int32 ReadState(IntPtr buffer, Int32 numBytes)
        {
            if (numBytes == 0)
            {
                return 0;
            }
            var data = new byte[numBytes];
            Marshal.Copy(buffer, data, 0, numBytes);
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".vpr");
            File.WriteAllBytes(path, data);
            if (App.ContentRenderDone)
            {
                Application.Current.Dispatcher.Invoke(() => DocumentController.LoadDocument(path, true));
            }
            else
            {
                App.Document.Path = path;
                App.Document.IsVSTTemporary = true;
            }
            return numBytes;
        }

        public Int32 WriteStatePrepare(ref Int32 bufSize)
        {
            _state = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                var sequence = App.Shared()?.Sequence;
                if (sequence != null)
                {
                    string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    Directory.CreateDirectory(dir);
                    try
                    {
                        string title = string.IsNullOrEmpty(sequence.Title) ? Resources.File_DefaultName : sequence.Title;
                        if (VocSequence.SaveSequenceFile(sequence, dir, title))
                        {
                            _state = File.ReadAllBytes(Directory.GetFiles(dir, "*.vpr")[0]);
                        }
                    }
                    finally
                    {
                        Directory.Delete(dir, true);
                    }
                }
            });
            bufSize = _state?.Length ?? 0;
            return bufSize;
        }

        public Int32 WriteState(IntPtr buffer, Int32 bufSize, ref Int32 numBytes)
        {
            numBytes = 0;
            if (_state == null || bufSize < _state.Length)
            {
                return 0;
            }
            Marshal.Copy(_state, 0, buffer, _state.Length);
            numBytes = _state.Length;
            _state = null;
            return numBytes;
        }

        public void NotifyParent(IntPtr ptr)
        {
            _parent = ptr;
        }

        public Int32 SetupProcessing()
        {
            return 0;
        }

        public Int32 SetActive(Int16 state)
        {
            return 0;
        }

        public void GetRenderProgress(ref Int32 done)
        {
            App.AudioEngine?.GetRenderProgress(ref done);
        }
        #endregion

        /// <summary>
        /// The host owns the transport: play and stop are the host's Space key.
        /// </summary>
        public void SendKeyDownToHost()
        {
            if (_parent == IntPtr.Zero)
            {
                return;
            }
            PostMessage(_parent, WM_KEYDOWN, (IntPtr)VK_SPACE, IntPtr.Zero);
            PostMessage(_parent, WM_KEYUP, (IntPtr)VK_SPACE, IntPtr.Zero);
        }

        public void RequestSampleRate()
        {
            _requestSampleRate?.Invoke(_context.Ptr);
        }

        public void SetDirty()
        {
            _setDirty?.Invoke(_context.Ptr);
        }

        /// <summary>
        /// A second editor in the same host, or in another process, is refused. Any other failure
        /// has already been shown to the user by the step that failed.
        /// </summary>
        private bool Start(App app, SplashWindow splash)
        {
            if (app.IsLaunching || !app.TryLock())
            {
                MessageBox.Show(splash, Resources.MsgBox_DoubleStart_Error, Resources.MsgBox_DoubleStart_Title_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            _app = app;
            if (app.InitializeModule(splash) != App.ModuleResult.Success)
            {
                return false;
            }
            if (app.InitEngine(splash) != 0)
            {
                MessageBoxDeliverer.GeneralError(splash, Resources.MsgBox_AudioEngineInitialization_Error);
                return false;
            }
            _mainWindow = new MainWindow();
            app.MainWindow = _mainWindow;
            app.IsLaunching = true;
            return true;
        }
    }
}
