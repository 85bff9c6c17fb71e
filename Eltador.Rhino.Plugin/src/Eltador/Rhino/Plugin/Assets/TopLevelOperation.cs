/*
 * Base for deferred document edits; OperationIndex attributes failures to source operations.
 */
namespace Eltador.Rhino.Plugin.Assets
{
  public abstract class TopLevelOperation
  {
    public int OperationIndex { get; init; }
  }
}
