// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (Windows API Code Pack, not served on NuGet here):
// the members the GUI calls, over WPF's own open-file and open-folder dialogs.
using System;
using System.Windows;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        public bool EnsurePathExists { get; set; }

        public bool EnsureFileExists { get; set; }

        public bool AllowNonFileSystemItems { get; set; }

        /// <summary>
        /// The chosen file or, for a folder picker, the chosen folder.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog(Window owner)
        {
            return Show(owner);
        }

        public CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
        {
            return Show(null);
        }

        public CommonFileDialogResult ShowDialog()
        {
            return Show(null);
        }

        private CommonFileDialogResult Show(Window owner)
        {
            Microsoft.Win32.CommonItemDialog dialog;
            if (IsFolderPicker)
            {
                dialog = new Microsoft.Win32.OpenFolderDialog { Title = Title, InitialDirectory = InitialDirectory };
            }
            else
            {
                dialog = new Microsoft.Win32.OpenFileDialog { Title = Title, InitialDirectory = InitialDirectory, CheckFileExists = EnsureFileExists, CheckPathExists = EnsurePathExists };
            }
            bool? result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            if (result != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog is Microsoft.Win32.OpenFolderDialog folderDialog ? folderDialog.FolderName : ((Microsoft.Win32.OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
        }
    }
}
