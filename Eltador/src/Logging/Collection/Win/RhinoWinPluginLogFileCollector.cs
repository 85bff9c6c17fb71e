/*
 * A Windows collector for this host that adds no host-specific files; its whole contribution is
 * empty.
 */
using System.Collections.Generic;
using Eltador.FileSystem;

namespace Eltador.Logging.Collection.Win
{
    public sealed class RhinoWinPluginLogFileCollector : WindowsPluginLogFileCollector
    {
        public RhinoWinPluginLogFileCollector(IFileSystemProvider filesystem) : base(filesystem, Constants.Rhino)
        {
        }

        protected override IEnumerable<LogFileData> GetHostAppLogFiles()
        {
            return System.Linq.Enumerable.Empty<LogFileData>();
        }
    }
}
