using Eltador.FileSystem;
using Eltador.Logging.Collection.Win;

namespace Eltador.Feedback
{
    /// <summary>
    /// The Eltador plug-in logs, boot error logs and crash dumps of Sketchup.
    /// </summary>
    public sealed class SketchupPluginLogFileCollector : HostLogFileCollector
    {
        public SketchupPluginLogFileCollector(IFileSystemProvider fileSystemProvider)
            : base(new SketchupWinPluginLogFileCollector(fileSystemProvider))
        {
        }
    }
}
