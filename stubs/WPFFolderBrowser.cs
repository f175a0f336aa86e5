// Stand-in for the WPFFolderBrowser library (not served by NuGet here): the dialog is handed on
// to System.Windows.Forms.FolderBrowserDialog.
using System.Windows.Forms;

namespace WPFFolderBrowser
{
    public class WPFFolderBrowserDialog
    {
        public string Title { get; set; }

        public string FileName { get; set; }

        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = Title;
                dialog.SelectedPath = FileName ?? "";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
