/*
 * Declares asynchronous calls: authentication by login and password returns a string, and the
 * other two each take a string access token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
    public interface ApiClientBase2
    {
        Task<string> AuthenticateAsync(string login, string password, CancellationToken cancellationToken = default(CancellationToken));
        Task<string[]> GetAssociatedLicenseKeysAsync(string accessToken);
        Task<Boolean> IsValidAsync(string accessToken);
    }
}
