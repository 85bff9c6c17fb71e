namespace Eltador.UserAccount.Client;

/// <summary>
/// One licence of the account as the user-account service lists it.
/// </summary>
public class LicenseData
{
    public string Id { get; set; }

    public string Key { get; set; }
}
