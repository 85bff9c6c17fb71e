/*
 * Dumps the current world tree to a GraphML file in a "World Dumps" folder under the temp company
 * directory, then tries to open it. The file is named after the active renderer document, and an
 * index one above the highest existing index for that name is appended. The graph is built by
 * WorldGraphBuilder from the root instance and written by GraphMlSerializer with
 * WorldGraphAttributeProvider. The file is then handed to the process provider.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Renderer;
using Eltador.WorldExport.Dump;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Eltador.WorldExport
{
    public class WorldGraphDebugger
    {
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly IFileSystemProvider _fileSystem;
        private readonly IModifiableWorldTree _worldTree;
        private readonly ILogger _logger;
        private readonly Execution.IProcessProvider _processProvider;

        private readonly string _dumpDir;

        public WorldGraphDebugger(IO.ICompanyDirectoryProvider directoryProvider, IRendererActiveDocumentObserver rendererActiveDocumentObserver, IFileSystemProvider fileSystem, IModifiableWorldTree worldTree, ILogger logger, Execution.IProcessProvider processProvider)
        {
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _fileSystem = fileSystem;
            _worldTree = worldTree;
            _logger = logger;
            _processProvider = processProvider;

            // The folder is computed once at construction, so every dump made by this object goes
            // to the same place.
            _dumpDir = Path.Combine(directoryProvider.GetCompanyDirectory(TempPath.GetTempPath()), "World Dumps");
        }

        public void DumpAndOpenCurrentWorldGraph()
        {
            var root = _worldTree.RootInstance;
            if (root is null)
            {
                _logger.LogDebug("No existing world graph, skipping dump");
                return;
            }

            // The name is chosen before the directory exists. GetNextFileNameIndex handles a
            // missing directory by starting at index 0.
            var fileName = GetNextFileName();
            PrepareDirectory(fileName);

            _logger.LogDebug($"Writing current world graph to \"{fileName}\"");
            WriteGraphMl(root, fileName);

            try
            {
                // Only Win32Exception is swallowed, so a failed launch still leaves the dump on
                // disk. Other exceptions propagate.
                _processProvider.Start(fileName);
            }
            catch (Win32Exception)
            {
                // silently ignore failures to open the file
            }
        }

        private void PrepareDirectory(string path)
        {
            var dir = Path.GetDirectoryName(path);
            if (!_fileSystem.DirectoryExists(dir))
            {
                _fileSystem.CreateDirectory(dir);
            }
        }

        private void WriteGraphMl(ExportedModelInstance node, string fileName)
        {
            var graph = WorldGraphBuilder.CreateFrom(node);
            using (var stream = _fileSystem.OpenWrite(fileName))
            {
                GraphMlSerializer.Serialize(graph, new WorldGraphAttributeProvider(), stream);
            }
        }

        private string GetNextFileName()
        {
            string name;
            var source = _rendererActiveDocumentObserver.Source;
            // The document name is preferred, then the file name of its path without extension,
            // then a fixed placeholder. Invalid filename characters are removed first.
            if (!string.IsNullOrWhiteSpace(source?.Name))
            {
                name = $"{FilenameSanitizer.RemoveInvalidFilenameChars(source.Name)}.graphml";
            }
            else if (!string.IsNullOrWhiteSpace(source?.Filepath))
            {
                name = $"{FilenameSanitizer.RemoveInvalidFilenameChars(Path.GetFileNameWithoutExtension(source.Filepath))}.graphml";
            }
            else
            {
                name = "[unknown].graphml";
            }

            var candidateName = Path.Combine(_dumpDir, name);

            return GetNextFileNameIndex(candidateName);
        }

        private string GetNextFileNameIndex(string fileName)
        {
            var dirName = Path.GetDirectoryName(fileName);
            var ext = Path.GetExtension(fileName);
            var baseName = Path.GetFileNameWithoutExtension(fileName);

            var index = 0;

            if (_fileSystem.DirectoryExists(dirName))
            {
                // The wildcard matches any file that starts with the base name, so the suffixes
                // are checked again below.
                var existingFilenames = _fileSystem.EnumerateFiles(dirName, $"{baseName}*{ext}", SearchOption.TopDirectoryOnly);

                foreach (var existingFilename in existingFilenames)
                {
                    var filenameWithoutExtension = Path.GetFileNameWithoutExtension(existingFilename);
                    // Example: with base "Plan" and Plan000, Plan002 and Plan-copy present, the
                    // indices are 0 and 2 and "-copy" is skipped because it does not parse, so the
                    // result is Plan003.graphml. With no matching files the result is
                    // Plan000.graphml.
                    if (filenameWithoutExtension.Length <= baseName.Length ||
                        !int.TryParse(filenameWithoutExtension.Substring(baseName.Length), out var existingIndex))
                    {
                        continue;
                    }

                    index = Math.Max(index, existingIndex + 1);
                }
            }

            // D3 pads to at least three digits, so index 1000 is written as 1000.
            return Path.Combine(dirName, $"{baseName}{index:D3}{ext}");
        }
    }
}
