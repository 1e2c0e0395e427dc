/*
 * Creates, opens, saves and closes the edited sequence, keeping the App's vocSequence,
 * App.Document and the main view model in step, and keeps a newest-first list of opened and saved
 * files. New and load build the replacement sequence first, then close the current one through
 * CloseDocument and install the new one through SetupDocument. SaveDocumentWithDialog and
 * DiscardDocumentWithDialog are the gates a caller asks before replacing or leaving a changed
 * document. The recent list is held in memory, read from a text file when the class is first used,
 * and written back only by SaveRecentDocuments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// New, open, save and close of the document: the App's VocSequence, App.Document and the
    /// main view model are kept in step here.
    /// </summary>
    public static class DocumentController
    {
        /// <summary>
        /// Flags, so options combine: Confirmation | Cancel asks Yes/No/Cancel before saving, and
        /// SavePlain | ForceSaveAs asks for a name even for an unchanged document.
        /// </summary>
        [Flags]
        public enum DialogOption
        {
            None = 0,
            /// <summary>Asks whether to save a changed document first.</summary>
            Confirmation = 1,
            /// <summary>The question also offers Cancel.</summary>
            Cancel = 2,
            /// <summary>Saves even an unchanged document.</summary>
            SavePlain = 4,
            /// <summary>Always asks for the file name.</summary>
            ForceSaveAs = 8,
        }

        /// <summary>
        /// Both LoadRecentDocuments and AddRecentDocument trim the list to this many paths.
        /// </summary>
        private const int MaxRecentDocuments = 10;

        /// <summary>
        /// Starts from the stored setting and changes after each load or save of a named,
        /// non-temporary file.
        /// </summary>
        public static string LastDirectoryPath { get; private set; } = Settings.Default.Path_LastAccessDir;

        /// <summary>
        /// Filled once from the file on first use of the class; entries are full paths, newest
        /// first.
        /// </summary>
        public static List<string> RecentDocuments { get; } = LoadRecentDocuments();

        /// <summary>
        /// Kept in the same folder as FolderLocation's user contents list file.
        /// </summary>
        private static string RecentDocumentsFilePath
        {
            get { return Path.Combine(Path.GetDirectoryName(FolderLocation.PathUserContentsList), "RecentDocuments.txt"); }
        }

        /// <summary>
        /// Null when there is no application, no main window, or its DataContext is not a
        /// MainViewModel; New and Load then do nothing and SaveDocumentWithDialog returns true.
        /// </summary>
        private static MainViewModel ViewModel
        {
            get { return Application.Current?.MainWindow?.DataContext as MainViewModel; }
        }

        public static void AssignLastDirectoryPath(string dirPath)
        {
            LastDirectoryPath = dirPath;
        }

        public static void AssignLastDirectoryPathWithFile(string filePath)
        {
            LastDirectoryPath = Path.GetDirectoryName(filePath);
        }

        public static void NewDocument()
        {
            var vm = ViewModel;
            if (vm == null)
            {
                return;
            }
            // A null path goes through to SetupDocument, so App.Document has no file and the first
            // save opens the file dialog.
            var vocSequence = VocSequence.OpenVocSequence(null);
            CloseDocument(vm);
            SetupDocument(vm, vocSequence, null, false);
        }

        /// <summary>
        /// A file that cannot be opened leaves the current document open.
        /// </summary>
        public static void LoadDocument(string path, bool isVSTTemporary)
        {
            var vm = ViewModel;
            if (vm == null || string.IsNullOrEmpty(path))
            {
                return;
            }
            var vocSequence = VocSequence.OpenVocSequence(path);
            // Checked before CloseDocument, so a failed open leaves the current sequence in place.
            if (vocSequence == null)
            {
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Resources.MsgBox_Open_Sequence_Error);
                return;
            }
            CloseDocument(vm);
            SetupDocument(vm, vocSequence, path, isVSTTemporary);
            // A temporary file from the host's saved state is kept out of the last folder and the
            // recent list.
            if (!isVSTTemporary)
            {
                AssignLastDirectoryPathWithFile(path);
                AddRecentDocument(path);
            }
        }

        /// <summary>
        /// Does nothing when no sequence is open; otherwise the view model is torn down before the
        /// sequence is closed and the App's reference is cleared.
        /// </summary>
        public static void CloseDocument(MainViewModel vm)
        {
            var app = App.Shared();
            if (app?.vocSequence == null)
            {
                return;
            }
            vm.TeardownVMSequence();
            app.vocSequence.CloseSequence();
            app.vocSequence = null;
        }

        /// <summary>
        /// True when the caller may go on: nothing needed saving, the user declined, or the save
        /// succeeded. False on Cancel, a cancelled file dialog or a failed save.
        /// </summary>
        public static bool SaveDocumentWithDialog(DialogOption options)
        {
            var sequence = App.Shared()?.Sequence;
            var vm = ViewModel;
            if (sequence == null || vm == null)
            {
                // With no sequence or view model there is nothing to save, so the caller may go
                // on.
                return true;
            }
            // For example, an unchanged document with options None returns true without asking
            // anything.
            if (!sequence.IsDirty && !options.HasFlag(DialogOption.SavePlain))
            {
                return true;
            }
            Window owner = Application.Current.MainWindow;
            if (options.HasFlag(DialogOption.Confirmation))
            {
                var answer = options.HasFlag(DialogOption.Cancel)
                    ? MessageBoxDeliverer.GeneralYesNoCancelQuestion(owner, Resources.MsgBox_Save_Confirmation)
                    : MessageBoxDeliverer.GeneralYesNoQuestion(owner, Resources.MsgBox_Save_Confirmation);
                if (answer == MessageBoxResult.Cancel)
                {
                    return false;
                }
                if (answer == MessageBoxResult.No)
                {
                    return true;
                }
            }

            // The extension test ignores case, so "song.VPR" is saved over directly while any
            // other extension, a temporary host file or no path at all opens the dialog.
            string path = App.Document.Path;
            // Only a project file of our own may be saved over; anything else asks for a name.
            if (options.HasFlag(DialogOption.ForceSaveAs) || string.IsNullOrEmpty(path) || App.Document.IsVSTTemporary ||
                !string.Equals(Path.GetExtension(path), ".vpr", StringComparison.OrdinalIgnoreCase))
            {
                // Suggests the sequence name as the file name, starting in the last folder if it
                // still exists.
                var sfd = new SaveFileDialog
                {
                    Filter = Resources.FileDlg_V5Proj_Filter,
                    InitialDirectory = ExistingLastDirectoryPath(),
                    FileName = vm.SequenceName,
                };
                if (sfd.ShowDialog() != true)
                {
                    return false;
                }
                path = sfd.FileName;
            }

            // The chosen path is split into its folder and its name without extension for
            // SaveSequenceFile.
            if (!VocSequence.SaveSequenceFile(sequence, Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path)))
            {
                MessageBoxDeliverer.GeneralError(owner, Resources.MsgBox_Save_Sequence_Error);
                return false;
            }
            // Only after a successful write does the document point at the file and stop being
            // temporary, so a later save of a .vpr path goes straight over it.
            App.Document.Path = path;
            App.Document.IsVSTTemporary = false;
            vm.SetupFileSave();
            vm.UpdateSequenceName();
            AssignLastDirectoryPathWithFile(path);
            AddRecentDocument(path);
            return true;
        }

        /// <summary>
        /// True when the document is unchanged or the user agrees to discard the changes.
        /// </summary>
        public static bool DiscardDocumentWithDialog()
        {
            var sequence = App.Shared()?.Sequence;
            if (sequence == null || !sequence.IsDirty)
            {
                return true;
            }
            return MessageBoxDeliverer.GeneralYesNoQuestion(Application.Current.MainWindow, Resources.MsgBox_Discard_Confirmation) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        public static string SelectedDocumentPathWithDialog()
        {
            var ofd = new OpenFileDialog
            {
                Filter = Resources.FileDlg_V5Proj_Filter,
                InitialDirectory = ExistingLastDirectoryPath(),
            };
            return ofd.ShowDialog() == true ? ofd.FileName : null;
        }

        /// <summary>
        /// A failed write is ignored, as UserFileContents does.
        /// </summary>
        public static void SaveRecentDocuments()
        {
            // The folder is created first because it may not exist yet.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(RecentDocumentsFilePath));
                File.WriteAllLines(RecentDocumentsFilePath, RecentDocuments);
            }
            catch (Exception)
            {
            }
        }

        private static List<string> LoadRecentDocuments()
        {
            if (!File.Exists(RecentDocumentsFilePath))
            {
                return new List<string>();
            }
            // Blank lines are dropped and only the first ten entries are kept, in file order.
            return File.ReadAllLines(RecentDocumentsFilePath).Where(s => !string.IsNullOrEmpty(s)).Take(MaxRecentDocuments).ToList();
        }

        /// <summary>
        /// Moves a path that is already listed to the front instead of adding it twice; the match
        /// is an exact, case-sensitive string comparison. With ten entries and a new path, the
        /// eleventh (oldest) is removed.
        /// </summary>
        private static void AddRecentDocument(string path)
        {
            RecentDocuments.Remove(path);
            RecentDocuments.Insert(0, path);
            if (RecentDocuments.Count > MaxRecentDocuments)
            {
                RecentDocuments.RemoveRange(MaxRecentDocuments, RecentDocuments.Count - MaxRecentDocuments);
            }
        }

        /// <summary>
        /// Falls back to the user's documents folder when no last folder is set or it has been
        /// removed.
        /// </summary>
        private static string ExistingLastDirectoryPath()
        {
            string dirPath = LastDirectoryPath;
            return (!string.IsNullOrEmpty(dirPath) && Directory.Exists(dirPath)) ? dirPath : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Installs an already opened sequence; callers close the previous one through
        /// CloseDocument first.
        /// </summary>
        private static void SetupDocument(MainViewModel vm, VocSequence vocSequence, string path, bool isVSTTemporary)
        {
            // The App's sequence is set first: the audio engine reads it through App.Shared().Sequence.
            App.Shared().vocSequence = vocSequence;
            App.Document.Path = path;
            App.Document.IsVSTTemporary = isVSTTemporary;
            vm.SetupVMSequence(vocSequence);
            vm.UpdateSequenceName();
        }
    }
}
