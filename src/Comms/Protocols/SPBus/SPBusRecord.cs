/*
 * One SPBus record: its field texts, in the order the frame holds them.
 */
using System.Collections.Generic;

namespace Galsanor.Comms.Protocols.SPBus
{
  public class SPBusRecord
  {
    public List<string> Fields = new List<string>();

    public int FieldCount { get { return Fields.Count; } }
  }
}
