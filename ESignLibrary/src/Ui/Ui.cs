using System.Windows.Forms;

namespace Ui
{
    internal static class MsgBox
    {
        internal static void Info(string text)
        {
            MessageBox.Show(text, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    internal static class FileDialog
    {
        internal enum FileType
        {
            Image
        }

        /// <summary>
        /// Asks for a file of the given type; returns its path, or an empty string when the dialog is cancelled.
        /// </summary>
        internal static string GetFilenameToOpen(FileType fileType)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (fileType == FileType.Image)
                {
                    dialog.Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
                }
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
            }
        }
    }
}
