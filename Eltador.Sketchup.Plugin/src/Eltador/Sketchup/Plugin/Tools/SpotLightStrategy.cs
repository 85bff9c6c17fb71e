/*
 * Edits a spot light with a single handle at the target. It sets the beam angle from the circle
 * radius at the target distance, clamped between 16 and 90 degrees. With a target, extents and
 * drawing use a cone from center to target. Without one, they fall back to the proxy cone, whose
 * length comes from luminous intensity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.CustomObjects;
using Eltador.ExtensionMethods;
using Eltador.Sketchup.Plugin.CustomObjects;
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using Eltador.UnitConversion;
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Tools
{
    public class SpotLightStrategy : GenericLightStrategy<SpotLight, TargetedToolModel>
    {
        /// <summary>
        /// Beam angles are held in radians.
        /// </summary>
        private static readonly double MaxBeamAngle = Calculator.DegreeToRadian(90);
        private static readonly double MinBeamAngle = Calculator.DegreeToRadian(16);

        protected override string NameForDefinition => "Eltador.SpotLight";

        public override IEnumerable<ToolAction> CreateAdditionalEditTools(ISketchup sketchup, ISketchupFactory sketchupFactory)
        {
            // Radius is distance · tan(angle / 2): at 100 in with 90° it is 100 in. Setting it
            // inverts this, so radius 10 at distance 100 gives about 11.4°, which is clamped up to
            // 16°.
            yield return new ChangeRadiusAction(
                radius: () => ComputeBaseRadius() * Math.Tan(Data.BeamAngle / 2),
                setRadius: radius =>
                {
                    double baseRadius = ComputeBaseRadius();
                    double beamAngle = (Math.Atan2(radius, baseRadius) * 2).Clamp(MinBeamAngle, MaxBeamAngle);

                    Data = Data with { BeamAngle = beamAngle };
                },
                center: () => Model.Target!.Value,
                axis: () => Model.Target!.Value - Model.Center!.Value);
        }

        /// <summary>
        /// Needs both Target and Center. If they coincide the distance is 0, and any positive
        /// radius then maps to 180°, which the clamp cuts to 90°.
        /// </summary>
        private double ComputeBaseRadius()
        {
            return (Model.Target!.Value - Model.Center!.Value).Length;
        }

        public override CombinedVertexIndexBuffer CreateProxyGeometry()
        {
            // Length comes from intensity, and the cone radius from that length and the beam
            // angle, with 16 segments.
            double lengthFactor = LightProxyGenerator.CalculateLengthFromIntensity(Data.LuminousIntensity);
            double coneRadius = LightProxyGenerator.CalculateConeRadius(lengthFactor, Data.BeamAngle);
            return LightProxyGenerator.CreateCone(lengthFactor, coneRadius, 16);
        }

        public override BoundingBox GetProxyExtents()
        {
            double lengthFactor = LightProxyGenerator.CalculateLengthFromIntensity(Data.LuminousIntensity);
            double coneRadius = LightProxyGenerator.CalculateConeRadius(lengthFactor, Data.BeamAngle);
            // The proxy cone opens along +Z from the origin, so the box spans 0 to its length in
            // Z.
            return BoundingBox.Create(new[]
            {
                new dvec3(-coneRadius, -coneRadius, 0),
                new dvec3(+coneRadius, +coneRadius, lengthFactor)
            });
        }

        public override BoundingBox GetToolExtents()
        {
            if (Model.Target is { } target)
            {
                dvec3 from = Model.Center!.Value;
                dvec3 to = target;
                dmat4 transformation = Model.GetCurrentTransformation();

                double length = (to - from).Length;
                double radius = length * Math.Tan(Data.BeamAngle / 2);
                // Uses the same length, radius and 64 segments as DrawTool, so the extents match
                // what is drawn.
                var extent = ToolUtils.CreateConeTriangleFan(length, radius, 64);
                return BoundingBox.Create(transformation, extent);
            }
            else
            {
                return GetTransformedProxyExtents();
            }
        }

        public override void DrawTool(IView view)
        {
            if (Model.Target is { } target)
            {
                dvec3 from = Model.Center!.Value;
                dvec3 to = target;

                view.SetColorFromLine(from, to);
                view.SetLineStipple(LineStipplePattern.SketchUpDotsPattern);
                view.SetLineWidth(1);
                view.DrawLine(from, to);

                dmat4 transformation = Model.GetCurrentTransformation();

                double length = (to - from).Length;
                double radius = length * Math.Tan(Data.BeamAngle / 2);
                var frustum = ToolUtils.CreateConeTriangleFan(length, radius, 64)
                    .Select(x =>
                    {
                        dvec4 result = transformation * new dvec4(x, 1);
                        return result.xyz;
                    })
                    .ToArray();
                view.SetDrawingColor(ToolUtils.HighlightColor);
                view.DrawTriangleFan(frustum);
                view.SetDrawingColor(ToolUtils.HighlightEdgeColor);
                // In a triangle fan the first point is the shared hub, so skipping it leaves only
                // the rim for the outline.
                view.DrawPolyline(frustum.Skip(1).ToArray());
            }
            else
            {
                DrawTransformedProxy(view);
            }
        }
    }
}
