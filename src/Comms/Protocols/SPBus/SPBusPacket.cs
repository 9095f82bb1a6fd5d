using System;
using System.Collections.Generic;
using System.Text;

namespace Galsanor.Comms.Protocols.SPBus
{
  /// <summary>
  /// An SPBus frame: 10 01 [DAD SAD] 10 address_query FNC 10 head DataHead 10 start_m records
  /// CRC_HI CRC_LO. The CRC16 covers byte 2 up to the CRC. Text is in code page 866.
  /// </summary>
  public class SPBusPacket
  {
    const byte DLE = 0x10;
    /// <summary>
    /// Separators inside the records. This project chose them: ASCII's unit separator between
    /// fields and its record separator between records.
    /// </summary>
    const byte FIELD_SEPARATOR = 0x1F;
    const byte RECORD_SEPARATOR = 0x1E;

    public byte? DAD;
    public byte? SAD;
    public string DataHead;
    public SPBusFunction Func;
    public List<SPBusRecord> Records = new List<SPBusRecord>();

    /// <summary>
    /// Index of the first b1 b2 pair within buf[start .. start + len), else -1.
    /// </summary>
    public static int FindMarker(byte[] buf, int start, int len, byte b1, byte b2)
    {
      for (int i = start; i + 1 < start + len; i++)
      {
        if (buf[i] == b1 && buf[i + 1] == b2)
          return i;
      }
      return -1;
    }

    public static SPBusPacket Parse(byte[] buf)
    {
      if (buf.Length < 2 || buf[0] != DLE || buf[1] != 0x01)
        throw new FormatException("Кадр СПСеть должен начинаться с 10 01");

      int a = FindMarker(buf, 2, buf.Length - 2, DLE, (byte)SPBusCommand.address_query);
      int h = a < 0 ? -1 : FindMarker(buf, a + 2, buf.Length - a - 2, DLE, (byte)SPBusCommand.head);
      int m = h < 0 ? -1 : FindMarker(buf, h + 2, buf.Length - h - 2, DLE, (byte)SPBusCommand.start_m);
      if (m < 0)
        throw new FormatException("В кадре СПСеть нет маркеров функции, заголовка и данных");
      if (a != 2 && a != 4)
        throw new FormatException("Между 10 01 и маркером функции должно быть 0 или 2 байта адреса");
      if (h != a + 3)
        throw new FormatException("После маркера функции должен стоять один байт функции");
      int end = buf.Length - 2;
      if (end < m + 2)
        throw new FormatException("Кадр СПСеть обрезан: нет контрольной суммы");

      var pkt = new SPBusPacket();
      if (a == 4)
      {
        pkt.DAD = buf[2];
        pkt.SAD = buf[3];
      }
      pkt.Func = (SPBusFunction)buf[a + 2];
      var cp866 = Encoding.GetEncoding(866);
      pkt.DataHead = cp866.GetString(buf, h + 2, m - h - 2);

      // Records follow start_m up to the CRC; an empty range holds none.
      int fieldStart = m + 2;
      var record = new SPBusRecord();
      for (int i = fieldStart; i <= end && end > m + 2; i++)
      {
        if (i < end && buf[i] != FIELD_SEPARATOR && buf[i] != RECORD_SEPARATOR)
          continue;
        record.Fields.Add(cp866.GetString(buf, fieldStart, i - fieldStart));
        fieldStart = i + 1;
        if (i == end || buf[i] == RECORD_SEPARATOR)
        {
          pkt.Records.Add(record);
          record = new SPBusRecord();
        }
      }
      return pkt;
    }
  }
}
