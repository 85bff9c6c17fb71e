/*
 * Builds an AssetOutline from a glTF geometry by assigning its Points and TriangleIndices directly
 * to the outline's matching properties.
 */
using Eltador.AssetEditing.Gltf;
using Eltador.FileFormats;

namespace Eltador.ContentTooling.Common.IO
{
    public static class GeometryConverter
    {
        public static AssetOutline ToOutline(GltfGeometry geometry)
        {
            return new AssetOutline
            {
                Points = geometry.Points,
                TriangleIndices = geometry.TriangleIndices
            };
        }
    }
}
