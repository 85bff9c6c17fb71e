/*
 * Edits a disk light shaped as a cylinder that spans from a center point to a target point, with
 * the radius held in a SketchupDiskLight. A SpotLightModel holds those points and the placement
 * transform. EnumerateLights yields only the model's handles, while EnumerateChildren also adds a
 * slider that sets the radius. Bounds and preview both place the same cylinder mesh with the
 * model's transform. The slider exchanges the diameter through the correction callbacks, and the
 * radius is half of that value.
 */
using Eltador.Sketchup.Plugin.Export;
using GlmSharp;
using System.Collections.Generic;
using System.Linq;

namespace LightEditing
{
    /// <summary>
    /// Tool for drawing a disk light
    /// </summary>
    public class DiskLightTool : LightEditorBase
    {
        private readonly ToolHost m_tool;
        private readonly ExportTarget m_exportLogic;

        /// <summary>
        /// Constructor
        /// </summary>
        public DiskLightTool(ToolHost tool, ExportTarget exportLogic, LightShapeBuilder shapeBuilder)
            : base(shapeBuilder)
        {
            m_tool = tool;
            m_exportLogic = exportLogic;
            LightData = new SketchupDiskLight();
        }

        // Slider range in m
        private static readonly double IesMinimumDistanceFromBoundaryAsMeters = 0.01.FromInchesToMeters();
        /// <summary>
        /// Slider bounds: 0.01 inch is 0.000254 m and 3 inches is 0.0762 m, so the diameter can
        /// range from about 0.25 mm to 76 mm.
        /// </summary>
        private static readonly double IesMaximumDistanceFromBoundaryAsMeters = 3.0.FromInchesToMeters();

        /// <summary>
        /// Live preview model which is also used to track the viewport
        /// </summary>
        private SpotLightModel Model { get; } = new SpotLightModel();

        /// <summary>
        /// Live model used for placing the light
        /// </summary>
        protected override LightModelBase PlacementSource => Model;

        /// <summary>
        /// Name used for the group etc.
        /// </summary>
        public override string LightName => ComponentStrings.DiskLight;

        /// <summary>
        /// Light data
        /// </summary>
        public SketchupDiskLight DiskLight => (SketchupDiskLight)LightData;

        #region Implementation of LightEditorBase

        /// <summary>
        /// Handles for editing the light
        /// </summary>
        public override IEnumerable<InteractionTool> EnumerateLights()
        {
            // The radius slider is left out here, so a ChainedTool built on this light steps only
            // through the placement handles.
            return Model.EnumerateHandles(m_tool, m_exportLogic);
        }

        /// <summary>
        /// Handles for editing the light, followed by the radius slider
        /// </summary>
        public override IEnumerable<InteractionTool> EnumerateChildren()
        {
            foreach (var handle in Model.EnumerateHandles(m_tool, m_exportLogic))
            {
                yield return handle;
            }
            // The slider works along the local X axis of the model transform. It reads the
            // diameter from GetCorrectionDistance and writes back through SetCorrectedLightData,
            // clamped to the range above.
            yield return new AxisSliderTool(GetCorrectionMatrix, GetCorrectionDistance, vec3.UnitX, IesMinimumDistanceFromBoundaryAsMeters, IesMaximumDistanceFromBoundaryAsMeters, SetCorrectedLightData);
        }

        /// <summary>
        /// Bounds of the light shape
        /// </summary>
        public override BoundsBuilder CreateSnapshot()
        {
            // A full cylinder is only possible once both points exist; until then the bounds come
            // from the generic light handle.
            if (Model.Center != null && Model.Target != null)
            {
                var result = new BoundsBuilder();
                // The length of this difference is the cylinder height; center (0,0,0) and target
                // (0,0,2) give a height of 2.
                var diff = Model.Target.Value - Model.Center.Value;
                var transformation = Model.GetTransform();
                foreach (var vec in MeshFactory.CreateCylinderTriangles(diff.Length, DiskLight.LightSourceRadius))
                {
                    // Using w = 1 makes the translation in the transform apply to every vertex.
                    var newp = (transformation * new vec4(vec, 1)).xyz;
                    result.AddPoint(newp);
                }

                return result;
            }
            return BuildLightHandle();
        }

        /// <summary>
        /// Feedback for the sketchup tool
        /// </summary>
        public override void Initialize(Canvas canvas)
        {
            // Nothing is drawn until a center has been placed.
            if (Model.Center != null)
            {
                if (Model.Target != null)
                {
                    var center = Model.Center.Value;
                    var target = Model.Target.Value;
                    canvas.DrawPoints((dvec3)center, (dvec3)target);
                    canvas.SetLineStipple(DrawStyle.LongDash);
                    canvas.SetLineWidth(1);
                    canvas.DrawLine((dvec3)center, (dvec3)target);
                    canvas.SetDrawingColor(MeshFactory.TranslucentYellow);
                    var finalTransform = Model.GetTransform();
                    // Uses the same height, radius and transform as CreateSnapshot, so the preview
                    // always matches the bounds.
                    var scaledCoordinates = MeshFactory.CreateCylinderTriangles((target - center).Length, DiskLight.LightSourceRadius);
                    var points = scaledCoordinates.Select(v => (dvec3)(finalTransform * new vec4(v, 1)).xyz).ToArray();
                    canvas.DrawPolygon(points);
                    return;
                }
                // With only a center set, the base class draws the view-dependent placement
                // feedback.
                UpdateViewGeometry(canvas);
            }
        }
        #endregion

        #region Correction Logic

        private mat4 GetCorrectionMatrix()
        {
            return Model.GetTransform();
        }

        private double GetCorrectionDistance()
        {
            // The slider measures the diameter; a radius of 0.05 gives 0.1.
            return DiskLight.LightSourceRadius * 2;
        }

        private void SetCorrectedLightData(mat4 transform, double distance)
        {
            // A slider distance of 0.1 stores a radius of 0.05. The transform is then applied to
            // the model in the host's active SketchUp model.
            DiskLight.LightSourceRadius = distance / 2;
            Model.ApplyTransform(m_tool.ActiveModel, transform);
        }

        #endregion
    }
}
