/*
 * Imports asset definitions into the active SketchUp model as component definitions and starts
 * placing them. The constructor subscribes to the tool state source, so each added definition is
 * imported through ImportAsset. An import builds faces from the converted outline, tags the
 * definition with its asset id, commits, and places the component. It then watches the next tool
 * change once to report whether the component tool became active. An exception during import
 * aborts the operation and logs a warning.
 */
using Eltador.Assets;
using Eltador.RendererApi.Extensions;
using GlmSharp;
using System;
using System.Linq;

namespace LightEditing
{
    public class AssetImporter
    {
        const int SKETCHUP_COMPONENT_TOOL_ID = 21022;

        private readonly ToolHost _toolHost;
        private readonly Logger2 _logger;
        private readonly ToolStateSource _toolStateSource;
        private readonly AssetIdentity _assetIdentity;

        public AssetImporter(ToolHost toolHost, Logger2 logger, ToolStateSource toolStateSource, AssetIdentity assetIdentity) : base()
        {
            _toolHost = toolHost;
            _logger = logger;
            _toolStateSource = toolStateSource;
            // Subscribing here starts imports as soon as the source raises AssetDefinitionAdded,
            // with no separate start call.
            _toolStateSource.AssetDefinitionAdded += OnAssetDefinitionAdded;
            _assetIdentity = assetIdentity;
        }

        public void ImportAsset(AssetDefinition definition)
        {
            var sketchupModel = _toolHost.ActiveSketchupModel;

            try
            {
                var componentDefinition = sketchupModel.CreateDefinition(definition.Name);
                var vertices = ConvertVertices(definition.Outline.Points);
                componentDefinition.Entities.ClearAndAddFaces(vertices, definition.Outline.TriangleIndices);
                _assetIdentity.SetAssetId(componentDefinition, definition);
                sketchupModel.CommitOperation();
                //Place the 3D asset into the scene
                sketchupModel.PlaceComponent(componentDefinition, true);

                var toolSwitcher = new ToolSwitcher();
                // The handler is set to null first so the lambda can refer to itself, detach and
                // drop the observer on its first call, making the tool check one-shot.
                EventHandler<ToolSwitcher.ToolChangedEventArgs> onToolChanged = null;
                onToolChanged = (sender, eventArgs) =>
                {
                    var switcher = (ToolSwitcher)sender;
                    switcher.ToolChanged -= onToolChanged;
                    sketchupModel.RemoveObserver(switcher);
                    var sketchUpComponentToolSelectedCorrectly = eventArgs.ToolId == SKETCHUP_COMPONENT_TOOL_ID;
                    _toolStateSource.IsComponentToolSelected(sketchUpComponentToolSelectedCorrectly);
                };
                toolSwitcher.ToolChanged += onToolChanged;
                // The observer is registered before SelectTool so the tool change caused by that
                // call is seen.
                sketchupModel.AddObserver(toolSwitcher);
                _toolHost.SelectTool(StringTable.GetString2(1));
            }
            catch (Exception exception)
            {
                sketchupModel.AbortOperation();
                _logger.Warn(StringTable.GetString2(76), string.Format(StringTable.GetString2(121), StringTable.GetString2(76), exception.Message));
            }
        }

        private vec3[] ConvertVertices(vec3[] data)
        {
            // Swaps axes and scales, so a point (0.0254, 0, 0.0508) becomes (1, -2, 0).
            return data.Select(p => new vec3(p.x, -p.z, p.y) / 0.0254f).ToArray();
        }

        public mat4 ApplyImportTransform(mat4 transform)
        {
            // The caller's transform is applied last, after the axis swap and the unit scale.
            mat4 absoluteFromRenderer = transform
                * new mat4(vec3.UnitX, vec3.UnitZ, -vec3.UnitY) //Swap axes so Y is upwards
                * mat4.Scale(UnitConverter.ToModelUnits(1d));
            return absoluteFromRenderer;
        }

        private void OnAssetDefinitionAdded(object sender, DefinitionEventArgs eventArgs)
        {
            this.ImportAsset(eventArgs.Definition);
        }
    }
}
