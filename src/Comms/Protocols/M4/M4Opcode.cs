namespace Galsanor.Comms.Protocols.M4
{
  /// <summary>
  /// M4 function codes. AddrExt (byte 2 of an extended frame) is fixed by the frame layout; this
  /// project chose the others.
  /// </summary>
  public enum M4Opcode : byte
  {
    /// <summary>Legacy; the response holds 3 data bytes.</summary>
    SessionStart = 0x01,
    /// <summary>Legacy; the response holds 4 data bytes.</summary>
    ReadParam = 0x02,
    /// <summary>Extended; the data are tags.</summary>
    WriteTag = 0x04,
    /// <summary>Extended; the data are tags.</summary>
    WriteParams = 0x05,
    AddrExt = 0x90,
  }
}
