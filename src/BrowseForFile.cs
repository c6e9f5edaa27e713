/*
 * Wraps the Win32 open and save file dialogs. Each returns the chosen full path, or null when the
 * user cancels. A default path that names an existing file preselects that file in its folder. One
 * that names an existing directory starts the dialog in that directory. Any other value starts
 * with no folder and no name.
 */
using System.IO;

namespace Zalmerio.FctTool.Gui
{
    public static class BrowseForFile
    {
        public static string Open(string filter, string defaultFile)
        {
            var dlgshow = new Microsoft.Win32.OpenFileDialog();

            // With a null or whitespace default, neither property is touched and the dialog keeps
            // its own defaults.
            if (!string.IsNullOrWhiteSpace(defaultFile))
            {
                if (File.Exists(defaultFile))
                {
                    // Example: an existing default of fw\a.zip opens in fw with a.zip already
                    // filled in.
                    dlgshow.InitialDirectory = Path.GetDirectoryName(defaultFile);
                    dlgshow.FileName = Path.GetFileName(defaultFile);
                }
                else if (Directory.Exists(defaultFile))
                {
                    dlgshow.InitialDirectory = defaultFile;
                    dlgshow.FileName = null;
                }
                else
                {
                    dlgshow.InitialDirectory = null;
                    dlgshow.FileName = null;
                }
            }

            // Filter uses the description|pattern pairs format, for example "Zip files
            // (*.zip)|*.zip".
            dlgshow.Filter = filter;

            // ShowDialog returns bool?, and a null result is treated the same as cancel.
            if (dlgshow.ShowDialog() ?? false)
            {
                return dlgshow.FileName;
            }

            return null;
        }

        public static string Save(string filter, string defaultFile)
        {
            var dlgshow = new Microsoft.Win32.SaveFileDialog();

            // The start location is chosen the same way as in Open: an existing file, then an
            // existing directory, then nothing.
            if (!string.IsNullOrWhiteSpace(defaultFile))
            {
                if (File.Exists(defaultFile))
                {
                    dlgshow.InitialDirectory = Path.GetDirectoryName(defaultFile);
                    dlgshow.FileName = Path.GetFileName(defaultFile);
                }
                else if (Directory.Exists(defaultFile))
                {
                    dlgshow.InitialDirectory = defaultFile;
                    dlgshow.FileName = null;
                }
                else
                {
                    dlgshow.InitialDirectory = null;
                    dlgshow.FileName = null;
                }
            }

            dlgshow.Filter = filter;

            if (dlgshow.ShowDialog() ?? false)
            {
                return dlgshow.FileName;
            }

            return null;
        }
    }
}
