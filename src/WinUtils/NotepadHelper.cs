using System.Diagnostics;
using System.IO;

namespace Galsanor.WinUtils
{
  public static class NotepadHelper
  {
    /// <summary>
    /// Writes the text to a temporary .txt file named after the title and opens it in Notepad.
    /// </summary>
    public static void ShowMessage(string text, string title)
    {
      var path = Path.Combine(Path.GetTempPath(), title + ".txt");
      File.WriteAllText(path, text);
      Process.Start(new ProcessStartInfo("notepad", "\"" + path + "\"") { UseShellExecute = false });
    }
  }
}
