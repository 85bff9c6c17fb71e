/*
 * Edits and previews a disk-shaped area light. Its proxy is a flat disk in the local XY plane, and
 * a resize handle changes the disk's diameter. Once the model has a target, the tool draws a
 * dashed aim line and a conical frustum reaching the target instead of the proxy. Sizes on the
 * record are in meters and are converted to inches for all geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.Plugin.CustomObjects;
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Tools
{
    /// <summary>
    /// Strategy for <see cref="DiskLight"/>.
    /// </summary>
    public class DiskLightStrategy : GenericLightStrategy<DiskLight, TargetedToolModel>
    {
        /// <summary>
        /// Proxy radius floor in inches: a smaller record radius still draws and bounds a disk of
        /// this size, but the frustum uses the unclamped radius.
        /// </summary>
        private const double MinRadius = 1d;
        /// <summary>
        /// Resize limits, given as 0.01 and 3 meters and converted to inches to match the handle's
        /// units.
        /// </summary>
        private static readonly double MinLightSize = 0.01d.MeterToInch();
        private static readonly double MaxLightSize = 3d.MeterToInch();

        /// <inheritdoc/>
        protected override string NameForDefinition => "Eltador.DiskLight";

        /// <inheritdoc/>
        public override IEnumerable<ToolAction> CreateAdditionalEditTools(ISketchup sketchup, ISketchupFactory sketchupFactory)
        {
            // The handle works on the diameter along local X, so the getter doubles the radius and
            // the setter halves it. Dragging to 20 inches stores a radius of 10 inches, converted
            // to meters. The with expression replaces Data with a copy instead of changing it, and
            // the new transformation is then applied to the active model.
            yield return new ResizeAction(
                () => Model.GetCurrentTransformation(),
                () => Data.LightSourceRadius.MeterToInch() * 2d,
                dvec3.UnitX,
                MinLightSize,
                MaxLightSize,
                (transformation, size) =>
                {
                    Data = Data with { LightSourceRadius = (size / 2d).InchToMeter() };

                    Model.Move(sketchup.ActiveModel, transformation);
                });
        }

        /// <inheritdoc/>
        public override CombinedVertexIndexBuffer CreateProxyGeometry()
        {
            return LightProxyGenerator.CreateDisk(Math.Max(Data.LightSourceRadius.MeterToInch(), MinRadius), 16);
        }

        /// <inheritdoc/>
        public override BoundingBox GetProxyExtents()
        {
            double radius = Math.Max(Data.LightSourceRadius.MeterToInch(), MinRadius);
            var halfSize = new dvec3(radius, radius, 0);

            return new BoundingBox
            {
                Minimum = -halfSize,
                Maximum = halfSize
            };
        }

        /// <inheritdoc/>
        public override BoundingBox GetToolExtents()
        {
            if (Model.Target is dvec3 target)
            {
                // The frustum is built in local space from the center-to-target distance and the
                // light radius. Its world bounds then come from the current transformation.
                dvec3 rawForward = target - Model.Center.Value;
                dmat4 transformation = Model.GetCurrentTransformation();

                dvec3[] vertices = ToolUtils.CreateConicalFrustumTriangles(rawForward.Length, Data.LightSourceRadius.MeterToInch());

                return BoundingBox.Create(transformation, vertices);
            }

            return GetTransformedProxyExtents();
        }

        /// <inheritdoc/>
        public override void DrawTool(IView view)
        {
            if (Model.Target is dvec3 target)
            {
                dvec3 center = Model.Center.Value;

                view.SetColorFromLine(center, target);
                view.SetLineStipple(LineStipplePattern.ShortRampingDashes);
                view.SetLineWidth(1);
                view.DrawLine(center, target);

                view.SetDrawingColor(ToolUtils.HighlightColor);
                dmat4 transformation = Model.GetCurrentTransformation();
                double length = (target - center).Length;
                // Local frustum vertices become homogeneous points with w = 1 so the
                // transformation's translation applies, then they are reduced back to xyz.
                dvec3[] vertices = ToolUtils.CreateConicalFrustumTriangles(length, Data.LightSourceRadius.MeterToInch())
                    .Select(x => (transformation * new dvec4(x, 1)).xyz)
                    .ToArray();
                view.DrawTriangles(vertices);
            }
            else
            {
                DrawTransformedProxy(view);
            }
        }
    }
}
