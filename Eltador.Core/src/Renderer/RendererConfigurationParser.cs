/*
 * Reads renderer configuration commands from a named .cfg file beside the renderer binaries folder
 * and yields one setting with an optional value per meaningful line. The public method resolves
 * the path and returns an empty sequence when the file is absent. Otherwise it hands the file's
 * lines to a lazy parser that strips '#' comments and splits each remaining line into a setting
 * and an optional value.
 */
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Logging;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Eltador.Renderer
{
    public class RendererConfigurationParser
    {
        #region Class RendererConfigurationCommand

        public class RendererConfigurationCommand
        {
            #region Public Properties

            public string Setting { get; }
            public string? Value { get; }

            #endregion

            #region Constructors

            public RendererConfigurationCommand(string setting, string? value)
            {
                Setting = setting;
                Value = value;
            }

            #endregion
        }

        #endregion

        #region Private Static Fields
        private static readonly char[] TokenSplitChars = { ' ' };
        #endregion

        #region Private Static Properties

        /// <summary>
        /// Only SystemPre and UserPre have names; any other RendererConfigurationFile value makes
        /// the lookup throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<RendererConfigurationFile, string> ConfigFileNames = new()
        {
            { RendererConfigurationFile.SystemPre, "systemPre.cfg" },
            { RendererConfigurationFile.UserPre, "userPre.cfg" },
        };

        #endregion

        #region Private Constants

        private const char CommentChar = '#';

        #endregion

        #region Private Fields

        private readonly IApplicationDirectories _applicationDirectories;
        private readonly IProjectSettings _projectSettings;
        private readonly IFileSystemProvider _fileSystemProvider;

        #endregion

        #region Constructor

        public RendererConfigurationParser(IApplicationDirectories applicationDirectories, IProjectSettings projectSettings, IFileSystemProvider fileSystemProvider)
        {
            _applicationDirectories = applicationDirectories;
            _projectSettings = projectSettings;
            _fileSystemProvider = fileSystemProvider;
        }

        #endregion

        #region Public Methods

        public IEnumerable<RendererConfigurationCommand> ParseConfigurationCommands(RendererConfigurationFile configFile)
        {
            // The '..' places the file in the parent of the renderer binaries folder; for example,
            // binaries in app/renderer resolve to app/systemPre.cfg.
            var cfgFilePath = Path.Combine(GetPathToRendererDll(), "..", ConfigFileNames[configFile]);
            if (!_fileSystemProvider.Exists(cfgFilePath))
            {
                return Enumerable.Empty<RendererConfigurationCommand>();
            }
            return ParseConfigurationCommands(_fileSystemProvider.ReadAllLines(cfgFilePath));
        }

        #endregion

        #region Private Methods

        private string GetPathToRendererDll()
        {
            return _applicationDirectories.PathToRendererBinaries;
        }

        /// <summary>
        /// Lazy: nothing runs until the result is enumerated, and a null array yields nothing.
        /// </summary>
        private IEnumerable<RendererConfigurationCommand> ParseConfigurationCommands(string[] configFileLines)
        {
            if (configFileLines == null)
            {
                yield break;
            }

            foreach (var line in configFileLines)
            {
                // Everything from the first '#' onward is dropped. The rest splits into at most
                // two tokens, so the value keeps its inner spaces: 'name a b' gives setting 'name'
                // and value 'a b'.
                var tokens = line.Split(CommentChar)[0].Split(TokenSplitChars, 2, System.StringSplitOptions.RemoveEmptyEntries);
                // Blank and comment-only lines give no tokens and are skipped; a lone word yields
                // a null Value.
                if (tokens.Any())
                {
                    yield return new RendererConfigurationCommand(setting: tokens[0],
                        value: tokens.Length == 2 ? tokens[1] : null);
                }
            }
        }

        #endregion
    }
}
