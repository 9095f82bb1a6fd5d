namespace Galsanor.Utils
{
  public static class Conversions
  {
    /// <summary>
    /// The values joined by the separator, for example "1,5,9".
    /// </summary>
    public static string ArrayToString(byte[] values, string separator)
    {
      return string.Join(separator, values);
    }
  }
}
