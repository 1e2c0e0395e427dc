/*
 * Keeps one process-wide instance holding a map of content names to flags. The map is loaded from
 * contents_list.json in the user contents folder when the type is first used, and written back by
 * save. VSGMain converts between JSON and the dictionary.
 */
using System.Collections.Generic;
using System.IO;
using Ralleria.VOCALOID.VOCALOID5.VSGKit;

namespace Ralleria.VOCALOID.VOCALOID5
{
    class UserFileContents
    {
        public static UserFileContents shared()
        {
            return _shared;
        }
        private static UserFileContents _shared = new UserFileContents();

        /// <summary>
        /// Each access creates the folder if it is missing, so both load and save can open the
        /// file. An error from this getter inside load or save is swallowed like any other.
        /// </summary>
        private string _filePath
        {
            get
            {
                string dir = FolderLocation.PathUserContentsList;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return Path.Combine(dir, "contents_list.json");
            }
        }

        public Dictionary<string, bool> contentsList = new Dictionary<string, bool>();

        private UserFileContents()
        {
            load();
        }

        public void load()
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(_filePath);
                string json = sr.ReadToEnd();
                // contentsList is replaced only after a full read and a successful conversion. On
                // any failure it keeps its previous contents, which is an empty dictionary on
                // first load.
                contentsList = VSGMain.contentInstallListJSONToDic(json);
            }
            catch (FileNotFoundException)
            {
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        public void save()
        {
            // Serialization runs outside the try block, so an exception here propagates to the
            // caller. Write errors after this point are swallowed, and StreamWriter overwrites the
            // file.
            string json = VSGMain.contentInstallListDicToJSON(contentsList);
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(_filePath);
                sw.Write(json);
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }
        }
    }
}
