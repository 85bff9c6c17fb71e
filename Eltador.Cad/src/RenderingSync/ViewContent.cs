/*
 * Bundle of optional view parts (world handle, camera, sun position and global section planes),
 * each left null when not given.
 */
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Sounds;
using Eltador.Cad.Views;
using ILiveViewport = Eltador.Cad.RenderingSync.ILiveViewport;

namespace Eltador.Cad.RenderingSync
{
    public sealed class ViewContent
    {
        public IFlatWorldHandle? World { get; init; }
        public Camera? Camera { get; init; }
        public SunPosition? SunPosition { get; init; }
        public GlobalSectionPlanes? GlobalSectionPlanes { get; init; }
    }
}
