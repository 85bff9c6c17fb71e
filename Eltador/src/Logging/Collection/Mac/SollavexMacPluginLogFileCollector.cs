using System.Collections.Generic;
using Eltador.FileSystem;

namespace Eltador.Logging.Collection.Mac
{
    /// <summary>
    /// Sollavex on macOS contributes no host files beyond the shared diagnostic reports.
    /// </summary>
    public sealed class SollavexMacPluginLogFileCollector : MacPluginLogFileCollector
    {
        public SollavexMacPluginLogFileCollector(IFileSystemProvider filesystem) : base(filesystem, Constants.Sollavex)
        {
        }

        protected override IEnumerable<LogFileData> GetHostAppLogFiles()
        {
            return System.Linq.Enumerable.Empty<LogFileData>();
        }
    }
}
