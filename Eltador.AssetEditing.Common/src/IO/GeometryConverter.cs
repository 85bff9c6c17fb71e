/*
 * Converts a glTF geometry into an asset outline holding its points and triangle indices.
 */
namespace Eltador.AssetEditing.Common.IO
{
    public static class GeometryConverter
    {
        public static AssetOutline ToOutline(Gltf.GltfGeometry geometry)
        {
            return new AssetOutline { Points = geometry.Points, TriangleIndices = geometry.TriangleIndices };
        }
    }
}
