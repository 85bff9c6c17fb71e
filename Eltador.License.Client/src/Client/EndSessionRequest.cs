namespace Eltador.License.Client
{
    /// <summary>
    /// Gives the seat of a session back.
    /// </summary>
    public class EndSessionRequest
    {
        public string SessionKey { get; set; }
    }
}
