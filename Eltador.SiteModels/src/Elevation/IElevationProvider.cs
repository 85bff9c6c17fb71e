/*
 * Declares an asynchronous, cancellable source of elevation data for a bounding box.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.SiteModels.Elevation {
    public interface IElevationProvider {
        Task<ElevationData> GetElevationMeshAsync(BoundingBox boundingBox, CancellationToken cancellationToken);
    }
}
