/*
 * Checks the monitor window's packet decoding and the low-level helpers it rests on. The theory
 * adds one data event and an Info event to a fresh window, runs the grid's click handler on row
 * 0's button column, and reads the text file the window writes to the temp folder. The fact checks
 * ParseTag's long length forms, its sign handling and its unknown tags, CRC16 chaining,
 * Checksum8's wrap and FindMarker's range bounds.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Galsanor.Comms;
using Galsanor.Comms.Win;
using Galsanor.Comms.Protocols;
using Galsanor.Comms.Protocols.SPBus;
using Galsanor.Meters;
using Xunit;
using static Ui;

public class DecodeTests
{
  /// <summary>
  /// Each expected string is split on '|', and every piece need only occur somewhere in the file,
  /// so order and layout go unchecked; the last three cases expect an empty decode section or the
  /// exception's type and message.
  /// </summary>
  [Theory]
  // SPBus with DAD 05, SAD 01 and without addresses.
  [InlineData(MonitorEventType.DataTx, "10 01 05 01 10 02 01 10 03 48 10 04 31 1F 32 98 29", "src 0x01 -> dst 0x05|DataHead: 'H'|ReadParameters|'1', '2'|CRC16 0x9829 OK")]
  [InlineData(MonitorEventType.DataRx, "10 01 10 02 02 10 03 10 04 41 1E 42 1F 43 F9 DB", "WriteParameters|'A'\r\n'B', 'C'|OK")]
  // Legacy M4 request, and two legacy responses in one row.
  [InlineData(MonitorEventType.DataTx, "10 05 01 0A 0B 0C 27 16", "NT=0x05|SessionStart|0A 0B 0C|CS8: 0x27 OK")]
  [InlineData(MonitorEventType.DataRx, "10 05 01 0A 0B 0C 27 16 10 06 02 01 02 03 04 12 16", "SessionStart|ReadParam|01 02 03 04|CS8: 0x27 OK|CS8: 0x12 OK")]
  // Extended M4 WriteTag: PNUM, INTEGER, IA5String, then FLAGS, OCTET STRING, NULL, ACK and ERR.
  [InlineData(MonitorEventType.DataTx, "10 05 90 01 00 0E 00 04 4A 03 01 00 02 02 02 01 2C 16 02 6F 6B E0 41",
    "pktID=0x01, attr=0x00, payloadLen=14|WriteTag|тэг 0x4A(PNUM): 'канал 1, параметр 2'|тэг 0x02(Int64): '300'|тэг 0x16(String): 'ok'|CRC16: 0xE041 OK")]
  [InlineData(MonitorEventType.DataRx, "10 05 90 01 00 0F 00 05 4B 02 05 80 04 01 FF 05 00 46 00 55 01 07 6C 4B",
    "WriteParams|тэг 0x4B(FLAGS_16): '0,2,15'|тэг 0x04(OCTET STRING): 'FF'|тэг 0x05(<null>): ''|тэг 0x46(ACK): ''|тэг 0x55(ERR): '7'|CRC16: 0x6C4B OK")]
  // Wrong checksums.
  [InlineData(MonitorEventType.DataTx, "10 05 01 0A 0B 0C 28 16", "CS8: 0x28 FAIL (ожидаемое 0x27)")]
  [InlineData(MonitorEventType.DataTx, "10 01 10 02 02 10 03 10 04 41 1E 42 1F 43 F9 DC", "CRC16 0xF9DC FAIL")]
  // Too short, neither protocol, an SPBus frame cut short.
  [InlineData(MonitorEventType.DataTx, "10 05 01 27 16", "Decode ===============================\r\n\r\n\r\n\r\n===")]
  [InlineData(MonitorEventType.DataTx, "01 02 03 04 05 06 07", "Decode ===============================\r\n\r\n\r\n\r\n===")]
  [InlineData(MonitorEventType.DataTx, "10 01 10 02 01 10 03 10 04 31", "Ошибка\r\n\r\nFormatException\r\nКадр СПСеть обрезан")]
  public void DecodeButtonShowsThePacketInNotepad(MonitorEventType type, string hex, string expected)
  {
    var bytes = hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
    // The window names the file after Application.ProductName, which here is the library's.
    var product = typeof(MonitorForm).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
    // Deleting any file left by an earlier case makes the read below see only this case's output.
    var file = Path.Combine(Path.GetTempPath(), product + ".txt");
    File.Delete(file);
    using (var f = new MonitorForm())
    {
      f.AddEvent(Evt(type, "a", bytes));
      f.AddEvent(Evt(MonitorEventType.Info, "a"));
      Tick(f);
      Call(f, "dgv_CellClick", null, new DataGridViewCellEventArgs(Get<DataGridViewColumn>(f, "colBtn").Index, 0));
    }
    var text = File.ReadAllText(file);
    Assert.Contains(hex, text);
    foreach (var part in expected.Split('|'))
      Assert.Contains(part, text);
  }

  [Fact]
  public void TagLengthsChecksumsAndMarkersFollowTheirRules()
  {
    object value;
    // Long forms of the length: 0x81 nn and 0x82 nn nn.
    var buf = new byte[3 + 200];
    buf[0] = 0x04; buf[1] = 0x81; buf[2] = 200;
    // 0x81 means one length byte follows: len is 200 and the value starts at index 3, so 3 + 200 =
    // 203 bytes are taken.
    Assert.Equal(203, Galsanor4M.ParseTag(buf, 0, out value));
    Assert.Equal(200, ((byte[])value).Length);
    buf = new byte[4 + 0x0102];
    buf[0] = 0x04; buf[1] = 0x82; buf[2] = 0x01; buf[3] = 0x02;
    Assert.Equal(4 + 0x0102, Galsanor4M.ParseTag(buf, 0, out value));
    // The tuple reads value after ParseTag has set it; 0xFE has its high bit set, so n starts at
    // -1, and (-1 << 8) | 0xFE is -2.
    Assert.Equal(-2L, (Galsanor4M.ParseTag(new byte[] { 0x02, 0x01, 0xFE }, 0, out value), value).Item2);
    Assert.Throws<FormatException>(() => Galsanor4M.ParseTag(new byte[] { 0x30, 0x00 }, 0, out value));

    var data = new byte[] { 0x10, 0x01, 0xFF, 0x80, 0x10 };
    ushort whole = 0, split = 0;
    // Carrying crc across two calls over 2 and then 3 bytes must give the same result as one call
    // over all 5.
    Protocol.CRC16(ref whole, data, 0, 5);
    Protocol.CRC16(ref split, data, 0, 2);
    Protocol.CRC16(ref split, data, 2, 3);
    Assert.Equal(whole, split);
    // 0x01 + 0xFF + 0x80 is 0x180, and the byte sum keeps only 0x80.
    Assert.Equal(0x80, Galsanor4.Checksum8(data, 1, 3));
    // The range 0..4 stops before index 4, so the 80 10 pair at indices 3 and 4 is not found; with
    // length 5 it is found, at index 3; starting from index 1, the 10 01 pair at index 0 lies
    // outside the range.
    Assert.Equal(-1, SPBusPacket.FindMarker(data, 0, 4, 0x80, 0x10));
    Assert.Equal(3, SPBusPacket.FindMarker(data, 0, 5, 0x80, 0x10));
    Assert.Equal(-1, SPBusPacket.FindMarker(data, 1, 4, 0x10, 0x01));
  }
}
