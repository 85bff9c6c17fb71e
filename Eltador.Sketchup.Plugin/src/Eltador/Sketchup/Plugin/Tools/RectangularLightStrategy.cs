/*
 * Edits a rectangular light whose sizes are stored in meters and drawn in inches. Two resize
 * handles change Length along Y and Width along X, and a rotation handle turns the model about its
 * center-target angle. The proxy is a flat two-triangle rectangle. When the model has a target,
 * extents and drawing use a frustum reaching from the center to that target. Otherwise they fall
 * back to the base class's transformed proxy. Every edit replaces Data through a with expression
 * and assigns the new value back.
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
    public class RectangularLightStrategy : GenericLightStrategy<RectangularLight, TargetedToolModel>
    {
        /// <summary>
        /// Floor in inches for the proxy rectangle, so a light that is a few millimetres wide still
        /// gives a visible, non-degenerate shape.
        /// </summary>
        private const double MinLength = 2;
        /// <summary>
        /// Handle bounds are converted to inches because the resize actions work on inch sizes:
        /// 0.01 m is about 0.39 in and 3 m is about 118.1 in.
        /// </summary>
        private static readonly double MinLightSize = LengthUnitConverter.MeterToInch(0.01);
        private static readonly double MaxLightSize = LengthUnitConverter.MeterToInch(3);

        protected override string NameForDefinition => "Eltador.RectangularLight";

        public override IEnumerable<ToolAction> CreateAdditionalEditTools(ISketchup sketchup, ISketchupFactory sketchupFactory)
        {
            // Length handle. The size is read in inches and converted back to meters before it is
            // stored, and the action's transformation is then handed to Model.Move.
            yield return new ResizeAction(
                transformation: () => Model.GetCurrentTransformation(),
                size: () => LengthUnitConverter.MeterToInch(Data.Length),
                axis: dvec3.UnitY,
                min: MinLightSize,
                max: MaxLightSize,
                setSize: (transformation, size) =>
                {
                    // First resize the data of the CustomObject.
                    Data = Data with
                    {
                        Length = LengthUnitConverter.InchToMeter(size)
                    };

                    // Then, move according to the changed geometry.
                    Model.Move(sketchup.ActiveModel, transformation);
                });
            // Width handle, built the same way along X.
            yield return new ResizeAction(
                transformation: () => Model.GetCurrentTransformation(),
                size: () => LengthUnitConverter.MeterToInch(Data.Width),
                axis: dvec3.UnitX,
                min: MinLightSize,
                max: MaxLightSize,
                setSize: (transformation, size) =>
                {
                    // First resize the data of the CustomObject.
                    Data = Data with
                    {
                        Width = LengthUnitConverter.InchToMeter(size)
                    };

                    // Then, move according to the changed proxy.
                    Model.Move(sketchup.ActiveModel, transformation);
                });
            // The handle axis points along local Y, and its length comes from the light's length
            // in inches. The angle is read from and written to the model, not Data.
            yield return new RotationAction(
                currentTransformation: () => Model.GetCurrentTransformation(),
                getRotationAxis: () => dvec3.UnitY * GetRotationAxisLength(LengthUnitConverter.MeterToInch(Data.Length)),
                angle: () => Model.CenterTargetRotationAngle,
                setAngle: angle => Model.CenterTargetRotationAngle = angle);

            // Gives short lights a fixed 15 in handle and longer ones a quarter of their length.
            // At 60 in both branches give 15, so the length has no jump. For example, 1 m (39.37
            // in) gives 15, while 3 m (118.11 in) gives about 29.5.
            static double GetRotationAxisLength(double length)
            {
                if (length < 60)
                {
                    return 15;
                }
                else
                {
                    return length / 4;
                }
            }
        }

        public override CombinedVertexIndexBuffer CreateProxyGeometry()
        {
            // For example, a Width of 0.01 m becomes 0.39 in, which is raised to 2.
            double width = Math.Max(LengthUnitConverter.MeterToInch(Data.Width), MinLength);
            double length = Math.Max(LengthUnitConverter.MeterToInch(Data.Length), MinLength);

            // The light's length runs along Y even though the name says Z; the rectangle lies in
            // the z = 0 plane, centered on the origin.
            double halfX = width / 2;
            double halfZ = length / 2;
            dvec3[] vertices =
            [
                new dvec3(-halfX, -halfZ, 0),
                new dvec3(+halfX, -halfZ, 0),
                new dvec3(-halfX, +halfZ, 0),
                new dvec3(+halfX, +halfZ, 0),
            ];
            // The two triangles share the diagonal from vertex 0 to vertex 3 and have the same
            // winding.
            int[] indices =
            [
                0, 1, 3,
                0, 3, 2,
            ];

            return new CombinedVertexIndexBuffer
            {
                Vertices = vertices,
                Indices = indices,
            };
        }

        public override BoundingBox GetToolExtents()
        {
            // A target implies Center has been set, so Center.Value is read without a check.
            if (Model.Target is { } target)
            {
                dvec3 translation = target - Model.Center.Value;
                dmat4 transformation = Model.GetCurrentTransformation();
                // The frustum is sized by the light's width and length in inches, and its depth is
                // the center-to-target distance. It is built in local space and then bounded under
                // the current transformation.
                var extent = ToolUtils.CreateFrustumTriangles(LengthUnitConverter.MeterToInch(Data.Width),
                    LengthUnitConverter.MeterToInch(Data.Length),
                    translation.Length);
                return BoundingBox.Create(transformation, extent);
            }
            else
            {
                return GetTransformedProxyExtents();
            }
        }

        public override void DrawTool(IView view)
        {
            // Draws a dotted line from center to target, then the frustum outline, then its filled
            // faces, each using the same local frustum mapped by the current transformation.
            if (Model.Target is { } target)
            {
                dvec3 center = Model.Center.Value;

                view.SetColorFromLine(center, target);
                view.SetLineStipple(LineStipplePattern.SketchUpDotsPattern);
                view.SetLineWidth(1);
                view.DrawLine(center, target);

                dmat4 transformation = Model.GetCurrentTransformation();
                dvec3 translation = target - center;

                var frustumPolyLine = ToolUtils
                    .CreateFrustumPolyLine(LengthUnitConverter.MeterToInch(Data.Width),
                        LengthUnitConverter.MeterToInch(Data.Length),
                        translation.Length)
                    .Select(x =>
                    {
                        // w = 1 so the translation part of the matrix is applied to each point.
                        dvec4 result = transformation * new dvec4(x, 1);
                        return result.xyz;
                    })
                    .ToArray();

                // The stipple is set again here so the outline is dotted like the center line.
                view.SetLineStipple(LineStipplePattern.SketchUpDotsPattern);
                view.SetDrawingColor(ToolUtils.HighlightEdgeColor);
                view.DrawPolyline(frustumPolyLine);

                var frustumTriangles = ToolUtils.CreateFrustumTriangles(LengthUnitConverter.MeterToInch(Data.Width),
                        LengthUnitConverter.MeterToInch(Data.Length),
                        translation.Length)
                    .Select(x =>
                    {
                        dvec4 result = transformation * new dvec4(x, 1);
                        return result.xyz;
                    })
                    .ToArray();
                view.SetDrawingColor(ToolUtils.HighlightColor);
                view.DrawTriangles(frustumTriangles);
            }
            else
            {
                // With no target there is no frustum, so only the proxy is drawn.
                DrawTransformedProxy(view);
            }
        }
    }
}
