using System;
using System.IO;

namespace SignLog
{
    public static class ErrorLog
    {
        /// <summary>
        /// Appends an entry (title, message, stack trace and time) to the given file. Writes nothing
        /// when no file is named, and never throws: a log that cannot be written is skipped.
        /// </summary>
        public static void WriteToErrorLog(string file, string message, string stackTrace, string title)
        {
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            try
            {
                File.AppendAllText(file, string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}{4}{2}{4}{3}{4}{4}",
                    DateTime.Now, title, message, stackTrace, Environment.NewLine));
            }
            catch (Exception)
            {
            }
        }
    }
}
