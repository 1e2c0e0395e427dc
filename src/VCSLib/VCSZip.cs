/*
 * Extracts zip archives into a destination folder, either keeping each entry's full path or
 * dropping its first directory level. Both methods strip parent-directory segments from entry
 * names and use IsInsideFolder to confirm that the target lies under the destination. After each
 * entry they report progress through the optional progressNotification callback. Any exception
 * ends extraction and shows up only as a false return.
 */
using System.IO;
using System.IO.Compression;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSZip
    {
        /// <summary>
        /// Receives the zip instance and the fraction of entries processed so far, from 0 to 1;
        /// directory and skipped entries count toward it too.
        /// </summary>
        public delegate void ProgressNotification(VCSZip zip, float progress);
        public ProgressNotification progressNotification;

        /// <summary>
        /// Resolves both paths to absolute form and checks for a case-insensitive prefix match. The
        /// added trailing separator keeps a sibling such as out2 from matching a base of out. An
        /// empty base means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string path)
        {
            string baseFull = Path.GetFullPath(basePath.Length == 0 ? "." : basePath);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, System.StringComparison.OrdinalIgnoreCase);
        }

        public bool Unzip(string zippath, string destpath)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zippath))
                {
                    int total_count = archive.Entries.Count;
                    int count = 0;
                    // An entry with an empty Name is a directory entry and is not extracted, but
                    // it still advances progress.
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // skip direcotry
                        if (entry.Name.Length == 0)
                        {
                            // nop
                        }
                        else
                        {
                            // https://github.com/dotnet/corefx/issues/23916#issuecomment-350983947
                            string fileName = entry.FullName.Replace("../", "").Replace("..\\", "");
                            // Folders are created from the file entry's own path, so nested files
                            // get their parent folders even when the archive holds no directory
                            // entries for them.
                            string relativeDirName = Path.GetDirectoryName(fileName);
                            string dirname = Path.Combine(destpath, relativeDirName);
                            string filepath = Path.Combine(destpath, fileName);
                            // An entry whose target falls outside destpath is skipped silently
                            // rather than failing the whole extraction.
                            if (IsInsideFolder(destpath, filepath))
                            {
                                if (!Directory.Exists(dirname)) { Directory.CreateDirectory(dirname); }
                                entry.ExtractToFile(filepath, true);
                            }
                        }
                        count++;
                        if (progressNotification != null)
                        {
                            // Example: with 4 entries the callback receives 0.25, 0.5, 0.75 and 1.
                            // An empty archive never reaches this division.
                            float progress = (float)count / total_count;
                            progressNotification(this, progress);
                        }
                    }
                }
                return true;
            }
            catch (System.Exception)
            {
                // Files extracted before the failure stay on disk; the caller only learns that
                // extraction did not complete.
                return false;
            }
        }

        /// <summary>
        /// Works like Unzip, but removes the top-level folder from each path and skips files whose
        /// name starts with a dot.
        /// </summary>
        public bool UnzipSkipRoot(string zippath, string destpath)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zippath))
                {
                    int total_count = archive.Entries.Count;
                    int count = 0;
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // skip direcotry
                        if (entry.Name.Length == 0)
                        {
                            // nop
                        }
                        else
                        {
                            string fileName = entry.FullName.Replace("../", "").Replace("..\\", "");
                            string dirRoot = Path.GetDirectoryName(fileName);
                            // https://github.com/dotnet/corefx/issues/23916#issuecomment-350983947
                            string relativeDirName = "";
                            // Every component after the first is rejoined, so a directory path of
                            // pkg then sub yields sub. A file at the archive root gives one empty
                            // component and lands directly in destpath.
                            string[] names = dirRoot.Split(Path.DirectorySeparatorChar);
                            bool is_first = true;
                            foreach (var name in names)
                            {
                                if (is_first == false)
                                {
                                    relativeDirName = Path.Combine(relativeDirName, name);
                                }
                                is_first = false;
                            }
                            string baseName = Path.GetFileName(fileName);
                            // Dot-prefixed files are not extracted but still advance progress.
                            if (baseName.Length > 0 && baseName.Substring(0, 1) != ".")
                            {
                                string dirname = Path.Combine(destpath, relativeDirName);
                                string filepath = Path.Combine(destpath, relativeDirName, baseName);
                                if (IsInsideFolder(destpath, filepath))
                                {
                                    if (!Directory.Exists(dirname)) { Directory.CreateDirectory(dirname); }
                                    entry.ExtractToFile(filepath, true);
                                }
                            }
                        }
                        count++;
                        if (progressNotification != null)
                        {
                            float progress = (float)count / total_count;
                            progressNotification(this, progress);
                        }
                    }
                }
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
