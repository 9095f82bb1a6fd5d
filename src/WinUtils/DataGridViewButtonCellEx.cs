/*
 * A button cell that can paint no button at all, and that paints its own flat button when its
 * column is a DataGridViewButtonExColumn with ButtonFaceColor set; in every other case the system
 * button is drawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galsanor.WinUtils
{
  public class DataGridViewButtonCellEx : DataGridViewButtonCell
  {
    /// <summary>
    /// False paints the cell without a button.
    /// </summary>
    public bool VisibleEx { get; set; } = true;

    /// <summary>
    /// Copies VisibleEx into the clone, because the base clone does not know this property; without
    /// it, cells the grid makes from the column's template would show their button again.
    /// </summary>
    public override object Clone()
    {
      var c = (DataGridViewButtonCellEx)base.Clone();
      c.VisibleEx = VisibleEx;
      return c;
    }

    protected override object GetValue(int rowIndex)
    {
      // Mono's button cell reads its column's Text here, and a row that is not yet in a grid has
      // no column.
      if (DataGridView == null)
        return null;
      return base.GetValue(rowIndex);
    }

    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
      DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
      DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
      var col = OwningColumn as DataGridViewButtonExColumn;
      // col is used below only when it is non-null: a visible cell reaches the custom drawing only
      // with an ExColumn whose face colour is set, and a hidden cell returns after the background,
      // before col is touched.
      if (VisibleEx && (col == null || col.ButtonFaceColor.IsEmpty))
      {
        base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText,
          cellStyle, advancedBorderStyle, paintParts);
        return;
      }

      var selected = (elementState & DataGridViewElementStates.Selected) != 0;
      using (var back = new SolidBrush(selected ? cellStyle.SelectionBackColor : cellStyle.BackColor))
        graphics.FillRectangle(back, cellBounds);
      if (!VisibleEx)
        return;

      var face = cellBounds;
      // The face sits 2 pixels inside the cell on each side, so a 100×20 cell gets a 96×16 face
      // starting 2 pixels in from its corner.
      face.Inflate(-2, -2);
      using (var brush = new SolidBrush(col.ButtonFaceColor))
        graphics.FillRectangle(brush, face);
      ControlPaint.DrawBorder(graphics, face, col.ButtonTextColor, ButtonBorderStyle.Solid);
      TextRenderer.DrawText(graphics, Convert.ToString(formattedValue), cellStyle.Font, face, col.ButtonTextColor,
        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }
  }
}
