using System.Threading.Tasks;
using Eltador.UserAccount.Client;

namespace Eltador.Host
{
    /// <summary>
    /// The standalone user never signs in (see <see cref="StandaloneChaosAuthenticationManager"/>),
    /// so no account binds licence keys to it: the list is always empty and no request is sent.
    /// </summary>
    public class StandaloneWebDevUserAccountClient : IUserAccountClient
    {
        public Task<string[]> GetAssociatedLicenseKeysAsync(string accessToken)
        {
            return Task.FromResult(new string[0]);
        }
    }
}
