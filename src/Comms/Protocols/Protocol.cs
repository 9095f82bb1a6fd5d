namespace Galsanor.Comms.Protocols
{
  public static class Protocol
  {
    /// <summary>
    /// Carries the CRC-16 in crc over len bytes from start: polynomial 0x1021 (CCITT), most
    /// significant bit first, not reflected. Callers start crc at 0 and may call again to go on.
    /// </summary>
    public static void CRC16(ref ushort crc, byte[] buf, int start, int len)
    {
      for (int i = start; i < start + len; i++)
      {
        crc ^= (ushort)(buf[i] << 8);
        for (int bit = 0; bit < 8; bit++)
          crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
      }
    }
  }
}
