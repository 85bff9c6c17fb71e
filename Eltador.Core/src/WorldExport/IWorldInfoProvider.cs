/*
 * Contract that asynchronously builds world information for a given CAD view.
 */
using Eltador.Cad.Views;
using System.Threading.Tasks;

namespace Eltador.WorldExport
{
    public interface IWorldInfoProvider
    {
        Task<WorldInfo> GetWorldInfoAsync(ICadView view);
    }
}
