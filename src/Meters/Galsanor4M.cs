using System;
using System.Collections.Generic;
using System.Text;

namespace Galsanor.Meters
{
  public static class Galsanor4M
  {
    /// <summary>
    /// Reads the tag at buf[idx] (tag byte, length, value, as in ASN.1 BER) and returns the number
    /// of bytes it takes. A length below 0x80 is one byte; longer ones are 0x81 nn or 0x82 nn nn.
    /// Values: 0x02 INTEGER a long, 0x04 OCTET STRING a byte[], 0x05 NULL null, 0x16 IA5String a
    /// string, 0x4A PNUM a ParamNumber, 0x4B FLAGS the numbers of the set bits as a byte[], 0x46
    /// ACK its bytes, 0x55 ERR its error code as an int. Any other tag throws.
    /// </summary>
    public static int ParseTag(byte[] buf, int idx, out object value)
    {
      byte tag = buf[idx];
      int lenBytes = buf[idx + 1] < 0x80 ? 0 : buf[idx + 1] - 0x80;
      if (lenBytes > 2)
        throw new FormatException(string.Format("Тэг 0x{0:X2}: неверная длина 0x{1:X2}", tag, buf[idx + 1]));
      int len = lenBytes == 0 ? buf[idx + 1] : (int)readUnsigned(buf, idx + 2, lenBytes);
      int start = idx + 2 + lenBytes;
      var content = new byte[len];
      Array.Copy(buf, start, content, 0, len);

      switch (tag)
      {
        case 0x02:
          // Two's complement, high byte first.
          long n = len > 0 && content[0] >= 0x80 ? -1 : 0;
          foreach (var b in content)
            n = (n << 8) | b;
          value = n;
          break;
        case 0x04:
        case 0x46:
          value = content;
          break;
        case 0x05:
          value = null;
          break;
        case 0x16:
          value = Encoding.ASCII.GetString(content);
          break;
        case 0x4A:
          // This project chose the layout: the channel byte, then the ordinal, high byte first.
          value = new ParamNumber { Channel = content[0], Ordinal = (int)readUnsigned(content, 1, len - 1) };
          break;
        case 0x4B:
          // Bit b of content byte k is flag number 8k + b, bit 0 being the least significant.
          var flags = new List<byte>();
          for (int bit = 0; bit < len * 8; bit++)
          {
            if ((content[bit / 8] & (1 << (bit % 8))) != 0)
              flags.Add((byte)bit);
          }
          value = flags.ToArray();
          break;
        case 0x55:
          value = (int)readUnsigned(content, 0, len);
          break;
        default:
          throw new FormatException(string.Format("Неизвестный тэг 0x{0:X2}", tag));
      }
      return start + len - idx;
    }

    static long readUnsigned(byte[] buf, int start, int len)
    {
      long n = 0;
      for (int i = start; i < start + len; i++)
        n = (n << 8) | buf[i];
      return n;
    }
  }
}
