/*
 * BinaryWriter that uses UTF-8, carries the context that assigns object ids, and provides the
 * KeepAlive callback that WriteReference calls for every non-null object it writes.
 */
namespace Eltador.Remote
{
    using System;
    using System.IO;
    using System.Text;

    public class RemoteBinaryWriter : BinaryWriter
    {
        public IRemoteContext Context { get; }
        
        public Action<object> KeepAlive { get; }

        public RemoteBinaryWriter(
            IRemoteContext context, Action<object> keepAlive, Stream output, bool suppressDisposal)
            : base(output, Encoding.UTF8, suppressDisposal)
        {
            Context = context;
            KeepAlive = keepAlive;
        }
    }
}
