/*
 * Keeps a single optional center point as the tool's whole state. The transformation is a pure
 * translation to that point, it is read back from a transformation's translation column, and one
 * move action edits it.
 */
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System.Collections.Generic;

namespace Eltador.Sketchup.Plugin.Tools
{
    public class PositionedToolModel : ToolBaseModel
    {
        public dvec3? Center { get; set; }

        public override bool IsValid => Center.HasValue;

        public override dmat4 GetCurrentTransformation()
        {
            // With no center yet, this falls back to the origin and returns identity rather than
            // failing, so callers check IsValid first.
            return dmat4.Translate(Center ?? dvec3.Zero);
        }

        public override void InitializeFromTransformation(IModel model, dmat4 transformation)
        {
            Center = transformation.Column3.xyz;
        }

        public override IEnumerable<ToolAction> GetActions(ISketchup sketchup, ISketchupFactory sketchupFactory)
        {
            yield return new MovePointAction(sketchup, sketchupFactory, () => Center, x => Center = x);
        }
    }
}
