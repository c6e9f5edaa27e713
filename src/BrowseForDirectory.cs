/*
 * Shows a folder picker that opens at the given directory and returns the chosen path, or null if
 * the user does not confirm with OK.
 */
using System.Windows.Forms;

namespace Zalmerio.FctTool.Gui
{
  public static class BrowseForDirectory
  {
    public static string Browse(string description, string defaultDirectory)
    {
      FolderBrowserDialog dialog = new FolderBrowserDialog();
      dialog.SelectedPath = defaultDirectory;
      dialog.Description = description;
      if (dialog.ShowDialog() == DialogResult.OK)
        return dialog.SelectedPath;
      return null;
    }
  }
}
