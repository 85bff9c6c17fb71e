/*
 * A definitions dictionary that raises DefinitionAdded after each write through its own indexer,
 * whether the id is new or already present.
 */
using System.Diagnostics.CodeAnalysis;
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

public class SimpleComponentDefinitions : Dictionary<ExportId, ExportedModelDefinition>, IComponentDefinitions
{
	public new ExportedModelDefinition this[ExportId id]
	{
		get => base[id];
		set
		{
			base[id] = value;
			DefinitionAdded?.Invoke(this, EventArgs.Empty);
		}
	}
	
	public event EventHandler DefinitionAdded;
}
