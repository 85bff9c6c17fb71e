/*
 * Holds a grass material's texture type index, height and height variation.
 */
namespace Eltador.AssetEditing.Gltf
{
  /// <summary>
  /// glTF material grass parameters.
  /// </summary>
  public class GltfGrassParams
  {
    public int GrassTextureType { get; set; }

    public float GrassHeight { get; set; }

    public float GrassHeightVariation { get; set; }
  }
}
