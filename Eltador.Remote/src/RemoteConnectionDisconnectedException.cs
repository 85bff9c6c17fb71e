namespace Eltador.Remote
{
    using System;

    /// <summary>
    /// Exceptions of this type indicate that a request can no longer be fulfilled
    /// because the connection was broken.
    /// </summary>
    public class RemoteConnectionDisconnectedException : OperationCanceledException
    {
        private const string DefaultMessage = "Remote Connection Disconnected";
        
        /// <summary>
        /// Create a new exception, using a default exception message.
        /// </summary>
        public RemoteConnectionDisconnectedException() : base(DefaultMessage)
        {
        }

        public RemoteConnectionDisconnectedException(string message) : base(message)
        {
        }

        public RemoteConnectionDisconnectedException(Exception innerException)
            : base(DefaultMessage, innerException)
        {
        }
    }
}
