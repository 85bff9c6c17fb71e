/*
 * Pairs an entity, or its id, with its host.
 */
namespace Eltador.Sketchup.Plugin.Export
{
	using SketchupApi;
	using SketchupApi.Sketchup;

	public record HostedEntity(IEntity Entity, IEntitiesHost Host);

	/// <summary>
	/// Equality compares id and host together.
	/// </summary>
	public record HostedEntityId(EntityId Id, IEntitiesHost Host);
}
