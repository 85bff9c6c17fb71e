/*
 * Extension and suffix strings used to name glTF model files.
 */
namespace Eltador.FileFormats;

public static class ModelFileExtensions
{
    public const string GltfExtension = ".gltf";

    public const string BufferExtension = ".bin";

    public const string PhysGltfSuffix = "_phys";
}
