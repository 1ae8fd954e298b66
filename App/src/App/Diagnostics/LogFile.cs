using System.IO;

namespace App.Diagnostics
{
    /// <summary>
    /// The program's log: opened once by path, then written a line at a time.
    /// </summary>
    internal static class LogFile
    {
        private static StreamWriter writer;

        internal static void Open(string path)
        {
            writer = new StreamWriter(path, true) { AutoFlush = true };
        }

        /// <summary>
        /// Appends a line; before the log is opened there is nowhere to write, and the line is dropped.
        /// </summary>
        internal static void WriteLine(string text)
        {
            if (writer != null)
            {
                writer.WriteLine(text);
            }
        }
    }
}
