using System.Drawing;
using System.Windows.Forms;

namespace Galsanor.WinUtils
{
  /// <summary>
  /// A button column whose cells can hide their button and, when ButtonFaceColor is set, paint the
  /// button in the given colors (the system button ignores them).
  /// </summary>
  public class DataGridViewButtonExColumn : DataGridViewButtonColumn
  {
    public DataGridViewButtonExColumn()
    {
      CellTemplate = new DataGridViewButtonCellEx();
    }

    public Color ButtonFaceColor { get; set; }
    public Color ButtonTextColor { get; set; }
  }
}
