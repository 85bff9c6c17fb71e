/*
 * Windows base for plugin log collectors. It adds no platform-wide files, so each Windows host
 * collector supplies everything through its own host-specific override.
 */
using System.Collections.Generic;

namespace Eltador.Logging.Collection.Win
{
    public abstract class WindowsPluginLogFileCollector : PluginLogFileCollector
    {
        protected WindowsPluginLogFileCollector(FileSystem.IFileSystemProvider filesystem, Constants.CadConstants cadConstants) : base(filesystem, cadConstants)
        {
        }

        protected override IEnumerable<LogFileData> GetPlatformSpecificLogFiles()
        {
            return System.Linq.Enumerable.Empty<LogFileData>();
        }
    }
}
