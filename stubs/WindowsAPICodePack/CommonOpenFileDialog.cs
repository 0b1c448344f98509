// Stand-in for Microsoft.WindowsAPICodePack's CommonOpenFileDialog: picks a folder (IsFolderPicker)
// or a file with WPF's own open dialogs and keeps the path picked in FileName.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            bool? picked;
            if (IsFolderPicker)
            {
                var dialog = new OpenFolderDialog { Multiselect = Multiselect };
                picked = dialog.ShowDialog();
                FileName = dialog.FolderName;
            }
            else
            {
                var dialog = new OpenFileDialog { Multiselect = Multiselect };
                picked = dialog.ShowDialog();
                FileName = dialog.FileName;
            }

            return picked == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}
