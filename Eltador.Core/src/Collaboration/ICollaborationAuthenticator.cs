using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Collaboration
{
	/// <summary>
	/// Describes an object that authenticates the user against a collaboration issue source.
	/// </summary>
	public interface ICollaborationAuthenticator
	{
		/// <summary>
		/// Gets a value indicating whether the user is authenticated.
		/// </summary>
		bool IsAuthenticated { get; }

		/// <summary>
		/// Authenticates the user, returning whether it succeeded.
		/// </summary>
		Task<bool> AuthenticateAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the name of the authenticated party.
		/// </summary>
		Task<string> GetAuthenticatedPartyAsync();

		/// <summary>
		/// Retracts the current authentication.
		/// </summary>
		void RetractAuthentication();
	}
}
