/*
 * Rebuilds a light's matrix from a base matrix captured by SetTransform, a Center position, and
 * yaw and roll angles applied about the base's own axes. SetTransform and Update reset both angles
 * to zero, so the angles only count once they are set after the latest call. Animate's drag tool
 * moves Center alone.
 */
using System;
using System.Collections.Generic;
using GlmSharp;

namespace LightEditing
{
    public class YawRollTransform : LightModelBase
    {
        private System.Nullable<GlmSharp.vec3> center;
        private double yawAngle;
        private double rollAngle;
        private GlmSharp.mat4 baseTransform = GlmSharp.mat4.Identity;

        public YawRollTransform() { }

        // Properties
        public System.Nullable<GlmSharp.vec3> Center 
        { 
            get => center; 
            set => center = value; 
        }

        public double YawAngle
        {
            get => yawAngle;
            set => yawAngle = value;
        }

        /// <summary> Roll Angle indicated by radiant. </summary>
        public double RollAngle
        {
            get => rollAngle;
            set => rollAngle = value;
        }

        public override GlmSharp.mat4 GetTransform()
        {
            // With no Center there is nothing to place, so the identity matrix is returned.
            if (Center is vec3 position)
            {
                var rollTransform = GlmSharp.mat4.Identity;
                if (!RollAngle.Equals(0.0))
                {
                    // UnitX has w = 0, so the base's translation drops out and only its local X
                    // direction remains as the roll axis. The angle is cast to float and taken in
                    // radians.
                    var rollAxis = (baseTransform * GlmSharp.vec4.UnitX).xyz;
                    rollTransform = GlmSharp.mat4.Rotate(
                        (float)RollAngle,
                        rollAxis
                        );
                }

                var yawTransform = GlmSharp.mat4.Identity;
                if (!YawAngle.Equals(0.0))
                {
                    // The yaw axis is the base's local Z direction, found the same way.
                    var yawAxis = (baseTransform * GlmSharp.vec4.UnitZ).xyz;
                    yawTransform = GlmSharp.mat4.Rotate(
                        (float)YawAngle,
                        yawAxis
                        );
                }

                // The base matrix is applied first, and its origin (column w) is then moved to the
                // world origin. Yaw, then roll, rotate about that point before translating to
                // Center. Right after SetTransform, Center equals that origin p and both angles
                // are zero, so Translate(p) * Translate(-p) * base gives back the base matrix.
                return GlmSharp.mat4.Translate(position)
                    * rollTransform
                    * yawTransform
                    * GlmSharp.mat4.Translate(-(baseTransform * GlmSharp.vec4.UnitW).xyz)
                    * (baseTransform);
            }
            return GlmSharp.mat4.Identity;
        }

        public override void SetTransform(
            SketchupModel converter, 
            mat4 transform)
        {
            // Center takes the base's translation and both angles restart at zero, so GetTransform
            // reproduces this transform exactly.
            baseTransform = transform;
            Center = transform.Column3.xyz;
            RollAngle = 0.0;
            YawAngle = 0.0;
        }
        public void Update(
            SketchupModel converter,
            mat4 transform)
        {
            SetTransform(converter, transform);
        }

        public IEnumerable<InteractionTool> Animate(
            ToolHost host,
            ExportTarget target)
        {
            yield return new SnapDragTool(
                host,
                target,
                () => Center,
                value => Center = value
                );
        }
    }
}
