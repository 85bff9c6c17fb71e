namespace Eltador.Sollavex.Plugin.Dispatching;

/// <summary>
/// Enables code to validate that it is running on the correct thread.
/// </summary>
public interface ICadThreadAccessVerifier
{
    /// <summary>
    /// Verifies that the current operation is performed on the main cad thread.
    /// </summary>
    void VerifyAccess();
}
