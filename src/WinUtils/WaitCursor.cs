using System;
using System.Windows.Forms;

namespace Galsanor.WinUtils
{
  /// <summary>
  /// Shows the wait cursor until Dispose, which brings back the cursor that was shown before.
  /// </summary>
  public sealed class WaitCursor : IDisposable
  {
    readonly Cursor previous;

    public WaitCursor()
    {
      previous = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;
    }

    public void Dispose()
    {
      Cursor.Current = previous;
    }
  }
}
