/*
 * Embedded view providers are not available standalone: both creating and removing one for a
 * document throw NotSupportedException.
 */
using Eltador.Cad.Documents;
using Eltador.EltadorViews;

namespace Eltador.Host
{
    public class StandaloneEmbeddedEltadorViewsProviderFactory : IEmbeddedEltadorViewsProviderFactory
    {
        public IEmbeddedEltadorViewsProvider CreateForDocument(ICadDocument document)
        {
            throw new System.NotSupportedException();
        }

        public void RemoveForDocument(ICadDocument document)
        {
            throw new System.NotSupportedException();
        }
    }
}
