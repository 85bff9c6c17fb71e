/*
 * Creating embedded settings for a document is not available standalone and always throws
 * NotSupportedException.
 */
using Eltador.Cad.Documents;
using Eltador.EltadorSettings;

namespace Eltador.Host
{
    public class StandaloneEmbeddedSettingsProviderFactory : IEmbeddedSettingsProviderFactory
    {
        public IEmbeddedSettingsProvider CreateForDocument(ICadDocument document)
        {
            throw new System.NotSupportedException();
        }
    }
}
