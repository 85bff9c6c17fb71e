/*
 * Two serializable transformation styles; METRIC is zero, so it is the default value.
 */
namespace Eltador.Materials.Gui.Textures
{
  [System.Serializable]
  public enum TransformationStyle
  {
    METRIC, FACTOR
  }
}
