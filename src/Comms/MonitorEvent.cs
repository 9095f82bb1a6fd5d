using System;

namespace Galsanor.Comms
{
  /// <summary>
  /// One thing a connection did: bytes sent or received, a note or an error. The monitor window
  /// saves and loads arrays of these with XmlSerializer, so every field is public.
  /// </summary>
  public class MonitorEvent
  {
    public DateTime timestamp;
    public MonitorEventType evtType;
    public string address;
    public byte[] data;
    public string info;

    public MonitorEvent Clone()
    {
      return (MonitorEvent)MemberwiseClone();
    }
  }
}
