/*
 * Edits and previews a spherical light as a sphere whose radius grows with the logarithm of its
 * luminous intensity. It adds no handles of its own, so only the positioning model's actions
 * apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.Plugin.CustomObjects;
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Tools
{
    /// <summary>
    /// Strategy for <see cref="SphericalLight"/>.
    /// </summary>
    public class PointLightStrategy : GenericLightStrategy<SphericalLight, PositionedToolModel>
    {
        /// <summary>
        /// Radius floor in inches. It applies to intensities up to about 3.16, where twice log10
        /// equals 1.
        /// </summary>
        private const double MinRadius = 1d;

        /// <inheritdoc/>
        protected override string NameForDefinition => "Eltador.PointLight";

        /// <inheritdoc/>
        public override IEnumerable<ToolAction> CreateAdditionalEditTools(ISketchup sketchup, ISketchupFactory sketchupFactory)
        {
            return Enumerable.Empty<ToolAction>();
        }

        /// <inheritdoc/>
        public override CombinedVertexIndexBuffer CreateProxyGeometry()
        {
            return LightProxyGenerator.CreateSphere(CalculateRadius());
        }

        /// <inheritdoc/>
        public override BoundingBox GetProxyExtents()
        {
            double radius = CalculateRadius();

            return new BoundingBox
            {
                Minimum = new dvec3(-radius),
                Maximum = new dvec3(radius)
            };
        }

        /// <inheritdoc/>
        public override BoundingBox GetToolExtents()
        {
            return GetTransformedProxyExtents();
        }

        /// <inheritdoc/>
        public override void DrawTool(IView view)
        {
            DrawTransformedProxy(view);
        }

        private double CalculateRadius()
        {
            // Twice the base-10 logarithm: 1000 gives 6, 10 gives 2, and 1 gives 0, which the
            // floor raises to 1. Zero intensity gives negative infinity, which is also raised to
            // 1.
            return Math.Max(Math.Log10(Data.LuminousIntensity) * 2, MinRadius);
        }
    }
}
