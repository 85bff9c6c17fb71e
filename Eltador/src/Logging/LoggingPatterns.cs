/*
 * Named log4net layout patterns: the short forms print only the time of day, the long forms the
 * full date with the time zone offset, and the WithLogger forms add the logger name.
 */
#pragma warning disable CS8981 // namespaces can be lower caps

namespace Eltador.Logging;
#pragma warning restore CS8981
public static class LoggingPatterns
{
  // tip: log4net documentation helpful; in particular, nested scopes (https://logging.apache.org/log4net/release/sdk/ndc.html)
  public static string ShortDate => "%date{HH:mm:ss.fff} [%thread] | %level | %message%newline";

  /// <summary>
  /// %logger{1} prints only the last dotted segment of the logger name.
  /// </summary>
  public static string ShortDateWithLogger => "%date{HH:mm:ss.fff} [%thread] | %level | %logger{1} | %message%newline";

  /// <summary>
  /// K appends the time zone offset, which matters in files read later or on another machine.
  /// </summary>
  public static string LongDate => "%date{yyyy.MM.dd HH:mm:ss.fff K} [%thread] | %level | %message%newline";

  public static string LongDateWithLogger =>
    "%date{yyyy.MM.dd HH:mm:ss.fff K} [%thread] | %level | %logger{1} | %message%newline";
}
