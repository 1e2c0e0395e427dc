using System.Collections.Generic;
using System.IO;
using System.Windows;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Finds the audio parts of a loaded sequence whose wave file is missing and tells the user.
    /// </summary>
    public class AudioPartHelper
    {
        private readonly List<string> _notFoundFiles = new List<string>();

        /// <summary>
        /// The list holds only the result of the last check.
        /// </summary>
        public void Check(WIVSMSequence sequence)
        {
            // Cleared first, so a null sequence leaves no names from an earlier check.
            _notFoundFiles.Clear();
            if (sequence == null)
            {
                return;
            }
            foreach (WIVSMAudioPart part in sequence.AudioParts)
            {
                string path = part.GetWaveFilePath();
                // An empty path counts as missing; File.Exists is also false for a path that
                // cannot be accessed.
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    string name = part.GetOriginalWaveFileName();
                    // The original file name is shown when there is one, otherwise the path.
                    _notFoundFiles.Add(string.IsNullOrEmpty(name) ? path : name);
                }
            }
        }

        public void ShowMessage(Window owner, MainViewModel vm)
        {
            // Shows nothing when the last check found no missing files.
            if (_notFoundFiles.Count == 0)
            {
                return;
            }
            // The message is followed by a blank line, then one file per line.
            string message = Resources.NotFoundAudioFilesDlg_Msg + "\n\n" + string.Join("\n", _notFoundFiles);
            MessageBox.Show(owner, message, Resources.NotFoundAudioFilesDlg_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
