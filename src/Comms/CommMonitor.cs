using System.Collections.Generic;
using Galsanor.Comms.Connections;
using Galsanor.Comms.Win;

namespace Galsanor.Comms
{
  /// <summary>
  /// Joins the program's connections to the monitor window: the connections report their events
  /// here, and the open window lists them. With no window open the events are dropped.
  /// </summary>
  public static class CommMonitor
  {
    static MonitorForm form;
    static readonly List<TcpConnection> connections = new List<TcpConnection>();

    /// <summary>
    /// Opens the monitor window, or brings the open one to the front.
    /// </summary>
    public static void Show(bool darkMode = false)
    {
      if (form == null || form.IsDisposed)
      {
        form = new MonitorForm(darkMode);
        form.Show();
      }
      else
        form.ToFront();
    }

    /// <summary>
    /// The connections open now.
    /// </summary>
    public static TcpConnection[] GetConnections()
    {
      lock (connections)
        return connections.ToArray();
    }

    internal static void Register(TcpConnection connection)
    {
      lock (connections)
        connections.Add(connection);
    }

    internal static void Unregister(TcpConnection connection)
    {
      lock (connections)
        connections.Remove(connection);
    }

    internal static void Report(MonitorEvent evt)
    {
      var f = form;
      if (f != null && !f.IsDisposed)
        f.AddEvent(evt);
    }
  }
}
