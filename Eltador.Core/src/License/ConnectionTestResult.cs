namespace Eltador.License
{
    /// <summary>
    /// The outcome of a connection test and the text that explains it (the server's reply or the error).
    /// </summary>
    public class ConnectionTestResult
    {
        public ConnectionTestResult(ConnectionTestState state, string message)
        {
            State = state;
            Message = message;
        }

        public ConnectionTestState State { get; }

        public string Message { get; }
    }
}
