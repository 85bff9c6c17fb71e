using System;
using Eltador.FileSystem;

namespace Eltador.Logging.Collection;

/// <summary>
/// Describes one collectable log file; path, size and time are captured from the file info at
/// construction.
/// </summary>
public class LogFileData
{
  public LogFileData(IFileInfo file)
  {
    FullPath = file.FullName;
    FileSize = file.Length;
    SortTime = file.LastWriteTime;
  }

  /// <summary>
  ///   Full path (including file name and extension) to log file on disk
  /// </summary>
  public string FullPath { get; }

  /// <summary>
  ///   Size of file in bytes
  /// </summary>
  public long FileSize { get; }

  /// <summary>
  ///   Timestamp when the file was modified (file modification time)
  /// </summary>
  public DateTime SortTime { get; }

  /// <summary>
  ///   Description of the log file as presented to the user
  /// </summary>
  public required string Description { get; init; }

  /// <summary>
  ///   Application from which the log file originated (e.g., "Eltador for Archicad" or the particular Archicad version)
  /// </summary>
  public required string Application { get; init; }

  /// <summary>
  ///   Category of the log file (e.g., a crash dump, a normal log file, etc.)
  /// </summary>
  public required LogFileCategory Category { get; init; }
}
