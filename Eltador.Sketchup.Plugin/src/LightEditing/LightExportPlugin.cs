/*
 * Adds a context-menu item that saves the selected component's definition to a file and then
 * replaces the definition's geometry with bounding box edges. The item is created once in the
 * constructor and offered only when exactly one component instance is selected. Its state handler
 * disables it when the texture path resolver already returns a path for the definition. After the
 * save, the geometry swap and path recording run inside one model operation, and the definition
 * watcher is refreshed only if that operation commits.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using GlmSharp;
using Microsoft.Practices.Unity;
using Eltador.Sketchup.Plugin;
using Eltador.Sketchup.Plugin.Export;

namespace LightEditing
{
    public class LightExportPlugin
    {
        private readonly MenuItem menuItem;
        private readonly ToolHost toolHost;
        private readonly IOperationQueue operationQueue;
        private readonly Logger2 logger;
        private readonly TexturePathResolver texturePathResolver;
        private readonly IDefinitionWatcher definitionWatcher;

        public LightExportPlugin(ToolHost toolHost, IOperationQueue operationQueue, Logger2 logger, TexturePathResolver texturePathResolver, IDefinitionWatcher definitionWatcher)
        {
            this.toolHost = toolHost;
            this.operationQueue = operationQueue;
            this.logger = logger;
            this.texturePathResolver = texturePathResolver;
            this.definitionWatcher = definitionWatcher;

            this.menuItem = this.CreateMenuItem();
            this.RegisterContextMenu();
        }

        private MenuItem CreateMenuItem()
        {
            var item = this.operationQueue.CreateMenuItem(StringTable.GetString2(10748));

            item.Clicked += this.OnClicked;
            item.UpdatingState += this.OnUpdatingState;
            return item;
        }

        private void RegisterContextMenu()
        {
            this.operationQueue.AddContextMenuHandler(this.OnContextMenu);
        }

        private void Execute()
        {
            SketchupModel model = this.toolHost.ActiveModel;
            // Single() throws unless exactly one entity is selected, and the cast requires a
            // component instance; OnContextMenu adds the item only in that case.
            EntityKey definition = ((ComponentInstance)model.Selection.ToArray().Single()).Definition;
            string defaultFileName = definition.Name + StringTable.GetString2(10817);

            string path = this.logger.ShowSaveDialog(StringTable.GetString2(3204), StringTable.GetString2(10826), defaultFileName, string.Empty, 1);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // The definition is written out before its geometry is cleared, so the file keeps the
            // full content.
            definition.SaveAs(path);

            // Bounds are read before the entities are emptied, because clearing would lose the
            // geometry they are computed from.
            Tuple<dvec3, dvec3> bounds = ((BoundedEntity)definition).Bounds;
            bool operationStarted = model.StartOperation(StringTable.GetString2(10873), false);
            try
            {
                // Empty vertex and index arrays clear the faces, leaving only the box edges built
                // from the saved bounds.
                definition.Entities.ClearAndAddFaces(new vec3[0], new int[0]);
                definition.Entities.AddBoundingBoxEdges(bounds.Item1, bounds.Item2);
                this.texturePathResolver.SavePath(definition, path);

                model.CommitOperation();
            }
            catch
            {
                // Any failure rolls back the operation and rethrows, so the watcher is not
                // refreshed.
                model.AbortOperation();
                throw;
            }

            this.definitionWatcher.Refresh(definition);
        }

        private void UpdateState(MenuEnableArgs e)
        {
            // This handler can only disable the item; it never sets IsEnabled to true.
            EntityKey definition = ((ComponentInstance)this.toolHost.ActiveModel.Selection.ToArray().Single()).Definition;
            if (this.texturePathResolver.ResolvePath(definition) != null)
            {
                e.IsEnabled = false;
            }
        }

        private void OnContextMenu(MenuContext context)
        {
            SketchupEntity[] selection = toolHost.ActiveModel.Selection.ToArray();
            // Any selection size other than one adds nothing to the menu.
            if (selection.Length != 1)
            {
                return;
            }

            if (selection.Single() is ComponentInstance)
            {
                context.AddItem(this.menuItem);
            }
        }

        private void OnClicked(object sender, EventArgs e)
        {
            this.Execute();
        }

        private void OnUpdatingState(object sender, MenuEnableArgs e)
        {
            this.UpdateState(e);
        }
    }
}
