/*
 * Creates and checks DatabaseManager instances through the native "vdm" library.
 * CreateDatabaseManager returns a wrapper only when the native call reports VDMError.None, and
 * HasDatabaseManager forwards a manager's raw pointer to the native check.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    public static class DatabaseManagerIF
    {
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_createDatabaseManager(
          [In, MarshalAs(UnmanagedType.LPWStr)] string appID,
          [In, MarshalAs(UnmanagedType.LPWStr)] string expDBDirPath,
          ref VDMError result);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VDM_hasDatabaseManager(System.IntPtr manager);

        public static DatabaseManager CreateDatabaseManager(string appID, ref VDMError result)
        {
            // The directory is a fixed subfolder appended to the machine-wide common program files
            // folder, using a backslash separator.
            string expDBDirPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\VOCALOID5\\Explib";
            if (string.IsNullOrEmpty(expDBDirPath))
            {
                return null;
            }
            try
            {
                // A zero native pointer makes the DatabaseManager constructor throw, and the catch
                // turns that into null. A non-zero pointer with an error in result also yields
                // null.
                DatabaseManager databaseManager = new DatabaseManager(DatabaseManagerIF.VDM_createDatabaseManager(appID, expDBDirPath, ref result));
                return ((result != VDMError.None) ? null : databaseManager);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null returns false; otherwise the explicit IntPtr conversion supplies the native
        /// pointer.
        /// </summary>
        public static bool HasDatabaseManager(DatabaseManager manager)
        {
            if (manager == null)
            {
                return false;
            }
            return DatabaseManagerIF.VDM_hasDatabaseManager((System.IntPtr)manager);
        }
    }
}
