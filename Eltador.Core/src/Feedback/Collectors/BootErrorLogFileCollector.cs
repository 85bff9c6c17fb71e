using Eltador.FileSystem;
using Eltador.Logging.Collection.Win;

namespace Eltador.Feedback
{
    /// <summary>
    /// The CLR boot error logs of the older format, which carry no host name.
    /// </summary>
    public sealed class BootErrorLogFileCollector : HostLogFileCollector
    {
        public BootErrorLogFileCollector(IFileSystemProvider fileSystemProvider)
            : base(new LegacyBootErrorLogFileCollector(fileSystemProvider))
        {
        }
    }
}
