/*
 * Edits a linear light through a YawRollTransform placement model and a SketchupLinearLight data
 * object created in the constructor. Child tools are the model's animated handles, then a length
 * slider along local Y, then roll and yaw orbit handles. Each tool reads the current transform and
 * values through delegates when invoked. The slider callback writes the new length and then
 * refreshes the model placement.
 */
using System.Collections.Generic;
using Eltador.Sketchup.Plugin.Export;
using GlmSharp;

namespace LightEditing
{
    /// <summary>
    /// Interactive linear light.
    /// </summary>
    public class LinearLightController : LightEditorBase
    {
        /// <summary>
        /// The length limits of 0.01 m and 3 m are converted to model units once, when the type is
        /// initialized.
        /// </summary>
        private static readonly double HEIGHT_MIN = UnitConverter.FromMeters(0.01);
        private static readonly double HEIGHT_MAX = UnitConverter.FromMeters(3.0);
        private readonly ToolHost toolHost;
        private readonly ExportTarget exportTarget;
        private YawRollTransform Model { get; } = new YawRollTransform();

        /// <summary>
        /// Gets a <see cref="SketchupLinearLight"/>.
        /// </summary>
        public SketchupLinearLight Light { get { return (SketchupLinearLight)this.LightData; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearLightController"/> class.
        /// </summary>
        /// <param name="toolHost">A tool host.</param>
        /// <param name="exportTarget">An export target.</param>
        /// <param name="shapeBuilder">A light shape builder.</param>
        public LinearLightController(ToolHost toolHost, ExportTarget exportTarget, LightShapeBuilder shapeBuilder)
            : base(shapeBuilder)
        {
            this.toolHost = toolHost;
            this.exportTarget = exportTarget;
            // Setting LightData here ensures the cast in the Light property succeeds.
            this.LightData = new SketchupLinearLight();
        }

        /// <inheritdoc />
        public override string LightName => StringTable.GetString2(5407);

        /// <inheritdoc />
        protected override LightModelBase PlacementSource { get { return this.Model; } }

        /// <inheritdoc />
        public override IEnumerable<InteractionTool> EnumerateLights()
        {
            // These are the same tools that EnumerateChildren yields first.
            return this.Model.Animate(this.toolHost, this.exportTarget);
        }

        /// <inheritdoc />
        public override IEnumerable<InteractionTool> EnumerateChildren()
        {
            foreach (InteractionTool tool in this.Model.Animate(this.toolHost, this.exportTarget))
            {
                yield return tool;
            }

            // The slider works along local Y of the current transform and takes HEIGHT_MIN and
            // HEIGHT_MAX as its limits. Its callback gets a matrix and the new length.
            yield return new AxisSliderTool(
                () => this.Model.GetTransform(),
                () => this.Light.Length,
                vec3.UnitY,
                HEIGHT_MIN,
                HEIGHT_MAX,
                (matrix, t) =>
                {
                    this.Light.Length = t;
                    // The length is stored first, then the model is updated from the host
                    // placement and the slider's matrix.
                    this.Model.Update(this.toolHost.Placement, matrix);
                });
            // The roll handle sits 15 units along local Z.
            yield return new OrbitTool(
                () => this.Model.GetTransform(),
                () => vec3.UnitZ * 15.0f,
                () => this.Model.RollAngle,
                t => this.Model.RollAngle = t);
            // The yaw handle sits 15 units along local X.
            yield return new OrbitTool(
                () => this.Model.GetTransform(),
                () => vec3.UnitX * 15.0f,
                () => this.Model.YawAngle,
                t => this.Model.YawAngle = t);
        }
    }
}
