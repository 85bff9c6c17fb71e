using Eltador.FileSystem;
using Eltador.Logging.Collection.Win;

namespace Eltador.Feedback
{
    /// <summary>
    /// The Eltador plug-in logs, boot error logs and crash dumps of Revit.
    /// </summary>
    public sealed class RevitPluginLogFileCollector : HostLogFileCollector
    {
        public RevitPluginLogFileCollector(IFileSystemProvider fileSystemProvider)
            : base(new RevitWinPluginLogFileCollector(fileSystemProvider))
        {
        }
    }
}
