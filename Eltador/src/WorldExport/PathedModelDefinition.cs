using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

public class PathedModelDefinition
{
	public required ExportedModelDefinition Definition { get; init; }
	// We are interested in EntityPath, as this type is just more lightweight compared to TreePath, which contains definition ids as well
	public required EntityPath Path { get; init; }
	public required EvaluatedEntityPath EvaluatedPath { get; init; }
}
