using System;
using Eltador.Cad.Materials;
using Rhino.Render;

namespace Eltador.Rhino.Plugin.Materials
{
    /// <summary>
    /// A Rhino render material as the renderer side sees it.
    /// </summary>
    public interface IRhinoMaterial : ICadMaterial
    {
        RenderMaterial RenderMaterial { get; }

        /// <summary>Id of the render material instance (the key of the exported material).</summary>
        Guid EltadorRenderMaterialInstanceId { get; }
    }
}
