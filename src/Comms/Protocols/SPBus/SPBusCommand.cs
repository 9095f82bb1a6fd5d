namespace Galsanor.Comms.Protocols.SPBus
{
  /// <summary>
  /// Codes that follow DLE (0x10) as frame markers. The frame starts 10 01, and the markers follow
  /// in this order: 10 address_query FNC, 10 head DataHead, 10 start_m records. This project chose
  /// the values: the codes after the frame start's 0x01, in the order the frame holds them.
  /// </summary>
  public enum SPBusCommand : byte
  {
    address_query = 0x02,
    head = 0x03,
    start_m = 0x04,
  }
}
