/*
 * Contract that asynchronously supplies the model location data.
 */
using System.Threading.Tasks;

namespace Eltador.SiteContext
{
    public interface IModelLocationDataProvider
    {
        Task<ModelLocationData> GetModelLocationDataAsync();
    }
}
