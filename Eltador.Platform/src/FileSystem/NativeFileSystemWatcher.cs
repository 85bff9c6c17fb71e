using System.IO;

namespace Eltador.FileSystem;

/// <summary>
/// An <see cref="IFileSystemWatcher"/> over a <see cref="FileSystemWatcher"/>. It raises no events until
/// <see cref="Activate"/> is called.
/// </summary>
public class NativeFileSystemWatcher : IFileSystemWatcher
{
	/// <summary>
	/// The largest buffer FileSystemWatcher accepts; <see cref="WatcherSpecs.HighAvailability"/> uses it so that
	/// busy disks overflow it less often.
	/// </summary>
	private const int HighAvailabilityBufferSize = 64 * 1024;

	private readonly FileSystemWatcher _watcher;

	public NativeFileSystemWatcher(string path, string filter, WatcherSpecs specs)
	{
		_watcher = new FileSystemWatcher(path, filter);
		if (specs == WatcherSpecs.HighAvailability)
		{
			_watcher.InternalBufferSize = HighAvailabilityBufferSize;
		}
	}

	/// <inheritdoc />
	public string Path => _watcher.Path;

	/// <inheritdoc />
	public string Filter => _watcher.Filter;

	/// <inheritdoc />
	public NotifyFilters NotifyFilter
	{
		get => _watcher.NotifyFilter;
		set => _watcher.NotifyFilter = value;
	}

	/// <inheritdoc />
	public event FileSystemEventHandler Changed
	{
		add => _watcher.Changed += value;
		remove => _watcher.Changed -= value;
	}

	/// <inheritdoc />
	public event FileSystemEventHandler Created
	{
		add => _watcher.Created += value;
		remove => _watcher.Created -= value;
	}

	/// <inheritdoc />
	public event FileSystemEventHandler Deleted
	{
		add => _watcher.Deleted += value;
		remove => _watcher.Deleted -= value;
	}

	/// <inheritdoc />
	public event RenamedEventHandler Renamed
	{
		add => _watcher.Renamed += value;
		remove => _watcher.Renamed -= value;
	}

	/// <inheritdoc />
	public event ErrorEventHandler Error
	{
		add => _watcher.Error += value;
		remove => _watcher.Error -= value;
	}

	/// <inheritdoc />
	public void Activate()
	{
		_watcher.EnableRaisingEvents = true;
	}

	/// <inheritdoc />
	public void Deactivate()
	{
		_watcher.EnableRaisingEvents = false;
	}

	public void Dispose()
	{
		_watcher.Dispose();
	}
}
