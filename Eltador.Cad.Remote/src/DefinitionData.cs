/*
 * Carries only a definition's id, fixed at initialization.
 */
namespace Eltador.Cad.Remote
{
  public class DefinitionData
  {
    public FlatWorldDefinitionId Id { get; init; }
  }
}
