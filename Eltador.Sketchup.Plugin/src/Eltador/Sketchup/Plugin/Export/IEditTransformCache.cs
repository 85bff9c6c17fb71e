/*
 * Returns a double-precision 4x4 edit transform for a given entities host.
 */
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Export;

public interface IEditTransformCache
{
    dmat4 GetEditTransform(IEntitiesHost entitiesHost);
}
