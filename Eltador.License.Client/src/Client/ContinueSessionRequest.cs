namespace Eltador.License.Client
{
    /// <summary>
    /// The heartbeat of a running session.
    /// </summary>
    public class ContinueSessionRequest
    {
        public string SessionKey { get; set; }
    }
}
