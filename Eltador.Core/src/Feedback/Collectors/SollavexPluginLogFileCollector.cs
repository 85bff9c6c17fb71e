using Eltador.FileSystem;
using Eltador.Logging.Collection.Win;

namespace Eltador.Feedback
{
    /// <summary>
    /// The Eltador plug-in logs, boot error logs and crash dumps of Sollavex.
    /// </summary>
    public sealed class SollavexPluginLogFileCollector : HostLogFileCollector
    {
        public SollavexPluginLogFileCollector(IFileSystemProvider fileSystemProvider)
            : base(new SollavexWinPluginLogFileCollector(fileSystemProvider))
        {
        }
    }
}
