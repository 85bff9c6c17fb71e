namespace Eltador.License
{
    /// <summary>
    /// Describes the outcome of a test evaluating the status of a connection.
    /// </summary>
    public enum ConnectionTestState
    {
        Ok,

        Error
    }
}
