/*
 * Holds a center point, an optional target point and a roll angle about the center-to-target axis,
 * and turns them into a transformation matrix. It also hands out two point-moving actions that
 * read and write Center and Target through delegates. Once InitializeFromTransformation has stored
 * a starting matrix, GetCurrentTransformation rotates that stored matrix so that its local Z axis
 * follows the current center-to-target direction, and does not rebuild the orientation from
 * scratch.
 */
namespace Eltador.Sketchup.Plugin.Tools
{
    #region

    using System.Collections.Generic;

    using GlmSharp;

    using Eltador.Sketchup.Plugin.Tools.ToolActions;
    using Eltador.Sketchup.SketchupApi.Sketchup;

    #endregion

    /// <summary>
    ///     Represents a targeted object's transformation for use with models of tools.
    /// </summary>
    public class TargetedToolModel : ToolBaseModel
    {
        public dvec3? Center { get; set; }
        
        public dvec3? Target { get; set; }

        public double CenterTargetRotationAngle { get; set; }

        private dmat4? _oldTransformation;

        /// <summary>
        /// Only the center is needed; a model without a target still yields a transformation
        /// pointing down -Z.
        /// </summary>
        public override bool IsValid => Center.HasValue;

        public override dmat4 GetCurrentTransformation()
        {
            if (!Center.HasValue)
            {
                return dmat4.Identity;
            }

            dvec3 center = Center.Value;
            if (Target.HasValue)
            {
                dvec3 target = Target.Value;
                // No stored matrix means the model was never initialized from a transformation, so
                // the orientation is built from the center and the up direction target - center
                // alone.
                if (!_oldTransformation.HasValue)
                {
                    return Calculator.ArbitraryTransformationFromCenterUp(center, target - center);
                }
                
                //get old attributes
                dmat4 oldTransformation = _oldTransformation.Value;
                // UnitZ has w = 0, so this picks out the old local Z axis and leaves the
                // translation out.
                dvec3 oldDirection = (oldTransformation * dvec4.UnitZ).xyz;
                dvec3 oldCenter = oldTransformation.Column3.xyz;

                //compute new up direction
                dvec3 upVector = target - center;

                //compute rotation for gimble stabilization
                dvec3 rotationAxis = dvec3.Cross(oldDirection, upVector);
                // When the two directions are almost parallel their cross product is near zero and
                // gives no usable axis, so a tiny angle falls back to identity.
                double rotationAngle = ToolUtils.GetAngleBetween(oldDirection, upVector);
                dmat4 rotationMatrix = rotationAngle > 1e-05 ?
                    dmat4.Rotate(rotationAngle, rotationAxis) : dmat4.Identity;

                //compute gimble free rotation
                dmat4 rotateGimbleMatrix = dmat4.Identity;
                // The roll turns about the new up direction, so it spins the object around the
                // center-to-target line.
                if(!CenterTargetRotationAngle.Equals(0))
                    rotateGimbleMatrix = dmat4.Rotate(CenterTargetRotationAngle, upVector);

                // Read right to left: apply the old matrix, move the old center to the origin,
                // turn the old Z axis onto the new direction, roll, then move to the new center.
                return dmat4.Translate(center) * rotateGimbleMatrix * rotationMatrix * dmat4.Translate(-oldCenter) *
                    oldTransformation;
            }

            return Calculator.ArbitraryTransformationFromCenterUp(center, -dvec3.UnitZ);
        }

        public override void InitializeFromTransformation(IModel model, dmat4 transformation)
        {
            // Storing the matrix switches GetCurrentTransformation to its incremental branch from
            // now on.
            _oldTransformation = transformation;
            Center = transformation.Column3.xyz;
            // The target is where a ray from the center along the local Z axis hits the model, or
            // a fallback point when nothing is hit.
            Target = ToolUtils.GetTargetFromDirection(model,Center.Value, (transformation * dvec4.UnitZ).xyz);
            // The stored matrix already carries the full orientation, so any earlier roll is
            // dropped.
            CenterTargetRotationAngle = 0;
        }

        public void Move(IModel model, dmat4 transformation)
        {
            InitializeFromTransformation(model,transformation);
        }

        public override IEnumerable<ToolAction> GetActions(ISketchup sketchup, ISketchupFactory sketchupFactory)
        {
            // The first action edits Center and the second edits Target; both getters may return
            // null before the points exist.
            yield return new MovePointAction(sketchup, sketchupFactory,
                delegate { return Center; }, delegate(dvec3 x) { Center = x; });

            yield return new MovePointAction(sketchup, sketchupFactory,
                delegate { return Target; }, delegate(dvec3 x) { Target = x; });
        }
    }
}
