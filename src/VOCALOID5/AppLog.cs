/*
 * Keeps the most recent 100 log entries in memory and writes them to a text file on demand. Each
 * entry records the time, the message, and the caller's file, line and member, which the compiler
 * fills in through the caller-info attributes. Write adds an entry and trims the queue. OutFile
 * creates the directory, drains the queue into Log.txt, and then adds details of an optional
 * exception. Because OutFile dequeues every entry it writes, a later call writes only entries
 * logged after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    // このログオブジェクトはバグ調査などに使います
    public static class AppLog
    {
        private static Queue<LogItem> _s_Logs = new Queue<LogItem>();

        public static void Write(string message,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = 0,
            [CallerMemberName] string funcName = null)
        {
            LogItem log = new LogItem()
            {
                Time = DateTime.Now,
                CallerFilePath = filePath,
                CallerLineNumber = lineNumber,
                CallerMemberName = funcName,
                Message = message
            };
            _s_Logs.Enqueue(log);
            // Entries are dropped from the front, so at most 100 remain; the 101st Write discards
            // the oldest entry.
            while (_s_Logs.Count > 100)
            {
                _s_Logs.Dequeue();
            }
        }

        /// <summary>
        /// ログをファイルに出力する
        /// 例外処理用
        /// </summary>
        public static void OutFile(string dirPath, Exception ex = null)
        {
            Directory.CreateDirectory(dirPath);
            // A backslash and the file name are appended, so dirPath must name a directory.
            // Because append is false, any existing Log.txt there is overwritten.
            dirPath += @"\Log.txt";
            StreamWriter fsw = new StreamWriter(dirPath, false, Encoding.UTF8);
            try
            {
                fsw.WriteLine("***** VOCALOID5 Editor for Windows Log");
                Assembly asm = Assembly.GetExecutingAssembly();
                fsw.WriteLine("Assembly Version:" + asm.GetName().Version);

                // Dequeuing while writing leaves the in-memory log empty once the file is
                // complete.
                while (_s_Logs.Count > 0)
                {
                    LogItem log = _s_Logs.Dequeue();
                    fsw.WriteLine("----- Log at " + log.Time);
                    fsw.WriteLine("File:" + log.CallerFilePath + " Func:" + log.CallerMemberName + " Line:" + log.CallerLineNumber);
                    fsw.WriteLine("Message:" + log.Message);
                }
                if (ex != null)
                {
                    fsw.WriteLine("----- Exception at " + System.DateTime.Now);
                    fsw.WriteLine("Source:" + ex.Source + " TargetSite:" + ex.TargetSite.Name);
                    fsw.WriteLine("Message:" + ex.Message);
                    fsw.WriteLine("StackTrace:\n" + ex.StackTrace);
                }
            }
            finally
            {
                // Closing in finally flushes and releases the file even when a write throws.
                fsw.Close();
            }
        }

        /// <summary>
        /// Value type holding one Write call's time, caller location and message, in the order
        /// OutFile prints them.
        /// </summary>
        struct LogItem
        {
            public DateTime Time;
            public string CallerFilePath;
            public int CallerLineNumber;
            public string CallerMemberName;
            public string Message;
        };
    }
}
