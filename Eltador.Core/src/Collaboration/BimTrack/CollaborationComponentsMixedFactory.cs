using System;
using Eltador.BimTrack.Integration;
using Eltador.Cad.Documents;
using Eltador.EltadorSettings;

namespace Eltador.Collaboration.Service
{
    /// <summary>
    /// Picks the issues provider and authenticator for the issue source the document's
    /// collaboration settings name: issues embedded in the document, or BIM Track with its sign-in.
    /// No part holds a BIM Track issues provider, so BIM Track documents get the fallback provider.
    /// (BootstrapperBase imports this namespace, Eltador.Collaboration.Service, for it.)
    /// </summary>
    public class CollaborationComponentsMixedFactory : ICollaborationIssuesProviderFactory, ICollaborationAuthenticatorFactory
    {
        private readonly IEmbeddedCollaborationIssuesProviderFactory _embeddedFactory;
        private readonly ICollaborationSettingsProvider _collaborationSettingsProvider;
        private readonly BimTrackOAuthProvider _bimTrackOAuthProvider;

        public CollaborationComponentsMixedFactory(IEmbeddedCollaborationIssuesProviderFactory embeddedFactory,
            ICollaborationSettingsProvider collaborationSettingsProvider, BimTrackOAuthProvider bimTrackOAuthProvider)
        {
            _embeddedFactory = embeddedFactory;
            _collaborationSettingsProvider = collaborationSettingsProvider;
            _bimTrackOAuthProvider = bimTrackOAuthProvider;
        }

        public ValueTuple<ICollaborationIssuesProvider, ICollaborationIssueValidator> CreateForDocument(ICadDocument document)
        {
            return _collaborationSettingsProvider.DocumentIssuesSource == CollaborationIssuesSource.Embedded
                ? (_embeddedFactory.CreateForDocument(document), new EmbeddedIssueValidator())
                : CreateFallbackForDocument(document);
        }

        public ValueTuple<ICollaborationIssuesProvider, ICollaborationIssueValidator> CreateFallbackForDocument(ICadDocument document)
        {
            return (new FallbackCollaborationIssuesProvider(document, _collaborationSettingsProvider.DocumentIssuesSource), new EmbeddedIssueValidator());
        }

        public ICollaborationAuthenticator CreateForCurrentConfiguration()
        {
            return CreateForIssueSource(_collaborationSettingsProvider.DocumentIssuesSource);
        }

        public ICollaborationAuthenticator CreateForIssueSource(CollaborationIssuesSource source)
        {
            return source == CollaborationIssuesSource.BimTrack ? _bimTrackOAuthProvider : new DummyCollaborationAuthenticator();
        }
    }
}
