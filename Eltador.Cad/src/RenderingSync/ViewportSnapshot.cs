using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using ILiveViewport = Eltador.Cad.RenderingSync.ILiveViewport;

namespace Eltador.Cad.RenderingSync
{
    /// <summary>
    /// Information about the current snapshot state of a live viewport.
    /// </summary>
    public sealed class ViewportSnapshot
    {
        /// <summary>
        /// All three members are required, unlike the optional fields of ViewContent.
        /// </summary>
        public required ICadDocument Document { get; init; }
        public required Camera Camera { get; init; }
        public required SunPosition SunPosition { get; init; }
    }
}
