/*
 * Appends one line per call, holding the caller file path, line number and message, to v5debug.log
 * in the VOCALOID5 folder under local application data. The file is opened and closed each time.
 */
using System;
using System.IO;
using System.Security.Authentication;
using System.Runtime.CompilerServices;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public static class Logger
    {
        public static void Write(
            string message,
            // 呼び出し元のファイルパス
            [CallerFilePath] string filePath = null,
            // 呼び出し元の行番号
            [CallerLineNumber] int lineNumber = 0,
            // 呼び出し元のメソッド名
            [CallerMemberName] string funcName = null
        )
        {
            // File.AppendText creates the log file when it is absent, but not the VOCALOID5
            // folder.
            using (System.IO.StreamWriter writer = System.IO.File.AppendText(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\VOCALOID5" + @"\v5debug.log"))
            {
                writer.WriteLine("{0}:{1} {2}", filePath, lineNumber, message);
            }
        }
    }
}
