/*
 * Supplies model location data; fallbackToIp is true when callers omit it.
 */
using System.Threading.Tasks;

namespace Eltador.SiteContext
{
    public interface IModelLocationDataProvider
    {
        Task<ModelLocationData> GetModelLocationDataAsync(bool fallbackToIp = true);
    }
}
