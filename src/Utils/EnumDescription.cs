using System;
using System.ComponentModel;

namespace Galsanor.Utils
{
  public static class EnumDescription
  {
    /// <summary>
    /// The text of the value's [Description] attribute, or the value's name when it has none.
    /// </summary>
    public static string GetDescription(Enum value)
    {
      var field = value.GetType().GetField(value.ToString());
      var attr = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
      return attr == null ? value.ToString() : attr.Description;
    }
  }
}
