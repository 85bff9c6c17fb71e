/*
 * Declares login with credentials that returns an AuthStatus, a readable current status, an event
 * that carries an AuthStatus, and a call that clears the held token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
	public interface IAuthenticationService
	{
		event Action<AuthStatus> AuthenticationStatusChanged;

		/// <summary>
		///     Authenticates the user against the remote server asynchronously.
		/// </summary>
		Task<AuthStatus>
		                         AuthenticateAsync(string            login,
		                                           string            password,
		                                           CancellationToken cancellationToken = default);

		void                     ClearAuthenticationToken();
		/// <summary>
		/// Read-only; callers cannot set it directly.
		/// </summary>
		AuthStatus AuthenticationStatus { get; }
	}
}
