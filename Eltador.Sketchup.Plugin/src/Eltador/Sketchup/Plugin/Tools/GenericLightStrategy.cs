using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.Plugin.CustomObjects;
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;
using Unity;

namespace Eltador.Sketchup.Plugin.Tools
{
    /// <summary>
    /// Generic strategy class for light data structures.
    /// </summary>
    /// <typeparam name="TData">Type of the light data structure.</typeparam>
    /// <typeparam name="TModel">Type of the model for this tool.</typeparam>
    public abstract class GenericLightStrategy<TData, TModel> : ICustomObjectStrategy
        where TData : Light
        where TModel : ToolBaseModel, new()
    {
        /// <summary>
        /// Gets the definition name.
        /// </summary>
        protected abstract string NameForDefinition { get; }

        /// <inheritdoc/>
        [Dependency]
        public CustomObjectSerializer CustomObjectSerializer { get; set; }

        /// <summary>
        /// Gets or sets the concrete data.
        /// </summary>
        public TData Data { get; set; }

        /// <inheritdoc/>
        CustomObject ICustomObjectStrategy.Data => Data;

        /// <inheritdoc/>
        ToolBaseModel ICustomObjectStrategy.Model => Model;

        /// <inheritdoc/>
        public abstract IEnumerable<ToolAction> CreateAdditionalEditTools(
            ISketchup sketchup,
            ISketchupFactory sketchupFactory);

        /// <inheritdoc/>
        public virtual BoundingBox GetProxyExtents()
        {
            // Default bounds scan every proxy vertex; subclasses override this with closed-form
            // extents.
            return BoundingBox.Create(CreateProxyGeometry().Vertices);
        }

        /// <inheritdoc/>
        public abstract CombinedVertexIndexBuffer CreateProxyGeometry();

        /// <inheritdoc/>
        public IComponentInstance CreateDefinitionAndInstance(IModel model)
        {
            // Creating the definition, writing the data and placing the instance run as one
            // operation so a single undo removes all of it.
            return model.RunOperation(Localization.SketchUp.Objects_Lights_PlaceUndoStep_Name, () =>
            {
                IComponentDefinition definition = model.CreateDefinition(NameForDefinition);
                CustomObjectSerializer.Write(definition, Data);

                // The transformation is read inside the operation so the instance uses the model
                // state at the time of placement.
                dmat4 transformation = Model.GetCurrentTransformation();

                return model.CreateInstance(definition, transformation);
            });
        }

        /// <inheritdoc/>
        public abstract BoundingBox GetToolExtents();

        /// <inheritdoc/>
        public abstract void DrawTool(IView view);

        /// <summary>
        /// Applies the current transformation from the model to the proxy and returns its <see cref="BoundingBox"/>.
        /// </summary>
        /// <returns>Bounds of the transformed proxy.</returns>
        protected BoundingBox GetTransformedProxyExtents()
        {
            BoundingBox localExtents = GetProxyExtents();
            dmat4 transformation = Model.GetCurrentTransformation();

            // The local box is transformed as a whole, so rotated proxies get a box that encloses
            // the rotated corners.
            return BoundingBox.Transform(localExtents, transformation);
        }

        /// <summary>
        /// Applies the current transformation from the model and draws the proxy.
        /// </summary>
        /// <param name="view">Current view to draw to.</param>
        protected void DrawTransformedProxy(IView view)
        {
            var coloredVertices = CreateProxyGeometry();
            dvec3[] vertices = coloredVertices.ToVertexBuffer();
            dmat4 transformation = Model.GetCurrentTransformation();

            view.SetDrawingColor(ToolUtils.HighlightColor);
            // Each proxy vertex is lifted to a point with w = 1 so the translation of the
            // transformation applies.
            view.DrawTriangles(vertices.Select(x => (transformation * new dvec4(x, 1)).xyz).ToArray());
        }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        public TModel Model { get; set; } = new TModel();
    }
}
