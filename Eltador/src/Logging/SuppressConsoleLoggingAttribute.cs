/*
 * Applied to the entry assembly, stops Log4NetLoggerFactory.CreateDefault from adding a console
 * appender.
 */
#pragma warning disable CS8981 // namespaces can be lower caps
namespace Eltador.Logging;
#pragma warning restore CS8981

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class SuppressConsoleLoggingAttribute : Attribute
{
}
