namespace Galsanor.Comms.Protocols.SPBus
{
  /// <summary>
  /// The function byte that follows 10 address_query. This project chose the values.
  /// </summary>
  public enum SPBusFunction : byte
  {
    ReadParameters = 0x01,
    WriteParameters = 0x02,
  }
}
