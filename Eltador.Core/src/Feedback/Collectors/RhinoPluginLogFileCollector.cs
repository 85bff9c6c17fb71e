using Eltador.FileSystem;
using Eltador.Logging.Collection.Win;

namespace Eltador.Feedback
{
    /// <summary>
    /// The Eltador plug-in logs, boot error logs and crash dumps of Rhino.
    /// </summary>
    public sealed class RhinoPluginLogFileCollector : HostLogFileCollector
    {
        public RhinoPluginLogFileCollector(IFileSystemProvider fileSystemProvider)
            : base(new RhinoWinPluginLogFileCollector(fileSystemProvider))
        {
        }
    }
}
