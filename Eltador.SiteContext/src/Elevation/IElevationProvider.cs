/*
 * Contract for fetching the elevation mesh that covers a bounding box.
 */
namespace Eltador.SiteContext.Elevation;

using System.Threading;
using System.Threading.Tasks;

public interface IElevationProvider
{
    Task<ElevationData> GetElevationMeshAsync(BoundingBox boundingBox, CancellationToken cancellationToken);
}
