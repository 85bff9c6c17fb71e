using System.Threading.Tasks;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.RenderingSync;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// One live rendering of a host document: started by a full export, ended by closing it.
    /// </summary>
    public interface ISollavexRenderingSession : ICadRenderingSession
    {
        Task ExecuteFullExportOnDocumentAsync(ISollavexDocument document);

        Task<ExportedWorld> ExportViewAndRestoreViewStateAsync(ISollavexView view);

        Task CloseAsync();
    }
}
