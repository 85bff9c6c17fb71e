/*
 * Returns the identity matrix for every host and tracks nothing.
 */
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
	public class DummyEditTransformCache : IEditTransformCache
	{
		public dmat4 GetEditTransform(IEntitiesHost entitiesHost) => dmat4.Identity;
	}
}
