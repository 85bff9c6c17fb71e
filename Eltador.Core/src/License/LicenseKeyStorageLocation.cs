/*
 * Key storage places; None = 0 comes first, so a default value means None.
 */
namespace Eltador.License
{
    public enum LicenseKeyStorageLocation
    {
        None,

        LocalCurrentUser,

        LocalMachine,

        Account
    }
}
