using System;
using System.IO;

namespace Eltador.FileSystem;

/// <summary>
/// Provides an interface for monitoring file system changes.
/// </summary>
public interface IFileSystemWatcher : IDisposable
{
    /// <inheritdoc cref="FileSystemWatcher.Path" />
    string Path { get; }

    /// <inheritdoc cref="FileSystemWatcher.Filter" />
    string Filter { get; }

    /// <inheritdoc cref="FileSystemWatcher.NotifyFilter" />
    NotifyFilters NotifyFilter { get; set; }

    /// <inheritdoc cref="FileSystemWatcher.Changed" />
    event FileSystemEventHandler Changed;

    /// <inheritdoc cref="FileSystemWatcher.Created" />
    event FileSystemEventHandler Created;

    /// <inheritdoc cref="FileSystemWatcher.Deleted" />
    event FileSystemEventHandler Deleted;

    /// <inheritdoc cref="FileSystemWatcher.Renamed" />
    event RenamedEventHandler Renamed;

    /// <inheritdoc cref="FileSystemWatcher.Error" />
    event ErrorEventHandler Error;

    /// <inheritdoc cref="FileSystemWatcher.EnableRaisingEvents" />
    void Activate();

    /// <inheritdoc cref="FileSystemWatcher.EnableRaisingEvents" />
    void Deactivate();
}

/// <summary>
/// Allowed watcher specifications preset values
/// </summary>
public enum WatcherSpecs
{
    /// <summary>
    /// Default
    /// </summary>
    Default,

    /// <summary>
    /// Uses much more amount of memory in case of busy disks
    /// </summary>
    HighAvailability
}
