using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Galsanor.Comms;
using Galsanor.Comms.Connections;

namespace MonitorExample
{
  /// <summary>
  /// Polls the meters given as host:port arguments and shows the traffic in the monitor window;
  /// --dark picks the dark theme. Closing the window ends the program.
  /// </summary>
  static class Program
  {
    // The requests sent in turn, their checksums by the decode's rules.
    static readonly byte[][] Requests =
    {
      // SPBus: 10 01 DAD SAD 10 02 FNC 10 03 "H" 10 04 fields "1", "2" CRC16.
      new byte[] { 0x10, 0x01, 0x05, 0x01, 0x10, 0x02, 0x01, 0x10, 0x03, 0x48, 0x10, 0x04, 0x31, 0x1F, 0x32, 0x98, 0x29 },
      // Legacy M4, SessionStart with 3 data bytes, CS8, 16.
      new byte[] { 0x10, 0x05, 0x01, 0x0A, 0x0B, 0x0C, 0x27, 0x16 },
      // Extended M4 WriteTag: PNUM channel 1 parameter 2, INTEGER 300, IA5String "ok"; CRC16.
      new byte[] { 0x10, 0x05, 0x90, 0x01, 0x00, 0x0E, 0x00, 0x04, 0x4A, 0x03, 0x01, 0x00, 0x02, 0x02, 0x02, 0x01, 0x2C, 0x16, 0x02, 0x6F, 0x6B, 0xE0, 0x41 },
    };

    [STAThread]
    static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      CommMonitor.Show(args.Contains("--dark"));
      foreach (var address in args.Where(a => a != "--dark"))
        new Thread(() => poll(address)) { IsBackground = true }.Start();
      Application.Run(new ApplicationContext(Application.OpenForms[0]));
    }

    static void poll(string address)
    {
      var colon = address.LastIndexOf(':');
      using (var connection = new TcpConnection(address.Substring(0, colon), int.Parse(address.Substring(colon + 1))))
      {
        try
        {
          connection.Open();
          var buf = new byte[256];
          for (int i = 0; ; i++)
          {
            connection.Write(Requests[i % Requests.Length]);
            connection.Read(buf, 0, buf.Length);
            Thread.Sleep(2000);
          }
        }
        catch (Exception)
        {
          // The connection has shown the failure on the monitor as an Error row.
        }
      }
    }
  }
}
