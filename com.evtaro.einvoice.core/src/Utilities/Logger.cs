/*
 * Appends timestamped entries to one file per level in a Logs folder under the user's temp path.
 * Infor and Error first record the calling method and the process id in static fields, then call
 * Log. Log builds the text and appends it under a lock. Infor writes only while Common.IsLog is
 * set, while Error always writes.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace com.evtaro.einvoice.core.Utilities
{
    public abstract class Logger
    {
        /// <summary>
        /// Per-thread storage keeps one thread's caller from being overwritten by another thread
        /// between capture and Log.
        /// </summary>
        [ThreadStatic]
        private static MethodBase sourceSite;
        private static int processId;
        private static readonly object syncObj = new object();

        public static void Infor(String inf)
        {
            bool isLog = Common.IsLog;
            if (!isLog)
                return;

            // Frame 0 is Infor itself, so frame 1 is the method that called it.
            sourceSite = new StackTrace().GetFrame(1).GetMethod();
            processId = Process.GetCurrentProcess().Id;

            Log("[Infor]", null, inf);
        }

        public static void Error(Exception ex)
        {
            sourceSite = new StackTrace().GetFrame(1).GetMethod();
            processId = Process.GetCurrentProcess().Id;

            Log("[Error]", ex);
        }

        private static void Log(string level, Exception exception, string message = null)
        {
            try
            {
                // The folder is built with a backslash separator, giving a path like %TEMP%\Logs\.
                string logDirectory = String.Concat(Path.GetTempPath(), "Logs\\");
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }
                // The file name is the level tag itself, so entries go to files named [Infor] and
                // [Error] with no extension.
                string filePath = String.Concat(logDirectory, level);

                StringBuilder messageBuilder = new StringBuilder(512);
                messageBuilder.Append("Time: ");
                // FFF drops trailing zeros, so 120 ms prints as .12.
                messageBuilder.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFF"));
                messageBuilder.Append(" | PID: ");
                messageBuilder.Append(processId);
                messageBuilder.Append(" | Method: ");
                messageBuilder.Append(sourceSite);
                messageBuilder.Append(" | Class: ");
                messageBuilder.Append(sourceSite != null ? sourceSite.DeclaringType.ToString() : "Unknown");
                messageBuilder.AppendLine();
                // A message takes priority over an exception; Infor passes only a message and
                // Error only an exception.
                if (!String.IsNullOrEmpty(message))
                {
                    messageBuilder.Append(message);
                }
                else if (exception != null)
                {
                    messageBuilder.Append(exception.Message);
                    messageBuilder.Append(exception.StackTrace);
                }
                messageBuilder.AppendLine();
                string logMessage = messageBuilder.ToString();

                // The lock serialises writes inside this process, and FileShare.ReadWrite lets
                // other handles open the same file; the PID field tells such entries apart.
                lock (syncObj)
                {
                    FileStream fileStream = null;
                    StreamWriter streamWriter = null;
                    try
                    {
                        fileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        streamWriter = new StreamWriter(fileStream);
                        streamWriter.WriteLine(logMessage);
                        streamWriter.Flush();
                    }
                    finally
                    {
                        if (streamWriter != null)
                        {
                            streamWriter.Close();
                        }
                        if (fileStream != null)
                        {
                            fileStream.Close();
                        }
                    }

                }

            }
            catch (Exception logException)
            {
                // Errors while logging go to the console and are not rethrown.
                String failure = "Exception=" + logException.Message;
                Console.WriteLine(failure);
            }
        }


    }
}
