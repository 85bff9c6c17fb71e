/*
 * Record identifying, by its entity path, what a delete operation removes.
 */
using Eltador.WorldExport;

namespace Eltador.Assets.Modification
{
	public record DeleteOperation : IEntityPathOperation
	{
		public EntityPath EntityPath { get; init; }
	}
}
