using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Account.Authentication;
using Eltador.ClickTracking;

namespace Eltador.UserAccounts
{
    /// <summary>
    /// Extends IAuthenticationManager with the account id, account action events and token
    /// retrieval.
    /// </summary>
    public interface IChaosAuthenticationManager : IAuthenticationManager
    {
        /// <summary>
        /// Equal to <see cref="IEltadorAccount.Id"/> when account API is used.
        /// </summary>
        string AccountId { get; }

        /// <summary>
        /// Raised after a user action has been auto-derived that changes the account state.
        /// </summary>
        event EventHandler<AccountUserAction>? AccountAction;

        /// <summary>
        /// Returns an authentication code of the type JSON web token (JWT).
        /// Returns null if the account is not signed in.
        /// Throws <see cref="OperationCanceledException"/> if the operation was cancelled.
        /// Other exceptions may be thrown depending on the account data backend and expired
        /// authentication credentials (e.g. <see cref="AccountAccessException"/>).
        /// </summary>
        Task<string?> GetAuthenticationTokenAsync(CancellationToken cancellationToken = default);
    }
}
