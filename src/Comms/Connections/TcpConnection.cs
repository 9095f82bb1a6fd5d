/*
 * Wraps a TcpClient so that each successful open, write, non-empty read and close, and each
 * failure, also becomes a MonitorEvent passed to CommMonitor.Report. Open registers the connection
 * with CommMonitor only after connecting, and Close unregisters it. Write and Read use the stream
 * that Open sets. Errors are reported and then rethrown.
 */
using System;
using System.Net.Sockets;

namespace Galsanor.Comms.Connections
{
  /// <summary>
  /// A TCP connection to a meter. What it opens, writes, reads and fails at goes to CommMonitor,
  /// on the thread that calls it.
  /// </summary>
  public class TcpConnection : IDisposable
  {
    public readonly string address;
    readonly string host;
    readonly int port;
    TcpClient client;
    NetworkStream stream;

    public TcpConnection(string host, int port)
    {
      this.host = host;
      this.port = port;
      address = host + ":" + port;
    }

    public void Open()
    {
      try
      {
        client = new TcpClient();
        client.Connect(host, port);
        stream = client.GetStream();
      }
      catch (Exception x)
      {
        client.Close();
        client = null;
        // Reported before rethrowing, so the monitor shows the failure even when the caller
        // swallows the exception.
        report(MonitorEventType.Error, null, x.Message);
        throw;
      }
      CommMonitor.Register(this);
      report(MonitorEventType.Info, null, "Соединение открыто");
    }

    public void Write(byte[] data)
    {
      try
      {
        stream.Write(data, 0, data.Length);
      }
      catch (Exception x)
      {
        report(MonitorEventType.Error, null, x.Message);
        throw;
      }
      // A copy, so reusing the caller's array later does not change the logged bytes.
      report(MonitorEventType.DataTx, (byte[])data.Clone(), null);
    }

    /// <summary>
    /// Reads what has come, at most count bytes; 0 when the meter has closed the connection.
    /// </summary>
    public int Read(byte[] buf, int offset, int count)
    {
      int n;
      try
      {
        n = stream.Read(buf, offset, count);
      }
      catch (Exception x)
      {
        report(MonitorEventType.Error, null, x.Message);
        throw;
      }
      if (n > 0)
      {
        // Only the n bytes received are logged: 17 bytes read into a 256-byte buffer give a
        // 17-byte event.
        var data = new byte[n];
        Array.Copy(buf, offset, data, 0, n);
        report(MonitorEventType.DataRx, data, null);
      }
      return n;
    }

    public void Close()
    {
      // After a failed Open or a second Close, client is null, so nothing is unregistered or
      // reported.
      if (client == null)
        return;
      CommMonitor.Unregister(this);
      client.Close();
      client = null;
      report(MonitorEventType.Info, null, "Соединение закрыто");
    }

    public void Dispose()
    {
      Close();
    }

    void report(MonitorEventType type, byte[] data, string info)
    {
      CommMonitor.Report(new MonitorEvent { timestamp = DateTime.Now, evtType = type, address = address, data = data, info = info });
    }
  }
}
