/*
 * Keeps the light, sound and proxy editors pointed at the single selected component instance.
 * Every selection report logs a message and then recomputes the edited objects from the whole
 * selection. Entering a component whose definition holds light or sound data closes that context
 * again, selects the instance and switches on the matching editor tool. Light, sound and proxy
 * change notifications make all three editors commit.
 */
using System.Linq;

namespace LightEditing {
    public class SelectionObserver : ISelectionHandler, ISelectionObserver, IDocumentObserver {
        readonly ILightEditor lightEditor;
        readonly ISoundEditor soundEditor;
        readonly IEditableProxy proxyEditor;
        readonly TexturePathResolver texturePathResolver;
        readonly LightSerializer lightSerializer;
        readonly ILogger logger;
        readonly SoundXmlSerializer soundSerializer;


        /// <summary>
        /// Registers as a selection handler with the tool host before attaching to the active
        /// model, so selection reports and model notifications both arrive from construction on.
        /// </summary>
        public SelectionObserver(ToolHost toolHost, LightSerializer lightSerializer, SoundXmlSerializer soundSerializer, ILogger logger, ILightEditor lightEditor, ISoundEditor soundEditor, IEditableProxy proxyEditor, TexturePathResolver texturePathResolver) {
            this.lightSerializer = lightSerializer;
            this.soundSerializer = soundSerializer;
            this.lightEditor = lightEditor;
            this.soundEditor = soundEditor;
            this.proxyEditor = proxyEditor;
            this.texturePathResolver = texturePathResolver;
            this.logger = logger;

            toolHost.AddSelectionHandler(this);
            Attach(toolHost.ActiveModel);
        }
        public void OnDocumentClosed(SketchupModel model) { }
        /// <summary>
        /// Makes the same two registrations as Attach, one on the model and one on its selection
        /// set.
        /// </summary>
        public void SubscribeDocument(SketchupModel model) {
            model.AddObserver(this);
            model.Selection.AddObserver(this);
        }
        public void Attach(SketchupModel model) {
            model.AddObserver(this);
            model.Selection.AddObserver(this);
        }
        public void OnDocumentOpened() { }
        public void OnActivePathChanged(SketchupModel model) {
            // Only the innermost entry of the active path is checked, and an empty path does
            // nothing. Light data is tested first, so a definition carrying both activates only
            // the light tool.
            if (model.ActivePath().LastOrDefault() is ComponentInstance hotGroup) {
                if (lightSerializer.LoadFromEntity(hotGroup.Definition) != null) {
                    // The opened context is closed before the instance is selected, so the
                    // instance ends up selected rather than entered.
                    model.CloseActive();
                    model.Selection.Set(hotGroup);
                    this.lightEditor.IsToolActive = true;
                    return;
                }
                if (soundSerializer.LoadFromEntity(hotGroup.Definition) != null) {
                    model.CloseActive();
                    model.Selection.Set(hotGroup);
                    this.soundEditor.IsToolActive = true;
                }
            }
        }
        public void OnNodeAdded(SketchupModel model) { }
        public void OnNodeRemoved(SketchupModel model) { }
        public void OnDocumentCleared(SketchupModel model) { }
        /// <summary>
        /// Each of these change notifications commits every editor, not only the one matching the
        /// kind of change.
        /// </summary>
        public void OnLightChanged(SketchupModel model) => this.CommitEditors();
        public void OnNodeMoved(SketchupModel model) { }
        public void OnSoundChanged(SketchupModel model) => this.CommitEditors();
        public void OnNodeRenamed(SketchupModel model) { }
        public void OnProxyChanged(SketchupModel model) => this.CommitEditors();
        /// <summary>
        /// The four reports differ only in the logged message. Each then rebuilds the edited
        /// objects from the current selection, whatever category was reported.
        /// </summary>
        public void ReportUnsupportedItem(ISelectionSet selection, SketchupEntity entity) {
            Log.Info(logger, string.Format(StringTable.GetString2(3048), entity));
            this.UpdateEditedObjects(selection);
        }
        public void ReportEmptySelection(ISelectionSet selection) {
            Log.Info(logger, StringTable.GetString2(3089));
            this.UpdateEditedObjects(selection);
        }
        public void ReportMultipleSelection(ISelectionSet selection) {
            Log.Info(logger, StringTable.GetString2(3124));
            this.UpdateEditedObjects(selection);
        }
        public void ReportInvalidItem(ISelectionSet selection, SketchupEntity entity) {
            Log.Info(logger, string.Format(StringTable.GetString2(3159), entity));
            this.UpdateEditedObjects(selection);
        }
        /// <summary>
        /// Gives the instance to at most one editor and clears the other two, with priority light,
        /// then sound, then resolvable texture path. For example, one instance with only a texture
        /// path goes to the proxy editor. Two instances, or one entity that is not an instance,
        /// clear all three.
        /// </summary>
        void UpdateEditedObjects(ISelectionSet selection) {
            var entities = selection.ToArray();
            if (entities.Length == 1 && entities[0] is ComponentInstance instance) {
                var definition = instance.Definition;
                if (this.lightSerializer.LoadFromEntity(definition) != null) {
                    this.lightEditor.EditedLight = instance;
                    this.soundEditor.EditedSound = null;
                    this.proxyEditor.EditedProxy = null;
                    return;
                }
                if (soundSerializer.LoadFromEntity(definition) != null) {
                    this.lightEditor.EditedLight = null;
                    this.soundEditor.EditedSound = instance;
                    this.proxyEditor.EditedProxy = null;
                    return;
                }
                if (this.texturePathResolver.ResolvePath(definition) != null) {
                    this.lightEditor.EditedLight = null;
                    this.soundEditor.EditedSound = null;
                    this.proxyEditor.EditedProxy = instance;
                    return;
                }
            }
            this.lightEditor.EditedLight = null;
            this.soundEditor.EditedSound = null;
            this.proxyEditor.EditedProxy = null;
        }
        void CommitEditors() {
            this.lightEditor.Commit();
            this.soundEditor.Commit();
            this.proxyEditor.Commit();

        }
        
    }
}
