/*
 * Holds the log4net layout pattern for the console appender.
 */
#pragma warning disable CS8981 // namespaces can be lower caps
namespace Eltador.Logging;
#pragma warning restore CS8981

public record ConsoleLoggingOptions(string Pattern);
