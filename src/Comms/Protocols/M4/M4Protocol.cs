namespace Galsanor.Comms.Protocols.M4
{
  public static class M4Protocol
  {
    /// <summary>
    /// The data length of a legacy response to the function where it is fixed, else null.
    /// </summary>
    public static int? GetLegacyResponseDataLen(M4Opcode function)
    {
      switch (function)
      {
        case M4Opcode.SessionStart:
          return 3;
        case M4Opcode.ReadParam:
          return 4;
        default:
          return null;
      }
    }
  }
}
