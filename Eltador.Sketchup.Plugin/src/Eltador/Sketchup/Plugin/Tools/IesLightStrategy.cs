/*
 * Edits and previews an IES light as a cone. The cone's length grows with luminous intensity, and
 * its radius follows a fixed 60-degree beam angle. One rotation handle is bound to the model's
 * center-target rotation angle. The cone is always drawn, and a dashed aim line is added when a
 * target exists.
 */
using System.Collections.Generic;
using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.Plugin.CustomObjects;
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Tools
{
    /// <summary>
    /// Strategy for <see cref="IesLight"/>.
    /// </summary>
    public class IesLightStrategy : GenericLightStrategy<IesLight, TargetedToolModel>
    {
        /// <summary>
        /// Beam angle used only to size the proxy cone, converted from degrees to radians.
        /// </summary>
        private static readonly double IesBeamAngle = Calculator.DegreeToRadian(60d);

        /// <inheritdoc/>
        protected override string NameForDefinition => "Eltador.SpotLight";

        /// <inheritdoc/>
        public override IEnumerable<ToolAction> CreateAdditionalEditTools(
            ISketchup sketchup,
            ISketchupFactory sketchupFactory)
        {
            // The handle sits 15 units along local X, and reading or writing goes straight to the
            // model's angle without touching Data.
            yield return new RotationAction(
                () => Model.GetCurrentTransformation(),
                () => dvec3.UnitX * 15d,
                () => Model.CenterTargetRotationAngle,
                angle => { Model.CenterTargetRotationAngle = angle; });
        }

        /// <inheritdoc/>
        public override CombinedVertexIndexBuffer CreateProxyGeometry()
        {
            double length = LightProxyGenerator.CalculateLengthFromIntensity(Data.LuminousIntensity);
            double radius = LightProxyGenerator.CalculateConeRadius(length, IesBeamAngle);

            return LightProxyGenerator.CreateConeSegments(length, radius, 8);
        }

        /// <inheritdoc/>
        public override BoundingBox GetProxyExtents()
        {
            // The cone opens along local +Z from the origin. The box therefore spans zero to the
            // length in Z and plus or minus the radius in X and Y.
            double length = LightProxyGenerator.CalculateLengthFromIntensity(Data.LuminousIntensity);
            double radius = LightProxyGenerator.CalculateConeRadius(length, IesBeamAngle);

            return new BoundingBox
            {
                Minimum = new dvec3(-radius, -radius, 0),
                Maximum = new dvec3(radius, radius, length)
            };
        }

        /// <inheritdoc/>
        public override BoundingBox GetToolExtents()
        {
            BoundingBox localExtents = GetTransformedProxyExtents();
            // The target point is added untransformed to the already transformed proxy box, which
            // covers the far end of the aim line drawn to it.
            if (Model.Target is dvec3 rawForward)
            {
                localExtents += rawForward;
            }

            return localExtents;
        }

        /// <inheritdoc/>
        public override void DrawTool(IView view)
        {
            if (Model.Target is dvec3 rawForward)
            {
                dvec3 center = Model.Center.Value;

                view.SetColorFromLine(center, rawForward);
                view.SetLineStipple(LineStipplePattern.ShortRampingDashes);
                view.SetLineWidth(1);
                view.DrawLine(center, rawForward);
            }

            // The proxy is drawn with or without a target, unlike the disk strategy, which swaps
            // it for a frustum.
            DrawTransformedProxy(view);
        }
    }
}
