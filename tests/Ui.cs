/*
 * Lets tests drive MonitorForm as its controls and timer would, by reaching its private fields and
 * handlers through reflection. Get and Call do the reflection, and the other helpers use them to
 * fire the timer, build events, and read grid cells and tooltips.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Galsanor.Comms;
using Galsanor.Comms.Win;
using Xunit;

// WinForms under Mono keeps one window system per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Reaches the form's own handlers, as its controls and timer call them.
/// </summary>
static class Ui
{
  /// <summary>
  /// Only non-public instance members match, so a public or misspelled name yields null and the
  /// next call throws.
  /// </summary>
  const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance;

  public static T Get<T>(MonitorForm f, string name)
  {
    return (T)typeof(MonitorForm).GetField(name, Any).GetValue(f);
  }

  public static object Call(object target, string name, params object[] args)
  {
    return target.GetType().GetMethod(name, Any).Invoke(target, args);
  }

  public static DataGridView Grid(MonitorForm f)
  {
    return Get<DataGridView>(f, "dgv");
  }

  public static void Tick(MonitorForm f)
  {
    Call(f, "timer_Tick", null, EventArgs.Empty);
  }

  public static MonitorEvent Evt(MonitorEventType type, string address, params byte[] data)
  {
    return new MonitorEvent { timestamp = DateTime.Now, evtType = type, address = address, data = data, info = type.ToString() };
  }

  public static string Cell(MonitorForm f, int row, string column)
  {
    // The column argument names a private column field, not the grid's column name, and a null
    // cell value comes back as an empty string.
    return Convert.ToString(Grid(f).Rows[row].Cells[Get<DataGridViewColumn>(f, column).Index].Value);
  }

  public static string ToolTip(MonitorForm f, int row, string column)
  {
    int col = Get<DataGridViewColumn>(f, column).Index;
    var ctor = typeof(DataGridViewCellToolTipTextNeededEventArgs).GetConstructors(Any).Single();
    // The non-public constructor's parameters are filled by name prefix, so row and column get
    // their indexes and any other parameter gets null. The handler then sets ToolTipText, which is
    // read back below.
    var e = (DataGridViewCellToolTipTextNeededEventArgs)ctor.Invoke(ctor.GetParameters()
      .Select(p => p.Name.StartsWith("row") ? (object)row : p.Name.StartsWith("col") ? (object)col : null).ToArray());
    Call(f, "dgv_CellToolTipTextNeeded", null, e);
    return e.ToolTipText;
  }
}
