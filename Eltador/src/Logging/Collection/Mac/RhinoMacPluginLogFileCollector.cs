/*
 * A Mac collector for this host that adds no host-specific files, so only the diagnostic-report
 * folders scanned by the Mac base class are collected.
 */
using System.Collections.Generic;
using Eltador.FileSystem;

namespace Eltador.Logging.Collection.Mac
{
    public sealed class RhinoMacPluginLogFileCollector : MacPluginLogFileCollector
    {
        public RhinoMacPluginLogFileCollector(IFileSystemProvider filesystem) : base(filesystem, Constants.Rhino)
        {
        }

        protected override IEnumerable<LogFileData> GetHostAppLogFiles()
        {
            return System.Linq.Enumerable.Empty<LogFileData>();
        }
    }
}
