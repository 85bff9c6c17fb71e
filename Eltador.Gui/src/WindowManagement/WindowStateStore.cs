using System;
using System.Collections.Generic;
using System.IO;
using Eltador.FileSystem;
using Newtonsoft.Json;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// Keeps the placement of windows between sessions, one entry per window kind, in a JSON file
    /// of the company directory. A file that cannot be read or written is logged and treated as
    /// empty, so windows then open at their default place.
    /// </summary>
    public class WindowStateStore
    {
        private const string FileName = "WindowStates.json";

        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;
        private readonly string _filePath;
        private readonly object _lock = new object();
        private Dictionary<string, WindowPlacement> _states;

        public WindowStateStore(IFileSystemProvider fileSystemProvider, ILogger logger, string companyDirectory)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
            _filePath = Path.Combine(companyDirectory, FileName);
        }

        /// <summary>
        /// The stored placement of the window kind, or null when none was stored.
        /// </summary>
        public WindowPlacement Load(string windowKey)
        {
            lock (_lock)
            {
                return GetStates().TryGetValue(windowKey, out WindowPlacement placement) ? placement : null;
            }
        }

        public void Save(string windowKey, WindowPlacement placement)
        {
            lock (_lock)
            {
                Dictionary<string, WindowPlacement> states = GetStates();
                states[windowKey] = placement;
                try
                {
                    _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(_filePath));
                    _fileSystemProvider.WriteAllText(_filePath, JsonConvert.SerializeObject(states, Formatting.Indented));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    _logger.LogException(e, $"Window states could not be saved to {_filePath}.", LogLevel.Warning);
                }
            }
        }

        private Dictionary<string, WindowPlacement> GetStates()
        {
            if (_states != null)
            {
                return _states;
            }
            _states = new Dictionary<string, WindowPlacement>();
            try
            {
                if (_fileSystemProvider.Exists(_filePath))
                {
                    _states = JsonConvert.DeserializeObject<Dictionary<string, WindowPlacement>>(_fileSystemProvider.ReadAllText(_filePath))
                              ?? _states;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
            {
                _logger.LogException(e, $"Window states could not be read from {_filePath}.", LogLevel.Warning);
            }
            return _states;
        }
    }
}
