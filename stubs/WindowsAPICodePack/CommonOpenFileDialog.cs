// Stand-in for CommonOpenFileDialog of the Windows API Code Pack
// (Microsoft.WindowsAPICodePack.Dialogs), which is not served as a package here. It keeps the
// members FolderExplorer uses and hands the folder picking on to Windows Forms'
// FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel,
    }

    public class CommonOpenFileDialog : IDisposable
    {
        private readonly FolderBrowserDialog dialog = new FolderBrowserDialog();

        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool RestoreDirectory { get; set; }
        public string Title { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            dialog.Description = Title;
            dialog.SelectedPath = InitialDirectory ?? "";
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog.SelectedPath;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
            dialog.Dispose();
        }
    }
}
