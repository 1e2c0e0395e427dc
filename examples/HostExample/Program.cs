using System;
using System.Windows;
using System.Windows.Threading;
using Ralleria.VOCALOID.VOCALOID5.VST;

namespace HostExample
{
    /// <summary>
    /// Does the plug-in host's part: starts the editor, shows it, runs the dispatcher until the
    /// editor's window is closed (closing only hides it), then ends the editor.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            var player = new VocAudioPlayer();
            // No host callbacks: the function pointers stay zero.
            var context = new VocVstiContext();
            int state = 0;
            player.Initialize(context, ref state);
            if (state != 0)
            {
                player.Terminate();
                return state;
            }
            player.ShowMainWindow();

            var frame = new DispatcherFrame();
            Application.Current.MainWindow.IsVisibleChanged += (s, e) =>
            {
                if (!(bool)e.NewValue)
                {
                    frame.Continue = false;
                }
            };
            Dispatcher.PushFrame(frame);

            player.Terminate();
            return 0;
        }
    }
}
