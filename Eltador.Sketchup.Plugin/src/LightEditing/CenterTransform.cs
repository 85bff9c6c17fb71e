/*
 * Keeps an optional position and turns it into a pure translation matrix. Setting a transform
 * keeps only its translation, so rotation and scale are lost, and Animate gives one drag tool that
 * reads and writes Center.
 */
using GlmSharp;

namespace LightEditing 
{
    public class CenterTransform : LightModelBase
    {
        public CenterTransform() {}

        private System.Nullable<GlmSharp.vec3> center;
        public System.Nullable<GlmSharp.vec3> Center 
        { 
            get => center; 
            set => center = value; 
        }

        public override GlmSharp.mat4 GetTransform()
        {
            var currentCenter = Center;
            // A null Center translates by zero, which yields the identity matrix.
            return GlmSharp.mat4.Translate(currentCenter ?? GlmSharp.vec3.Zero);
        }

        public override void SetTransform(SketchupModel converter, GlmSharp.mat4 transform)
        {
            // Column3.xyz is the translation part of the matrix. The converter argument is not
            // used.
            Center = transform.Column3.xyz;
        }

        public System.Collections.Generic.IEnumerable<InteractionTool> Animate(ToolHost host, ExportTarget target)
        {
            yield return new SnapDragTool(host, target, () => Center, value => Center = value);
        }
    }
}
