/*
 * Authenticator that never authenticates: IsAuthenticated stays false, authentication yields
 * false, the authenticated party is null, and retracting throws NotSupportedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Collaboration
{
    public class DummyCollaborationAuthenticator : ICollaborationAuthenticator
    {
        public bool IsAuthenticated { get; }

        public Task<bool> AuthenticateAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        public Task<string> GetAuthenticatedPartyAsync()
        {
            return Task.FromResult((string)null);
        }

        public void RetractAuthentication()
        {
            throw new NotSupportedException();
        }
    }
}
