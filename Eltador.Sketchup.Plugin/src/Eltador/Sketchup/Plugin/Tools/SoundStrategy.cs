/*
 * Implements the custom-object strategy for a sound source placed by a positioned model. Two
 * radius handles edit the full-volume and zero-volume distances while keeping the full-volume
 * distance no larger than the zero-volume one. The proxy is a flat speaker outline that grows with
 * volume. Drawing turns it toward the camera and adds translucent disks for the two distances.
 * Placement writes Data into a new component definition inside one named model operation and then
 * instances it at the current transformation. Distances are stored in meters and converted to
 * inches for all geometry.
 */
using System;
using System.Collections.Generic;
using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.Plugin.CustomObjects;
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System.IO;
using System.Linq;
using Eltador.Localization;
using Eltador.UnitConversion;

namespace Eltador.Sketchup.Plugin.Tools
{
    public class SoundStrategy : ICustomObjectStrategy
    {
        private readonly CustomObjectSerializer _customObjectSerializer;

        public SoundStrategy(CustomObjectSerializer customObjectSerializer)
        {
            _customObjectSerializer = customObjectSerializer;
        }

        public PositionedToolModel Model { get; } = new PositionedToolModel();

        /// <summary>
        /// Starts as null and must be assigned before any member that reads it runs.
        /// </summary>
        public Sound Data { get; set; } = null!;

        CustomObject ICustomObjectStrategy.Data => Data;

        ToolBaseModel ICustomObjectStrategy.Model => Model;

        public IEnumerable<ToolAction> CreateAdditionalEditTools(ISketchup sketchup, ISketchupFactory sketchupFactory)
        {
            // The full-volume handle points along +Z. Raising it past the zero-volume distance
            // pushes that distance up too: setting full to 5 m while zero is 3 m makes both 5 m.
            yield return new ChangeRadiusAction(
                radius: () => LengthUnitConverter.MeterToInch(Data.DistanceAtFullVolume),
                setRadius: radius =>
                {
                    // The handle reports inches; Data holds meters.
                    radius = LengthUnitConverter.InchToMeter(radius);
                    Data = Data with
                    {
                        DistanceAtFullVolume = radius,
                        DistanceAtZeroVolume = Math.Max(Data.DistanceAtZeroVolume, radius)
                    };
                },
                center: () => Model.Center!.Value,
                axis: () => dvec3.UnitZ);
            // The zero-volume handle points along -Z. Lowering it below the full-volume distance
            // pulls that distance down, so the two stay ordered.
            yield return new ChangeRadiusAction(
                radius: () => LengthUnitConverter.MeterToInch(Data.DistanceAtZeroVolume),
                setRadius: radius =>
                {
                    radius = LengthUnitConverter.InchToMeter(radius);
                    Data = Data with
                    {
                        DistanceAtZeroVolume = radius,
                        DistanceAtFullVolume = Math.Min(Data.DistanceAtFullVolume, radius)
                    };
                },
                center: () => Model.Center!.Value,
                axis: () => -dvec3.UnitZ);
        }

        public CombinedVertexIndexBuffer CreateProxyGeometry()
        {
            double size = GetSize();
            return CreateSpeakerContour(size);
        }

        public BoundingBox GetProxyExtents()
        {
            double size = GetSize();
            // DrawTool rotates the outline about Z, so its ±2·size X extent can swing into Y. Both
            // X and Y therefore get 2·size, and Z gets the outline's ±3·size.
            var vec = new dvec3(2 * size, 2 * size, 3 * size);
            return new BoundingBox { Minimum = -vec, Maximum = vec };
        }

        private double GetSize()
        {
            const double defaultSpeakerSize = 2; // inch
            const double speakerSizeShare = 20;
            // Size in inches is 2 plus one twentieth of the volume. For example, Volume 60 gives 5
            // in, and Volume 0 gives the 2 in default.
            return defaultSpeakerSize + Data.Volume / speakerSizeShare;
        }

        private CombinedVertexIndexBuffer CreateSpeakerContour(double size)
        {
            // The outline lies in the y = 0 plane, with vertex 0 at the origin as the shared
            // corner of every triangle.
            double x = 2 * size;
            // Create the contour of a typical speaker
            dvec3[] vertices =
            [
                new dvec3(0, 0, 0),
                new dvec3(-x, 0, +size),
                new dvec3(0, 0, +size),
                new dvec3(+x, 0, +3 * size),
                new dvec3(-x, 0, -size),
                new dvec3(0, 0, -size),
                new dvec3(+x, 0, -3 * size),
            ];

            // Six triangles fan around vertex 0, walking the rim 1, 2, 3, 6, 5, 4 and back to 1.
            int[] indices =
            [
                0, 2, 1,
                0, 3, 2,
                0, 6, 3,
                0, 5, 6,
                0, 4, 5,
                0, 1, 4
            ];

            return new CombinedVertexIndexBuffer
            {
                Vertices = vertices,
                Indices = indices,
            };
        }

        public BoundingBox GetToolExtents()
        {
            // Reserved space calculated as the bounding box of the realized proxy plus the area the sound may actually fill around it.
            var extents = GetProxyExtents();
            // The zero-volume radius widens the box in X and Y only, leaving the proxy's Z extent
            // unchanged.
            double radius = LengthUnitConverter.MeterToInch(Data.DistanceAtZeroVolume);
            var add = new dvec3(radius, radius, 0);
            var addExtents = new BoundingBox
            {
                Minimum = -add,
                Maximum = add
            };

            // The box is built around the origin and only then moved to Center, which must already
            // be set.
            var sum = extents + addExtents;
            return BoundingBox.Translate(sum, Model.Center!.Value);
        }

        public void DrawTool(IView view)
        {
            // The proxy should always be viewed facing the active viewer.
            var transformation = Model.GetCurrentTransformation() * GetBillboardRotation(view);

            // The indexed proxy is expanded into a plain triangle vertex list, and each point is
            // mapped with w = 1 through the model and billboard transformation.
            var proxyTriangles = CreateProxyGeometry()
                .ToVertexBuffer()
                .Select(x =>
                {
                    dvec4 result = transformation * new dvec4(x, 1);
                    return result.xyz;
                })
                .ToArray();

            view.SetDrawingColor(ToolUtils.HighlightColor);
            view.DrawTriangles(proxyTriangles);

            // Full-volume disk with 32 segments, drawn in translucent red in the same
            // camera-facing frame.
            var diskPoints = ToolUtils.CreateDiskFan(
                    LengthUnitConverter.MeterToInch(Data.DistanceAtFullVolume),
                    32)
                .Select(x =>
                {
                    dvec4 result = transformation * new dvec4(x, 1);
                    return result.xyz;
                })
                .ToArray();
            view.SetDrawingColor(new gvec4<byte>(255, 0, 0, 35));
            view.DrawTriangleFan(diskPoints);

            // Ring between the full-volume and zero-volume distances, drawn in translucent green.
            var outerPoints = ToolUtils.CreateOuterDisk(
                    LengthUnitConverter.MeterToInch(Data.DistanceAtFullVolume),
                    LengthUnitConverter.MeterToInch(Data.DistanceAtZeroVolume),
                    32)
                .Select(x =>
                {
                    dvec4 result = transformation * new dvec4(x, 1);
                    return result.xyz;
                })
                .ToArray();
            view.SetDrawingColor(new gvec4<byte>(0, 255, 0, 35));
            view.DrawTriangles(outerPoints);
        }

        public IComponentInstance CreateDefinitionAndInstance(IModel model)
        {
            // Creating the definition and the instance inside one named operation groups them as a
            // single model change.
            return model.RunOperation(SketchUp.Objects_Sound_Place_Name, () =>
            {
                // Only the file name of the sound path goes into the definition name, not its
                // directories.
                string definitionName = $"Eltador.SoundSource {Path.GetFileName(Data.SoundFilepath)}";
                IComponentDefinition definition = model.CreateDefinition(definitionName);
                // Data is written into the definition before the instance is created from it.
                _customObjectSerializer.Write(definition, Data);

                dmat4 transformation = Model.GetCurrentTransformation();
                return model.CreateInstance(definition, transformation);
            });
        }

        /// <summary>
        /// Only the camera direction's X and Y are used, so looking up or down does not tilt the
        /// proxy. For example, direction (0, 1, z) gives theta 0, and (1, 0, z) gives −π/2.
        /// </summary>
        public static dmat4 GetBillboardRotation(IView view)
        {
            var forward = view.Camera.Direction;
            // The forward vector gives us two of the three angles we need to rotate around.
            // However, the proxy's "forward" is the Y axis, meaning that we need to rotate the speaker shape,
            // which is oriented along the Z axis, by 90 degrees - but after we've rotated it in the other two dimensions.
            // But, as we only need the rotation and then rotate around one axis,
            // we can just rotate around the Z axis (instead of along the forward axis, for example), and be done with it.
            double theta = -Math.Atan2(forward.x, forward.y);

            return dmat4.RotateZ(theta);
        }
    }
}
