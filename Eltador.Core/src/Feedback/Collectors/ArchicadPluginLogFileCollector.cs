using Eltador.FileSystem;
using Eltador.Logging.Collection.Win;

namespace Eltador.Feedback
{
    /// <summary>
    /// The Eltador plug-in logs, boot error logs and crash dumps of Archicad.
    /// </summary>
    public sealed class ArchicadPluginLogFileCollector : HostLogFileCollector
    {
        public ArchicadPluginLogFileCollector(IFileSystemProvider fileSystemProvider)
            : base(new ArchicadWinPluginLogFileCollector(fileSystemProvider))
        {
        }
    }
}
