/*
 * Carries a CAD create operation unchanged until execution converts its transformation.
 */
namespace Eltador.Rhino.Plugin.Assets
{
  using CadAssets = Eltador.Cad.Assets;

  public class TopLevelCreateOperation : TopLevelOperation
  {
    public CadAssets.CreateOperation Operation { get; init; }
  }
}
