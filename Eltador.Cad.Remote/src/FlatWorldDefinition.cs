/*
 * Pairs a definition id with its exported model content; both are set only at initialization.
 */
using System.Collections.Immutable;
using ExportedWorld = Eltador.Cad.ExportedWorld;

namespace Eltador.Cad.Remote
{
  public class FlatWorldDefinition
  {
    public FlatWorldDefinitionId Id { get; init; }
    public ExportedWorld.ExportedModelContent Content { get; init; }
  }
}
