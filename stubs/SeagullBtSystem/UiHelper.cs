// Stand-in for Seagull.BtSystem.UI.UiHelper (the BarTender help viewer): opens the help file with the desktop's
// viewer for its type (xdg-open under Linux), at the topic where the file is a web page.
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Seagull.BtSystem.UI
{
    public static class UiHelper
    {
        public static void ShowHelpFileWithTopic(IWin32Window owner, string helpFilePath, string topic)
        {
            if (!File.Exists(helpFilePath))
            {
                MessageBox.Show(owner, helpFilePath, "Help file not found");
                return;
            }
            string ext = Path.GetExtension(helpFilePath).ToLowerInvariant();
            string target = (ext == ".htm" || ext == ".html") && !string.IsNullOrEmpty(topic) ? new System.Uri(helpFilePath).AbsoluteUri + "#" + topic : helpFilePath;
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }
    }
}
