/*
 * Builds a placement from a base transformation snapshot plus a new center and roll and yaw angles
 * layered on top of it. InitializeFromTransformation, or Move, which calls it, stores the
 * snapshot, takes the center from it and resets both angles. GetCurrentTransformation rebuilds the
 * full matrix from this state each time, so with zero angles and an unchanged center it gives back
 * the snapshot.
 */
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System.Collections.Generic;

namespace Eltador.Sketchup.Plugin.Tools
{
    public class RotatedToolModel : ToolBaseModel
    {
        /// <summary>
        /// Stays identity until the first InitializeFromTransformation, so the angle axes default
        /// to world X and Z.
        /// </summary>
        private dmat4 _oldTransformation = dmat4.Identity;

        public dvec3? Center { get; set; }

        public double YawAngle { get; set; }

        public double RollAngle { get; set; }

        public override bool IsValid => Center.HasValue;

        public override dmat4 GetCurrentTransformation()
        {
            if (Center.HasValue)
            {
                var translation = Center.Value;

                // Roll rotates around the local X axis, transformed using the old transformation.
                var upVector = (_oldTransformation * dvec4.UnitX).xyz;
                var rotationUp = dmat4.Identity;
                // An exact zero skips the rotation call and leaves identity.
                if (!RollAngle.Equals(0))
                    rotationUp = dmat4.Rotate(RollAngle, upVector);

                // Yaw rotates around the local Z axis, transformed using the old transformation.
                var sideVector = (_oldTransformation * dvec4.UnitZ).xyz;
                var rotationSide = dmat4.Identity;
                if (!YawAngle.Equals(0))
                    rotationSide = dmat4.Rotate(YawAngle, sideVector);

                // Read right to left: the snapshot is applied, its own translation is removed, yaw
                // and then roll are applied about the snapshot's Z and X axes through the origin,
                // and finally the result is moved to Center.
                return dmat4.Translate(translation)
                       * rotationUp
                       * rotationSide
                       * dmat4.Translate(-(_oldTransformation * dvec4.UnitW).xyz)
                       * _oldTransformation;
            }
            // Without a center there is no placement, so identity is returned.
            return dmat4.Identity;
        }

        public override void InitializeFromTransformation(IModel model, dmat4 transformation)
        {
            _oldTransformation = transformation;
            // The current center is taken from the translation column, which matches the
            // snapshot's origin.
            Center = transformation.Column3.xyz;
            RollAngle = 0;
            YawAngle = 0;
        }

        public void Move(IModel model, dmat4 transformation)
        {
            InitializeFromTransformation(model, transformation);
        }

        public override IEnumerable<ToolAction> GetActions(ISketchup sketchup, ISketchupFactory sketchupFactory)
        {
            yield return new MovePointAction(sketchup, sketchupFactory, () => Center, x => Center = x);
        }
    }
}
