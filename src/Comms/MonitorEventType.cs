/*
 * The kinds of monitor event; GetDescription returns each value's Description text, which the
 * monitor's tooltips begin with.
 */
using System.ComponentModel;

namespace Galsanor.Comms
{
  public enum MonitorEventType
  {
    [Description("Приём данных")]
    DataRx,
    [Description("Передача данных")]
    DataTx,
    [Description("Информация")]
    Info,
    [Description("Ошибка")]
    Error,
    [Description("Тип кадра")]
    FrameType,
  }
}
