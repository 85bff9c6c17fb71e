namespace Eltador.Versioning.Client
{
    /// <summary>
    /// The versioning service (product versions and update notices). The program registers it; none of its callers
    /// asks it anything yet.
    /// </summary>
    public interface IVersioningClient
    {
    }
}
