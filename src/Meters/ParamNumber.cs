namespace Galsanor.Meters
{
  /// <summary>
  /// A parameter number (PNUM tag): the channel and the parameter's ordinal in it.
  /// </summary>
  public class ParamNumber
  {
    public int Channel;
    public int Ordinal;

    public override string ToString()
    {
      return string.Format("канал {0}, параметр {1}", Channel, Ordinal);
    }
  }
}
