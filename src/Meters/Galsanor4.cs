namespace Galsanor.Meters
{
  public static class Galsanor4
  {
    /// <summary>
    /// The 8-bit checksum of legacy M4 frames: the sum of the bytes modulo 256. This project chose
    /// the formula.
    /// </summary>
    public static byte Checksum8(byte[] buf, int start, int len)
    {
      byte sum = 0;
      for (int i = start; i < start + len; i++)
        sum += buf[i];
      return sum;
    }
  }
}
