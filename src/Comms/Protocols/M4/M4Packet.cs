namespace Galsanor.Comms.Protocols.M4
{
  /// <summary>
  /// Legacy frame: 10 NT FNC data CS8 16. Extended frame: 10 NT 90 ID ATTR LEN_LO LEN_HI FNC data
  /// CRC_HI CRC_LO, where LEN counts FNC and the data.
  /// </summary>
  public class M4Packet
  {
    public byte NT;
    public M4Opcode FunctionCode;
    public bool Extended;
    public byte ID;
    public byte Attributes;
    public byte[] Data;
  }
}
