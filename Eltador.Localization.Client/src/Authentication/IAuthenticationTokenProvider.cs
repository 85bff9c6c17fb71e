namespace Eltador.Authentication;

/// <summary>
/// Hands out the signed-in user's token for requests to a given host.
/// </summary>
public interface IAuthenticationTokenProvider
{
    /// <summary>
    /// The token for requests to <paramref name="domain"/>, or null when that host gets none.
    /// </summary>
    Task<string?> GetAuthenticationTokenAsync(string domain, CancellationToken cancellationToken = default);
}
