/*
 * Names the two bus protocols, SPBus and M4, as enum values.
 */
namespace Galsanor.Comms.Protocols
{
  public enum BusProtocolType
  {
    SPBus,
    M4,
  }
}
