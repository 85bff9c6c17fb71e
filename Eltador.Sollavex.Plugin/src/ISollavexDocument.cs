using Eltador.Cad.Documents;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// A host document: the snapshot last read from the host, and live checks of its state.
    /// </summary>
    public interface ISollavexDocument : ICadDocument
    {
        Document Document { get; }

        (bool IsClosed, bool IsActive) GetRefreshedState();

        void VerifyAccess();
    }
}
