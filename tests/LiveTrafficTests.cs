/*
 * Runs a real TcpConnection against a one-shot loopback echo server and checks what the monitor
 * sees: the registry of open connections, the address filter list, and the rows for open, sent,
 * received, closed and a refused open. It also checks that Show reuses the open window and makes a
 * new one once that window is closed.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Galsanor.Comms;
using Galsanor.Comms.Connections;
using Galsanor.Comms.Win;
using Xunit;
using static Ui;

public class LiveTrafficTests
{
  static MonitorForm Window()
  {
    // Reads CommMonitor's private form field, so the test gets the window that Show opened.
    return (MonitorForm)typeof(CommMonitor).GetField("form", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
  }

  [Fact]
  public void ConnectionTrafficReachesTheOpenWindowAndItsFilterList()
  {
    // An echo server on loopback stands in for the meter.
    var listener = new TcpListener(IPAddress.Loopback, 0);
    listener.Start();
    // Port 0 lets the system choose a free port, which is read back here for the client.
    int port = ((IPEndPoint)listener.LocalEndpoint).Port;
    new Thread(() =>
    {
      using (var peer = listener.AcceptTcpClient())
      {
        var buf = new byte[16];
        int n = peer.GetStream().Read(buf, 0, buf.Length);
        peer.GetStream().Write(buf, 0, n);
      }
    }) { IsBackground = true }.Start();

    CommMonitor.Show();
    var form = Window();
    CommMonitor.Show();
    Assert.Same(form, Window());
    try
    {
      var connection = new TcpConnection("127.0.0.1", port);
      connection.Open();
      Assert.Contains(connection, CommMonitor.GetConnections());
      Call(Get<ToolStripComboBox>(form, "filterComboBox"), "OnDropDown", EventArgs.Empty);
      Assert.Equal(new object[] { "[все]", "127.0.0.1:" + port }, Get<ToolStripComboBox>(form, "filterComboBox").Items.Cast<object>());

      connection.Write(new byte[] { 0x10, 0x20 });
      var got = new byte[16];
      Assert.Equal(2, connection.Read(got, 0, got.Length));
      connection.Close();
      Assert.Empty(CommMonitor.GetConnections());
      // This second connection is refused because the listener stops before it opens.
      var refused = new TcpConnection("127.0.0.1", port);
      listener.Stop();
      Assert.ThrowsAny<SocketException>(() => refused.Open());

      Tick(form);
      var rows = Enumerable.Range(0, Grid(form).RowCount).Select(i => Cell(form, i, "colEvent").Trim()).ToArray();
      Assert.Equal(new[] { "Соединение открыто", "10 20", "10 20", "Соединение закрыто" }, rows.Take(4));
      Assert.Equal(MonitorEventType.Error, ((MonitorEvent)Grid(form).Rows[4].Cells[0].Value).evtType);
      Assert.Equal("127.0.0.1:" + port, Cell(form, 4, "colAddr"));
    }
    finally
    {
      form.Close();
    }
    // Show sees the closed window as disposed and opens a new one.
    CommMonitor.Show();
    Assert.NotSame(form, Window());
    Window().Close();
  }
}
