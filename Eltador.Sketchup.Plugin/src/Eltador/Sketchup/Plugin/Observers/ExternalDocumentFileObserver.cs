using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.FileSystem;
using Eltador.Localization;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Observers
{
    /// <summary>
    /// Observer implementation for detecting if an external document (Object: 'external_document')
    /// updated on the filesystem. If this happens it triggers a regeneration of the geometry in SketchUp.
    /// </summary>
    public partial class ExternalDocumentFileObserver : IDefinitionsObserver, IModelObserver, IEntityObserver, IEntitiesObserver
    {
        private readonly ISketchupDocuments _documents;
        private readonly SerializedExternalDocumentAttributesSerializer _externalDocumentAttributesSerializer;
        private readonly CustomObjectSerializer _customObjectSerializer;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly ILogger _logger;
        private readonly Dictionary<IComponentDefinition, IFileSystemWatcher> _externalDocumentWatchers = 
            new Dictionary<IComponentDefinition, IFileSystemWatcher>();
        private readonly HashSet<IComponentDefinition> _definitionsWithoutAttributeDictionary = new HashSet<IComponentDefinition>();

        /// <summary>
        /// Creates a new instance of the <see cref="ExternalDocumentFileObserver"/> class.
        /// </summary>
        public ExternalDocumentFileObserver(ISketchupDocuments documents,
            SerializedExternalDocumentAttributesSerializer externalDocumentAttributesSerializer,
            CustomObjectSerializer customObjectSerializer,
            IFileSystemProvider fileSystemProvider,
            ICadDispatcher cadDispatcher,
            ILogger logger)
        {
            _documents = documents;
            _externalDocumentAttributesSerializer = externalDocumentAttributesSerializer;
            _customObjectSerializer = customObjectSerializer;
            _fileSystemProvider = fileSystemProvider;
            _cadDispatcher = cadDispatcher;
            _logger = logger;

            _documents.DocumentOpening += OnDocumentOpening;

            // As with views, an already open document is picked up at construction time, and
            // SingleOrDefault throws if several documents are open.
            var initialDocument = _documents.GetAllDocuments().SingleOrDefault();
            if (initialDocument != null)
            {
                OnDocumentOpening(this, new DocumentOpenedEventArgs { Document = initialDocument });
            }
        }

        private void OnDocumentOpening(object sender, DocumentOpenedEventArgs e)
        {
            // Watchers from the previous document are stopped and disposed before the new model is
            // observed.
            Clear();
            IModel model = ((SketchupDocument)e.Document).Model;
            model.AddObserver((IDefinitionsObserver)this);
            model.AddObserver((IModelObserver)this);
            model.Entities.AddObserver(this);

            // Add Observer to the loaded components that i find
            foreach (var definition in model.Definitions())
            {
                // One faulty definition is logged and skipped, so it cannot stop the rest from
                // being registered.
                try
                {
                    OnComponentAdded(definition);
                }
                catch (Exception exception)
                {
                    _logger.LogException(exception);
                }
            }
        }

        private void Clear()
        {
            foreach (var watcher in _externalDocumentWatchers.Values)
            {
                watcher.Deactivate();
                watcher.Dispose();
            }
            _externalDocumentWatchers.Clear();
            _definitionsWithoutAttributeDictionary.Clear();
        }


        /// <inheritdoc />
        public void OnComponentAdded(IComponentDefinition definition)
        {
            IAttributeDictionaries externalDocumentAtttributes = definition.AttributeDictionaries;

            // Its possible that we register the objects before their attribute dictionaries are loaded,
            // because SketchUp does not load all attributes (and therefore their dictionaries) when creation a component
            // definition and loads them in the background. It is way better if we register as an observer to all all component
            // defnitions that do not have an attribute dictionary
            if (externalDocumentAtttributes == null)
            {
                // These definitions are checked again in OnElementModified once they have
                // attribute dictionaries.
                _definitionsWithoutAttributeDictionary.Add(definition);
                return;
            }

            // It is possible that we register more than once but (I think) the SketchUp API
            // does not care if we add the same instance more than once to the list of observers
            externalDocumentAtttributes.AddObserver(this);
            // Definitions without this dictionary are observed but not reloaded, so no watcher is
            // created for them.
            var eltadorProxyAttributes = externalDocumentAtttributes["Eltador.Proxy"];

            // Check if there are eltador attributes, because external documents have to be added by eltador
            if (eltadorProxyAttributes != null)
            {
                eltadorProxyAttributes.AddObserver(this);
                // Immediately load external document
                Reload(definition);
            }
        }

        /// <inheritdoc />
        public void OnComponentRemoved()
        {
            CheckForDeletedComponents();
        }


        /// <inheritdoc />
        public void OnActivePathChanged(IModel model)
        {
            // Method is not needed
        }


        /// <inheritdoc />
        public void OnPreSaveModel(IModel model) { }

        /// <inheritdoc />
        public void OnPostSaveModel(IModel model) { }


        /// <inheritdoc />
        public void OnTransactionAbort(IModel model) { }

        /// <inheritdoc />
        public void OnTransactionCommit(IModel model) { }

        /// <inheritdoc />
        public void OnTransactionEmpty(IModel model) { }

        /// <inheritdoc />
        public void OnTransactionRedo(IModel model)
        {
            CheckForDeletedComponents();
        }

        /// <inheritdoc />
        public void OnTransactionStart(IModel model) { }

        /// <inheritdoc />
        public void OnTransactionUndo(IModel model)
        {
            CheckForDeletedComponents();
        }

        /// <inheritdoc />
        public void OnChangeEntity(IEntity entity)
        {
            // Check if an eltador attribute of an external_document is changed
            if (entity is IAttributeDictionary attributeDictionary)
            {
                // Change the attribute to its parent which is a component definition and reload
                var parent = attributeDictionary.Parent.Parent;
                // Two levels up from an attribute dictionary is assumed to be a component
                // definition; any other owner makes the cast throw InvalidCastException.
                var componentDefinition = (IComponentDefinition)parent;
                Reload(componentDefinition);
            }

            // Check if a new attribute dictionary is added (this is the special case if proxy externa_document objects are imported via 3rd party ruby scripts
            if (entity is IAttributeDictionaries attributeDictionaries)
            {
                // Dictionaries that were just added are handled here. The observer is removed and
                // added again, so repeated calls end with a single registration.
                var eltadorProxyAttributes = attributeDictionaries["Eltador.Proxy"];
                // Check if there are eltador attributes, because external documents have to be added by eltador
                if (eltadorProxyAttributes != null)
                {
                    // Bugfix: If multiple external_documents are imported, this method is called multiple times.
                    // Remove observer to avoid multiple observer registrations
                    eltadorProxyAttributes.RemoveObserver(this);
                    eltadorProxyAttributes.AddObserver(this);
                }

                // Change the attribute to its parent which is a component definition and reload
                var parent = attributeDictionaries.Parent;
                // The cast throws if these dictionaries belong to something other than a component
                // definition.
                var componentDefinition = (IComponentDefinition)parent;
                Reload(componentDefinition);
            }
        }

        /// <inheritdoc />
        public void OnEraseEntity(IEntity entity) { }


        /// <inheritdoc />
        public void OnElementAdded(IEntities entities, IEntity entity) { }

        /// <inheritdoc />
        public void OnElementModified(IEntities entities, IEntity entity)
        {
            if (entity is IComponentDefinition definition)
            {
                // Check if the component was previously without an attribute dictionary.
                // (also analyse the comment on method `OnComponentAdded` to understand the context.
                if (_definitionsWithoutAttributeDictionary.Contains(definition))
                {
                    // If has attribute dictionary can remove from set and observe
                    if (definition.AttributeDictionaries != null)
                    {
                        _definitionsWithoutAttributeDictionary.Remove(definition);
                        OnComponentAdded(definition);
                    }
                }
                else
                {
                    // if it did not has attribute dictionary and has none now add it to the list and reload
                    if (definition.AttributeDictionaries == null)
                    {
                        // If dictionaries disappear, the definition is marked pending again.
                        // Reload then finds no path and removes any existing watcher.
                        _definitionsWithoutAttributeDictionary.Add(definition);
                        Reload(definition);
                    }
                }
            }
        }

        /// <inheritdoc />
        public void OnElementRemoved(IEntities entities, EntityId entityId) { }

        /// <inheritdoc />
        public void OnEraseEntities(IEntities entities) { }


        /// <summary>
        /// When a component is copy pasted from a scene with external components to a scene without external objects
        /// the sketchup API does not recognize that this component definition is deleted when it doe. Therefore, we take
        /// the values we stored in the internal active dictionary which contains the external documents that we observe
        /// and check if the definition was deleted.
        /// </summary>
        private void CheckForDeletedComponents()
        {
            // ToList takes a snapshot of the keys, because Reload removes entries from the
            // dictionary while it is being looped over.
            foreach (IComponentDefinition definition in _externalDocumentWatchers.Keys.Where(x => x.IsDeleted).ToList())
            {
                Reload(definition);
            }
        }

        private void Reload(IComponentDefinition definition)
        {
            // Get the path of the external document (if the Definition is already deleted (for example if we undo the creation of
            // an external document, we do no longer have access on it. Therefore, we set the Path to null, then act like we have no
            // attribute of external document.
            string currentFilepath = definition.IsDeleted ? null : _externalDocumentAttributesSerializer.ReadFrom(definition);

            string path = Path.GetDirectoryName(currentFilepath);
            string filename = Path.GetFileName(currentFilepath);

            if (_externalDocumentWatchers.TryGetValue(definition, out var oldWatcher))
            {
                // Check if the path or filename has not changed
                if ((path == oldWatcher.Path) && (filename == oldWatcher.Filter))
                {
                    return;
                }

                // deactivate and dispose old watcher
                _logger.LogDebug($"Deactivating filesystem watcher for {definition} -> {oldWatcher.Path} / {oldWatcher.Filter}");
                oldWatcher.Deactivate();
                oldWatcher.Dispose();
                _externalDocumentWatchers.Remove(definition);
            }

            // return of path or filename is null/empty
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(filename))
            {
                return;
            }

            // Create Watcher and register changed event
            _logger.LogDebug($"Activating filesystem watcher for {definition} -> {path} / {filename}");
            IFileSystemWatcher watcher = _fileSystemProvider.CreateFileSystemWatcher(path, filename, WatcherSpecs.Default);
            // The watcher is stored before it is activated, so Clear and later reloads can always
            // dispose it.
            _externalDocumentWatchers[definition] = watcher;

            // Bugfix: remove LastAccess to prevent triggers any interaction with the file
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
            // The handler captures the definition, so each watcher reports changes for its own
            // definition.
            watcher.Changed += (sender, args) => OnFileChanged(definition, args);
            // Start the Event Trigger
            watcher.Activate();
        }
    }
}
