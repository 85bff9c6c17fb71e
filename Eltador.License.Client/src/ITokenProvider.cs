/*
 * Declares exchanging a username and password for an AuthToken asynchronously, with an optional
 * cancellation token; TokenClient implements it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
	public interface ITokenProvider
	{
		Task<AuthToken> RequestTokenAsync(string        username,
		                                                                           string        password,
		                                                                           CancellationToken cancellationToken = default);
	}
}
