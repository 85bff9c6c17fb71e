/*
 * Sets camera parameters synchronously or asynchronously with optional transition flags. It also
 * strips roll, checks whether full position and orientation can be set, and opens a disposable
 * aggregation context.
 */
using System.Threading.Tasks;

using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public interface IRendererCameraSetter
    {
        bool CanSetFullPositionAndOrientation(EltadorAPI.CameraParams camera);

        /// <summary>
        /// transitionFlags = default gives the zero value of CameraTransitionFlags.
        /// </summary>
        void Set(EltadorAPI.CameraParams camera, CameraTransitionFlags transitionFlags = default);

        Task<SetCameraResult> SetAsync(EltadorAPI.CameraParams camera, CameraTransitionFlags transitionFlags = default);

        void StripRollFromCurrentCamera(CameraTransitionFlags transitionFlags = default);

        ICameraAggregationContext OpenCameraAggregationContext();
    }
}
