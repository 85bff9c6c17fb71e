namespace Eltador.Materials
{
  /// <summary>
  /// Default values of a material's reflective settings, as the renderer's default material has them.
  /// </summary>
  internal static class MaterialDefaults
  {
    public const float Metallic = 0.0f;

    public const float Specular = 0.5f;
  }
}
