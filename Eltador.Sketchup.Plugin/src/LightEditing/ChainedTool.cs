/*
 * Runs a light's editing tools in sequence and, once the last is released, builds the light as a
 * SketchUp component. The constructor takes the tools from the light's EnumerateLights and links
 * each tool's Released event so that it activates the next one. The last tool's release pops this
 * tool and runs one undoable operation that creates the definition, stores the light data on it,
 * fills it with the light mesh and places an instance. Drawing and bounds are handed to the light
 * itself.
 */
using Eltador.Sketchup.Plugin.Export;
using GlmSharp;
using System;
using System.Linq;

namespace LightEditing
{
    /// <summary>
    /// Runs the tools of a light one after another and creates the light component when the last one is released
    /// </summary>
    public class ChainedTool<TLight> : CompositeTool where TLight : ILightSource
    {
        private readonly ILightEditor m_editor;
        private readonly LightSerializer m_serializer;
        private readonly LightShapeBuilder m_shapeBuilder;
        private readonly ILightSource m_light;

        /// <summary>
        /// Constructor
        /// </summary>
        public ChainedTool(ToolHost host, IOperationQueue operationQueue, ILogger logger, LightSerializer serializer, ILightEditor editor, LightShapeBuilder shapeBuilder, TLight light)
            : base(host, operationQueue, logger)
        {
            m_serializer = serializer;
            m_editor = editor;
            m_shapeBuilder = shapeBuilder;
            m_light = light;
            // At least one tool is required: with an empty sequence, Last below throws and
            // tools[0] would be out of range.
            InteractionTool[] tools = m_light.EnumerateLights().ToArray();
            for (int i = 1; i < tools.Length; i++)
            {
                // Copying into a local gives each handler its own successor; capturing tools[i]
                // would read i after the loop ends, at tools.Length.
                InteractionTool next = tools[i];
                tools[i - 1].Released += (sender, args) => SetActiveTool(next);
            }
            tools.Last().Released += OnLastToolReleased;
            SetChildTools(tools);
            // The chain always starts at the first tool.
            SetActiveTool(tools[0]);
        }

        /// <summary>
        /// Bounds of the edited light
        /// </summary>
        protected override BoundsBuilder GetOwnBounds()
        {
            return m_light.CreateSnapshot();
        }

        /// <summary>
        /// Draws the edited light
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            m_light.Initialize(canvas);
        }

        /// <summary>
        /// Leaves the tool
        /// </summary>
        protected override void Reset()
        {
            Sketchup.ActiveModel.PopTool();
        }

        private void OnLastToolReleased(object sender, EventArgs args)
        {
            SketchupModel model = Sketchup.ActiveModel;
            // The tool is popped before the operation starts, so it is left even if the creation
            // below throws.
            model.PopTool();
            // If SketchUp refuses to start the operation, nothing is created and an exception is
            // raised instead.
            if (!model.StartOperation(StringTable.GetString2(5481), false))
            {
                throw new Exception(StringTable.GetString2(5520));
            }
            try
            {
                EntityKey definition = model.CreateDefinition(m_light.LightName);
                definition.Behavior.NoScaleMask = DrawingBehaviorFlags.All;
                SketchupLight lightData = m_light.LightData;
                m_serializer.SaveToEntity(definition, lightData);
                // Builds the shape from the same light data that was just saved, so the stored
                // data and the visible mesh agree.
                Tuple<vec3[], int[]> mesh = m_shapeBuilder.BuildLightMesh(lightData);
                definition.Entities.ClearAndAddFaces(mesh.Item1, mesh.Item2);
                mat4 transform = m_light.LightSettings.GetTransform();
                ComponentInstance instance = model.CreateInstance(definition, transform);
                // Commit comes before selecting the instance, so the selection change is not part
                // of the operation.
                model.CommitOperation();
                model.Selection.Set(instance);
                m_editor.IsToolActive = true;
            }
            catch
            {
                // Rolls back any definition or instance made so far, then rethrows the original
                // exception.
                model.AbortOperation();
                throw;
            }
        }
    }
}
