namespace Eltador.WebStandalone.Dto
{
    /// <summary>
    /// Owner of a package uploaded without an account: the license it was uploaded under and the user's id.
    /// </summary>
    public class UserIdentity
    {
        public UserIdentity(string licenseId, string userId)
        {
            LicenseId = licenseId;
            UserId = userId;
        }

        public string LicenseId { get; }

        public string UserId { get; }
    }
}
