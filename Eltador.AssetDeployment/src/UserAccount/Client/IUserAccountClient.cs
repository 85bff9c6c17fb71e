namespace Eltador.UserAccount.Client;

/// <summary>
/// The user's account as far as licensing needs it.
/// </summary>
public interface IUserAccountClient
{
    /// <summary>
    /// The licence keys bound to the account the access token belongs to.
    /// </summary>
    Task<string[]> GetAssociatedLicenseKeysAsync(string accessToken);
}
