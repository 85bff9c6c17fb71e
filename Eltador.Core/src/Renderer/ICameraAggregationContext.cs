/*
 * Disposable context whose task, when awaited, yields a SetCameraResult.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Renderer
{
    public interface ICameraAggregationContext
        : IDisposable
    {
        Task<SetCameraResult> CameraResultTask { get; }
    }
}
