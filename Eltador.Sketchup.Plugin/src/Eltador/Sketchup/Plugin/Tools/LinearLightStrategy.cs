/*
 * Edits and previews a linear light as a 16-segment cylinder of fixed radius lying along local Y.
 * It has a resize handle for the length and two rotation handles for roll and yaw. The strategy
 * reads no target, so its tool extents and drawing are just the transformed proxy.
 */
using System.Collections.Generic;
using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.Plugin.CustomObjects;
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Tools
{
    /// <summary>
    /// Strategy for <see cref="LinearLight"/>.
    /// </summary>
    public class LinearLightStrategy : GenericLightStrategy<LinearLight, RotatedToolModel>
    {
        /// <summary>
        /// Fixed proxy thickness in inches; only the length comes from the record.
        /// </summary>
        private const double CylinderRadius = 1d;
        private static readonly double MinLightSize = 0.01d.MeterToInch();
        private static readonly double MaxLightSize = 3d.MeterToInch();

        /// <inheritdoc/>
        protected override string NameForDefinition => "Eltador.LinearLight";

        /// <inheritdoc/>
        public override IEnumerable<ToolAction> CreateAdditionalEditTools(
            ISketchup sketchup,
            ISketchupFactory sketchupFactory)
        {
            // Unlike the disk handle, the size here is the full length along local Y, so nothing
            // is halved. A 40-inch drag stores 40 inches converted to meters.
            yield return new ResizeAction(
                () => Model.GetCurrentTransformation(),
                () => Data.Length.MeterToInch(),
                dvec3.UnitY,
                MinLightSize,
                MaxLightSize,
                (transformation, size) =>
                {
                    Data = Data with { Length = size.InchToMeter() };

                    Model.Move(sketchup.ActiveModel, transformation);
                });
            // The roll handle sits 15 units up local Z, and the yaw handle below sits on local X.
            // Both change only model angles.
            yield return new RotationAction(
                () => Model.GetCurrentTransformation(),
                () => dvec3.UnitZ * 15d,
                () => Model.RollAngle,
                angle => { Model.RollAngle = angle; });
            yield return new RotationAction(
                () => Model.GetCurrentTransformation(),
                () => dvec3.UnitX * 15d,
                () => Model.YawAngle,
                angle => { Model.YawAngle = angle; });
        }

        /// <inheritdoc/>
        public override CombinedVertexIndexBuffer CreateProxyGeometry()
        {
            return LightProxyGenerator.CreateCylinder(Data.Length.MeterToInch(), CylinderRadius, 16);
        }

        /// <inheritdoc/>
        public override BoundingBox GetProxyExtents()
        {
            // The cylinder is centered on the origin: a length of 80 inches spans Y from -40 to
            // 40, while X and Z span the fixed radius.
            double half = Data.Length.MeterToInch() / 2d;
            var halfSize = new dvec3(CylinderRadius, half, CylinderRadius);

            return new BoundingBox
            {
                Minimum = -halfSize,
                Maximum = halfSize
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
    }
}
