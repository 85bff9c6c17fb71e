/*
 * Watches the source file behind each component definition of the active model and batches the
 * edits into a periodic notification. The constructor schedules FlushChanges every second,
 * registers with the host as an observer and creates one FileWatch for each definition whose path
 * resolves. A file event on a watch either drops its registration (delete or rename) or records
 * the definition in the pending map and the changed set, all under _syncRoot. FlushChanges first
 * reconciles the watchers against the model, then raises DefinitionsChanged with one
 * ShaderReference per pending entry and clears the map. The changed set is drained separately,
 * through Apply.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;

namespace LightEditing
{
    public class SourceFileMonitor : IDefinitionWatcher,
        ISelectionHandler
    {
        private readonly ToolHost _toolHost;
        private readonly TexturePathResolver _pathResolver;
        private readonly IFileSystem _fileSystem;
        private readonly ILogger _logger;

        /// <summary>
        /// Holds one watch per definition id; Refresh replaces the entry for a key rather than
        /// adding a second one.
        /// </summary>
        private readonly Dictionary<ElementId, FileWatch>
            _watchers;

        /// <summary>
        /// Maps a definition id to the path of a change not yet flushed; only the first event for a
        /// key between flushes adds an entry.
        /// </summary>
        private readonly Dictionary<ElementId, string> _pendingChanges;
        /// <summary>
        /// Holds the ids that Validate reports as changed; entries leave only through Apply,
        /// Unregister or ClearWatchers, never through FlushChanges.
        /// </summary>
        private readonly HashSet<ElementId> _changedDefinitions;
        /// <summary>
        /// Guards the three collections, which are touched both by file event callbacks and by the
        /// scheduled flush.
        /// </summary>
        private readonly object _syncRoot;

        public SourceFileMonitor(
            ToolHost toolHost,
            TexturePathResolver pathResolver,
            IFileSystem fileSystem,
            ILogger logger)
        {
            _toolHost = toolHost;
            _pathResolver = pathResolver;
            _fileSystem = fileSystem;
            _logger = logger;

            _watchers =
                new Dictionary<ElementId, SourceFileMonitor.FileWatch>();
            _pendingChanges = new Dictionary<ElementId, string>();
            _changedDefinitions = new HashSet<ElementId>();
            _syncRoot = new object();

            // Events that arrive within one interval merge into a single batch.
            toolHost.ScheduleRepeating(FlushChanges,
                TimeSpan.FromSeconds(1.0));
            _toolHost.AddObserver(this);
            // Watches for the model active at construction are created here; OnSourceLoaded does
            // nothing, so later models are registered only through LoadSource.
            LoadSource(_toolHost.ActiveModel);
        }

        public event DefinitionsChangedHandler DefinitionsChanged;

        /// <summary>
        /// Stays true from the first file change until Apply is called for the definition, so
        /// callers pair Validate with Apply.
        /// </summary>
        public bool Validate(EntityKey definition)
        {
            return _changedDefinitions.Contains(((SketchupEntity) definition).Id);
        }

        public void Apply(EntityKey definition)
        {
            _changedDefinitions.Remove(
                ((SketchupEntity) definition).Id);
        }

        /// <summary>
        /// Disposes any existing watch for the definition, then builds a new one for the currently
        /// resolved path; if the file is missing or the watch can't be built, the definition is
        /// left unwatched.
        /// </summary>
        public void Refresh(EntityKey definition)
        {
            Reset(definition);

            string filePath =
                _pathResolver.ResolvePath(definition);

            Log.Debug(_logger,
                $"Register WATCHER FOR {filePath}");

            // The handler below captures this id, so its events keep targeting the id even after
            // the definition object is gone.
            ElementId key =
                ((SketchupEntity) definition).Id;

            if (TryCreateWatch(filePath,
                out FileWatch watch))
            {
                watch.Changed += (sender, args) =>
                {
                    lock (_syncRoot)
                    {
                        Log.Debug(_logger,
                            $"CHANGE TRACK FOR {filePath}");

                        // After a delete or rename the watched name no longer points to the file,
                        // so the watch is disposed and any pending change is discarded instead of
                        // reported.
                        if ((args.ChangeType & WatcherChangeTypes.Deleted) == WatcherChangeTypes.Deleted ||
                            (args.ChangeType & WatcherChangeTypes.Renamed) == WatcherChangeTypes.Renamed
                        )
                        {
                            Unregister(key);
                        }
                        else
                        {
                            if (!_pendingChanges.ContainsKey(key))
                            {
                                _pendingChanges.Add(key, filePath);
                                Log.Debug(_logger,
                                    $"CHANGE TRACK FOR {filePath} - collecting change.");
                            }

                            if (_changedDefinitions.Add(key))
                            {
                                Log.Debug(_logger,
                                    $"CHANGE TRACK FOR {filePath} - hinting update of placements of INSTANCES of COMPONENT DEFINITION '{key}'");
                            }
                        }
                    }
                };

                lock (_syncRoot)
                {
                    // The indexer overwrites an existing entry for the key instead of throwing.
                    _watchers[key] =
                        watch;
                }

                // The watch is started only after it is stored, so Unregister can find it in
                // _watchers as soon as events begin.
                watch.Start();
            }
        }

        /// <summary>
        /// Returns false with a warning for a path that doesn't exist, and logs an
        /// ArgumentException from the FileWatch constructor instead of letting it propagate.
        /// </summary>
        private bool TryCreateWatch(string filePath,
            out FileWatch watch)
        {
            if (!_fileSystem.Exists(filePath))
            {
                Log.Warning(_logger,
                    $"Skipping registration of WATCHER FOR {filePath}, no such file or directory.");
            }
            else
            {
                try
                {
                    watch = new FileWatch(filePath,
                        _fileSystem);
                    return true;
                }
                catch (ArgumentException exception)
                {
                    Log.Exception(_logger, exception, null, LogLevel.Error);
                }
            }

            watch = null;
            return false;
        }

        /// <summary>
        /// Removes only the watch; the pending and changed entries for the definition remain.
        /// </summary>
        public void Reset(EntityKey definition)
        {
            lock (_syncRoot)
            {
                if (_watchers.TryGetValue(((SketchupEntity) definition).Id, out FileWatch watch))
                {
                    watch.Dispose();
                    _watchers.Remove(((SketchupEntity) definition).Id);
                }
            }
        }

        /// <summary>
        /// Unlike Reset, this also forgets the pending and changed state, so the lost file produces
        /// no notification.
        /// </summary>
        private void Unregister(ElementId key)
        {
            lock (_syncRoot)
            {
                if (_watchers.TryGetValue(key, out FileWatch watch))
                {
                    watch.Dispose();
                    _watchers.Remove(key);
                    _pendingChanges.Remove(key);
                    _changedDefinitions.Remove(key);
                }
            }
        }

        /// <summary>
        /// For example, edits to files of A and B within one second leave two pending entries; if
        /// SyncWatchers drops neither, one event carries two references and the map is emptied. The
        /// count is checked again because SyncWatchers may remove entries.
        /// </summary>
        private void FlushChanges()
        {
            lock (_syncRoot)

                if (_pendingChanges.Count != 0)
                {
                    SyncWatchers();

                    if (_pendingChanges.Count > 0)
                    {
                        var changes = new List<ShaderReference>(_pendingChanges.Count);

                        _pendingChanges.ForEach(change => changes.Add(new ShaderReference(change.Key, change.Value)));

                        DefinitionsChanged?.Invoke(changes);
                        _pendingChanges.Clear();
                    }
                }
        }

        private void SyncWatchers()
        {
            lock (_syncRoot)
            {
                // The keys are copied to a list because Unregister and Refresh modify _watchers
                // during the loop.
                foreach (var key in _watchers.Keys.ToList())
                {
                    // Each watcher triggers a linear search of the model's definitions for a
                    // matching id.
                    EntityKey definition =
                        _toolHost.ActiveModel.Definitions()
                            .FirstOrDefault(candidate =>
                                ElementId.AreEqual(((SketchupEntity) candidate).Id, key));

                    if (definition == null)
                    {
                        Log.Debug(_logger,
                            $"Lost track of COMPONENT DEFINITION '{key}', deleting registration.");
                        Unregister(key);
                    }
                    else
                    {
                        FileWatch watch =
                            _watchers[key];

                        // A different resolved path means the definition now points to another
                        // file, so the watch is rebuilt on the new path and the pending change,
                        // which came from the old file, is dropped.
                        if (_pathResolver.ResolvePath(
                                definition) !=
                            watch.SourceFile)
                        {
                            Log.Debug(_logger,
                                $"Detected changed source channel for COMPONENT DEFINITION '{key}'");
                            Refresh(definition);
                            _pendingChanges.Remove(key);
                        }
                    }
                }
            }
        }

        public void OnSourceLoaded(SketchupModel model)
        {
        }

        /// <summary>
        /// Discards all watches and state; nothing is watched again until LoadSource runs.
        /// </summary>
        public void OnSourceUnloaded(SketchupModel model)
        {
            ClearWatchers();
        }

        /// <summary>
        /// Replaces every registration with the definitions of the given model.
        /// </summary>
        public void LoadSource(SketchupModel model)
        {
            ClearWatchers();
            RegisterDefinitions(model);
        }

        public void OnSourcesSynced()
        {
        }

        private void ClearWatchers()
        {

            lock (_syncRoot)
            {
                // Each watch is disposed before the map is cleared, so no started watcher is left
                // without an owner.
                _watchers.ForEach(pair => pair.Value.Dispose());
                _watchers.Clear();
                _pendingChanges.Clear();
                _changedDefinitions.Clear();
            }
        }

        private void RegisterDefinitions(SketchupModel model)
        {
            foreach (var definition in model.Definitions().Where(HasSourceFile))
            {
                Refresh(definition);
            }
        }

        /// <summary>
        /// A null path marks a definition with no source file; only those are skipped.
        /// </summary>
        private bool HasSourceFile(EntityKey definition)
        {
            return _pathResolver.ResolvePath(definition) != null;
        }

        private class FileWatch : IDisposable
        {
            /// <summary>
            /// Name, directory, write and creation-time changes all raise events; the handler in
            /// Refresh separates deletes and renames from ordinary edits.
            /// </summary>
            private const NotifyFilters WatchedChanges = NotifyFilters.FileName | NotifyFilters.DirectoryName |
                NotifyFilters.LastWrite | NotifyFilters.CreationTime;

            private readonly IFileWatcher _watcher;
            private readonly string _sourceFile;

            public FileSystemEventHandler Changed;

            public FileWatch(string filePath,
                IFileSystem fileSystem)
            {
                _sourceFile = filePath;

                var directory = Path.GetDirectoryName(SourceFile);
                var fileName = Path.GetFileName(SourceFile);
                // Watches the file's own directory, filtered to the file's name, so other files in
                // that directory don't raise events.
                _watcher =
                    fileSystem.CreateFileSystemWatcher(directory, fileName, WatcherOptions.None);

                _watcher.NotifyFilter = WatchedChanges;
                _watcher.FileChanged += OnWatcherChanged;
            }

            public string SourceFile => _sourceFile;

            public void Start()
            {
                _watcher.Start();
            }

            public void Stop()
            {
                _watcher.Stop();
            }

            /// <summary>
            /// Stops the watcher before disposing it.
            /// </summary>
            public void Dispose()
            {
                Stop();
                _watcher.Dispose();
            }

            /// <summary>
            /// Re-raises the event with this FileWatch as the sender, so subscribers receive the
            /// wrapper rather than the underlying watcher.
            /// </summary>
            private void OnWatcherChanged(object sender, FileSystemEventArgs e)
            {
                Changed?.Invoke(this, e);
            }
        }
    }
}
