/*
 * Places a spotlight from a shared SpotLightModel that holds an optional center and target. The
 * model is the placement source and supplies the interactive handles, and an extra orbit tool
 * drives the model's center-target rotation angle. Bounds and drawing only happen once the center
 * exists. When the target also exists, it adds that point to the bounds and draws a dashed line
 * from the center to it.
 */
using System;
using System.Collections.Generic;
using GlmSharp;

namespace LightEditing
{
    /// <summary>
    /// Interactive spotlight.
    /// </summary>
    public class CenterTargetController : LightEditorBase
    {
        /// <summary>
        /// Stored only so EnumerateChildren can pass it to the model's handle enumeration.
        /// </summary>
        private readonly ToolHost toolHost;
        private readonly ExportTarget exportTarget;
        private SpotLightModel Model { get; } = new SpotLightModel();

        /// <summary>
        /// Initializes a new instance of the <see cref="CenterTargetController"/> class.
        /// </summary>
        /// <param name="toolHost">A tool host.</param>
        /// <param name="exportTarget">An export target.</param>
        /// <param name="shapeBuilder">A light shape builder.</param>
        public CenterTargetController(ToolHost toolHost, ExportTarget exportTarget, LightShapeBuilder shapeBuilder)
            : base(shapeBuilder)
        {
            this.toolHost = toolHost;
            this.exportTarget = exportTarget;
        }

        /// <inheritdoc />
        public override string LightName => StringTable.GetString2(5370);

        /// <inheritdoc />
        protected override LightModelBase PlacementSource { get { return this.Model; } }

        /// <inheritdoc />
        public override IEnumerable<InteractionTool> EnumerateLights()
        {
            // The method has no yield, so it throws as soon as it is called, not when the result
            // is enumerated.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override IEnumerable<InteractionTool> EnumerateChildren()
        {
            // The model's own handles are yielded lazily, before the orbit tool.
            foreach (InteractionTool tool in this.Model.EnumerateHandles(this.toolHost, this.exportTarget))
            {
                yield return tool;
            }

            // Each delegate reads the model when it is invoked, so the tool follows later changes.
            // The handle sits 15 units along local X of the current transform, and the angle is
            // read from and written straight back to the model.
            yield return new OrbitTool(
                () => this.Model.GetTransform(),
                () => vec3.UnitX * 15.0f,
                () => this.Model.CenterTargetRotationAngle,
                t => this.Model.CenterTargetRotationAngle = t);
        }

        /// <inheritdoc />
        public override BoundsBuilder CreateSnapshot()
        {
            // With no center yet there is nothing to bound, so callers get null and must handle
            // it.
            if (this.Model.Center.HasValue)
            {
                BoundsBuilder bounds = this.BuildLightHandle();
                if (this.Model.Target.HasValue)
                {
                    // Adding the target makes the bounds cover both ends of the center-target
                    // line.
                    bounds.AddPoint(this.Model.Target.Value);
                }

                return bounds;
            }

            return null;
        }

        /// <inheritdoc />
        public override void Initialize(Canvas canvas)
        {
            if (this.Model.Center.HasValue)
            {
                if (this.Model.Target.HasValue)
                {
                    vec3 u = this.Model.Center.Value;
                    vec3 v = this.Model.Target.Value;
                    // The bounds are extended before drawing so the whole dashed line fits the
                    // view.
                    canvas.ExtendBounds((dvec3)u, (dvec3)v);
                    canvas.SetLineStipple(DrawStyle.Dashed);
                    canvas.SetLineWidth(1);
                    canvas.DrawLine((dvec3)u, (dvec3)v);
                }

                // This runs whenever a center exists, even without a target.
                this.UpdateViewGeometry(canvas);
            }
        }
    }
}
