/*
 * Bridges the UI's custom objects (external documents, lights and sounds) with SketchUp component
 * definitions and the live renderer. UI calls arrive as async methods that run their SketchUp work
 * through the CAD dispatcher. That work reads or writes object data on component definitions
 * through the custom object serializer, pushes tools onto the model, or raises events for the UI.
 * Model and selection observers are attached to each opened document; they call Update after
 * commit, undo and redo, and UpdateSelection on any selection change. Editing works on
 * _editedInstance and the shared _currentEditTool, which GetVerifiedEditContext, the save paths
 * and the tool connector all use.
 */
using Eltador.Cad.CustomObjects;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Localization;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.Plugin.Tools;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.WorldExport;
using GlmSharp;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Sketchup.Plugin
{
  public partial class SketchupCustomObjects : Cad.CustomObjects.ICadCustomObjects, IModelObserver, ISelectionObserver, ISketchupCustomObjectToolConnector
  {
    private readonly ISketchupDocuments _documents;
    private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
    private readonly ICadDispatcher _cadDispatcher;
    private readonly CustomObjectSerializer _customObjectSerializer;
    private readonly ILogger _logger;
    private readonly Func<PlaceCustomObjectTool> _placeCustomToolFactory;
    private readonly ISketchup _sketchup;
    private readonly Func<EditCustomObjectTool> _editCustomToolFactory;
    private readonly IModifiableWorldTree _world;
    private readonly IModifiableMaterialsCollection _materials;
    private readonly SerializedExternalDocumentAttributesSerializer _externalDocumentAttributesSerializer;
    private readonly AssetAttributeSerializer _assetAttributeSerializer;
    /// <summary>
    /// The instance that the edit paths act on; GetVerifiedEditContext refuses to work while it is
    /// null, deleted or not a custom object.
    /// </summary>
    private IComponentInstance _editedInstance;

    /// <summary>
    /// A non-null value means an edit tool has been created and selected, so EnterEditToolAsync and
    /// EnterTool do not make a second one, and the preview path re-initializes this one.
    /// </summary>
    private EditCustomObjectTool _currentEditTool;
    /// <summary>
    /// Tool id that PlaceNewObjectAsync leaves on the tool stack instead of popping it.
    /// </summary>
    private const int EltadorObjectsToolId = 21022;

    public SketchupCustomObjects(
      ISketchupDocuments documents,
      CurrentRenderingStateProvider currentRenderingStateProvider,
      ICadDispatcher cadDispatcher,
      CustomObjectSerializer customObjectSerializer,
      ILogger logger,
      Func<PlaceCustomObjectTool> placeCustomToolFactory,
      ISketchup sketchup,
      Func<EditCustomObjectTool> editCustomToolFactory,
      IModifiableWorldTree world, 
      IModifiableMaterialsCollection materials,
      SerializedExternalDocumentAttributesSerializer externalDocumentAttributesSerializer,
      AssetAttributeSerializer assetAttributeSerializer)
    {
      _documents = documents;
      _currentRenderingStateProvider = currentRenderingStateProvider;
      _cadDispatcher = cadDispatcher;
      _customObjectSerializer = customObjectSerializer;
      _logger = logger;
      _placeCustomToolFactory = placeCustomToolFactory;
      _sketchup = sketchup;
      _editCustomToolFactory = editCustomToolFactory;
      _world = world;
      _materials = materials;
      _externalDocumentAttributesSerializer = externalDocumentAttributesSerializer;
      _assetAttributeSerializer = assetAttributeSerializer;

      // Subscribes before looking at existing documents, so models opened later also get the
      // observers.
      _documents.DocumentOpening += OnDocumentOpening;

      // A model already open when this object is built raises no DocumentOpening, so the handler
      // is called by hand for it; SingleOrDefault throws if more than one document is returned.
      var activeModel = _documents.GetAllDocuments().SingleOrDefault();
      if (activeModel != null)
      {
        OnDocumentOpening(this, new Cad.Documents.DocumentOpenedEventArgs
        {
          Document = activeModel
        });
      }
    }

    public event EventHandler<AsyncEventArgs> OpenCustomObjectsDialogRequested;
    public event EventHandler<SelectedObjectChangedEventArgs> SelectedObjectChanged;
    public event EventHandler<SaveNativeObjectAsExternalDocumentRequestEventArgs> SaveNativeObjectAsExternalDocumentRequested;

    public async Task RequestOpenCustomObjectsDialogAsync()
    {
      await OpenCustomObjectsDialogRequested.InvokeAsync(this, new AsyncEventArgs());
    }

    public bool CanSaveAsExternalDocument(IComponentDefinition definition)
    {
      // Definitions that already carry external-document or asset attributes are not offered for
      // saving; the answer is true only when both readers return null.
      return _externalDocumentAttributesSerializer.ReadFrom(definition) == null && _assetAttributeSerializer.ReadFrom(definition) == null;
    }

    public async Task RequestSaveNativeObjectAsExternalDocumentAsync(IComponentDefinition definition)
    {
      // The id travels as text and is parsed back with int.Parse in
      // SaveNativeObjectAsExternalDocumentAsync.
      var eventArgs = new SaveNativeObjectAsExternalDocumentRequestEventArgs
      {
        Document = _documents.ActiveDocument,
        NativeObjectId = definition.Id.Value.ToString(),
        NameHint = definition.Name
      };
      await SaveNativeObjectAsExternalDocumentRequested.InvokeAsync(this, eventArgs);
    }

    private void OnDocumentOpening(object sender, Cad.Documents.DocumentOpenedEventArgs e)
    {
      // The cast throws InvalidCastException for any document that is not a SketchupDocument.
      var document = (SketchupDocument)e.Document;
      var sketchupModel = document.Model;
      sketchupModel.AddObserver(this);
      sketchupModel.Selection.AddObserver(this);
    }

    public async Task PlaceNewObjectAsync(CustomObject data)
    {
      await _cadDispatcher.InvokeAsync(() =>
      {
        var model = _sketchup.ActiveModel;       
        var activeToolId = model.GetActiveToolId();
        // -1 means no tool is active; any other tool except this plugin's own is popped before
        // placing.
        if (activeToolId != -1 && activeToolId != EltadorObjectsToolId)
        {
          model.PopTool();
        }

        // External documents are placed at once as a new component, lights and sounds get an
        // interactive placement tool, and any other type throws.
        switch (data)
        {
          case ExternalDocument externalDocument:
            Place(externalDocument);
            break;
          case Light:
          case Sound:
            var tool = _placeCustomToolFactory();
            tool.Initialize(data);
            model.PushTool(tool);
            break;          
          default:
            throw new ArgumentOutOfRangeException(nameof(data), data, null);
        }
      });
    }

    private void Place(ExternalDocument externalDocument)
    {
      var file = externalDocument.Filepath;
      var model = _sketchup.ActiveModel;
      // Creating the definition and writing its data form one named undo step, and placement
      // follows outside it; a file path ending in house.skp gives a definition named house.
      var definition = model.RunOperation(
        SketchUp.Objects_ExternalDocument_LoadUndoStep_Name,
        () =>
        {
          var definition = model.CreateDefinition(Path.GetFileNameWithoutExtension(file));
          _customObjectSerializer.Write(definition, externalDocument);
          return definition;
        });
      model.PlaceComponent(definition, true);
    }

    public async Task SetPreviewOfSelectedObjectAsync(CustomObject data)
    {
      await _cadDispatcher.InvokeAsync(() =>
      {
        _logger.LogInformation("Set Preview from UI");
        var (instance, oldData) = GetVerifiedEditContext();
        // Only the edit tool and the renderer see the new data here; nothing is written to the
        // model, unlike in WriteSelectedObjectAsync.
        if (!CanOverwrite(oldData, data))
        {
          throw new ArgumentException("Type of object incompatible with selected object.");
        }

        // Re-initializing the active edit tool and invalidating the view redraws the tool's
        // preview with the new data.
        if (_currentEditTool != null)
        {
          _currentEditTool.Initialize(instance, data);
          _sketchup.ActiveModel.ActiveView.Invalidate();
        }

        // A null transformation updates only the definition content in the renderer's world, not
        // the instance placement.
        SendToRenderer(instance, data, null);
      });
    }

    public async Task WriteSelectedObjectAsync(CustomObject data)
    {
      await _cadDispatcher.InvokeAsync(() =>
      {
        _logger.LogInformation("Save from UI");
        var (instance, oldData) = GetVerifiedEditContext();
        if (!CanOverwrite(oldData, data))
        {
          throw new ArgumentException("Type of object incompatible with selected object.");
        }
        // Save writes inside an undo step named after the object type and leaves the instance
        // transformation as it is.
        Save(instance, data);
      });
    }

    public async Task EnterEditToolAsync()
    {
      // The SketchUp work runs on the dispatcher and returns the event data; SelectedObjectChanged
      // is raised afterwards, outside the dispatcher call.
      var eventArgs = await _cadDispatcher.InvokeAsync(() =>
      {
        var (instance, data) = GetVerifiedEditContext();
        // Only one edit tool may be active; a second request throws instead of replacing it.
        if (_currentEditTool != null)
        {
          throw new InvalidOperationException("Edit tool is already active.");
        }

        if (!HasEditTool(data))
        {
          throw new InvalidOperationException("Edit tool is not supported for selected instance.");
        }

        if (_currentEditTool == null)
        {
          _currentEditTool = _editCustomToolFactory();
        }

        _currentEditTool.Initialize(instance, data);

        instance.Model.SelectTool(_currentEditTool);

        // CanActivateEditTool is false because the tool has just been activated.
        return new SelectedObjectChangedEventArgs
        {
          CustomObjectData = data,
          CanActivateEditTool = false
        };
      });
      await SelectedObjectChanged.InvokeAsync(this, eventArgs);
    }

    public async Task SaveNativeObjectAsExternalDocumentAsync(
      Cad.Documents.ICadDocument document,
      string nativeObjectId,
      string filepath)
    {
      await _cadDispatcher.InvokeAsync(() =>
      {
        var skpDocument = (SketchupDocument)document;
        // Throws DocumentClosedException if the document was closed.
        skpDocument.VerifyAccess();

        var model = skpDocument.Model;
        // int.Parse throws on a non-numeric id, and Single throws unless exactly one entity
        // matches.
        var entity = model
          .FindEntityById(new EntityId(int.Parse(nativeObjectId)))
          .Single();

        if (!(entity is IComponentDefinition definition))
        {
          throw new ArgumentException(message: "Not a valid component definition.", nameof(nativeObjectId));
        }
        // The definition is written to the file before its geometry is replaced, so the file keeps
        // the full content.
        definition.SaveAs(filepath);

        // Bounds are read before clearing, because the cleared definition would no longer have
        // this extent.
        var boundingBox = definition.Bounds;
        // Clearing, drawing the bounding box edges and writing the file path attributes form one
        // undo step; this leaves the definition as a box placeholder carrying the attributes that
        // CanSaveAsExternalDocument reads.
        model.RunOperation(
          SketchUp.Commands_ExternalDocument_UndoStep_Name,
          () =>
          {
            definition.Entities.ClearAndAddFaces(new dvec3[0], new int[0]);
            definition.Entities.AddBoundingBoxEdges(boundingBox.Item1, boundingBox.Item2);
            _externalDocumentAttributesSerializer.WriteTo(definition, filepath);
          }
        );
      });
    }


    public void OnPreSaveModel(IModel model)
    {
    }

    public void OnPostSaveModel(IModel model)
    {
    }

    public void OnTransactionAbort(IModel model)
    {
    }

    /// <summary>
    /// Commit, redo and undo each call Update; the other transaction callbacks do nothing.
    /// </summary>
    public void OnTransactionCommit(IModel model)
    {
      Update();
    }

    public void OnTransactionEmpty(IModel model)
    {
    }

    public void OnTransactionRedo(IModel model)
    {
      Update();
    }

    public void OnTransactionStart(IModel model)
    {
    }

    public void OnTransactionUndo(IModel model)
    {
      Update();
    }

    /// <summary>
    /// Every kind of selection change goes through UpdateSelection.
    /// </summary>
    public void OnSelectionAdded(ISelection selection, IEntity entity)
    {
      UpdateSelection(selection);
    }

    public void OnSelectionBulkChange(ISelection selection)
    {
      UpdateSelection(selection);
    }

    public void OnSelectionCleared(ISelection selection)
    {
      UpdateSelection(selection);
    }

    public void OnSelectionRemoved(ISelection selection, IEntity entity)
    {
      UpdateSelection(selection);
    }

    /// <summary>
    /// Checks in order that an instance is set, that it is not deleted and that its definition
    /// holds readable custom object data, throwing InvalidOperationException at the first failure;
    /// the data is read fresh from the definition on each call.
    /// </summary>
    private (IComponentInstance Instance, CustomObject Data) GetVerifiedEditContext()
    {
      if (_editedInstance == null)
      {
        throw new InvalidOperationException("No instance selected for editing.");
      }
      if (_editedInstance.IsDeleted)
      {
        throw new InvalidOperationException("Edited instance was deleted.");
      }
      var data = _customObjectSerializer.Read(_editedInstance.Definition);
      if (data == null)
      {
        throw new InvalidOperationException("Edited instance isn't a custom object.");
      }

      return (_editedInstance, data);
    }

    /// <summary>
    /// Lights and sounds have an edit tool; external documents and any other type do not.
    /// </summary>
    private bool HasEditTool(CustomObject customObject)
    {
      switch (customObject)
      {
        case Light:
        case Sound:
          return true;
        default:
          return false;
      }
    }
    
    /// <summary>
    /// The same runtime type is always allowed; otherwise only spot and IES lights may replace each
    /// other, so SpotLight to IesLight gives true while a Sound replacing a SpotLight gives false.
    /// </summary>
    private static bool CanOverwrite(CustomObject oldData, CustomObject newData)
    {
      var oldType = oldData.GetType();
      var newType = newData.GetType();
      if (oldType == newType)
      {
        return true;
      }

      switch (oldData)
      {
        case SpotLight _:
        case IesLight _:
          switch (newData)
          {
            case SpotLight _:
            case IesLight _:
              return true;
          }
          break;
      }

      return false;
    }

    
    /// <summary>
    /// Runs as one undo step named by GetEditTransactionName; a transformation, if given, is set on
    /// the instance before the data is written to its definition.
    /// </summary>
    private void Save(IComponentInstance instance, CustomObject data, dmat4? transformation = null)
    {
      instance.Model.RunOperation(
        GetEditTransactionName(data),
        () =>
        {
          if (transformation.HasValue)
          {
            instance.Transformation = transformation.Value;
          }
          _customObjectSerializer.Write(instance.Definition, data);
        });
    }

    /// <summary>
    /// Picks the localized undo step name by object type; any type other than Light, Sound or
    /// ExternalDocument throws.
    /// </summary>
    private static string GetEditTransactionName(CustomObject data)
    {
      return data switch
      {
        Light _ => SketchUp.LightEdit_UndoStep_Name,
        Sound _ => SketchUp.Objects_Sound_EditUndoStep_Name,
        ExternalDocument _ => SketchUp.Objects_ExternalDocument_EditUndoStep_Name,
        _ => throw new ArgumentOutOfRangeException(nameof(data), data, null)
      };
    }

    /// <summary>
    /// Does nothing unless a live viewport exists and the exported world has a root definition.
    /// </summary>
    private void SendToRenderer(IComponentInstance instance, CustomObject data, dmat4? transformation = null)
    {
      var state = _currentRenderingStateProvider.CurrentState.LiveViewport;
      if (state != null && _world.RootInstance.Definition != null)
      {
        var content = _customObjectSerializer.ToContent(data);
        // World entries are looked up by an ExportId built from the SketchUp id; each
        // with-expression copies the entry with one changed member, and Replace swaps the copy in
        // for the old entry.
        var oldDefinition = _world.GetDefinition(new ExportId(instance.Definition.Id));
        var newDefinition = oldDefinition with { Content = content };
        _world.Replace(oldDefinition, newDefinition);

        if (transformation != null)
        {
          // The incoming transformation is premultiplied by the inverse of the model's
          // EditTransform before it is stored on the exported instance.
          var editTransformationInverse = instance.Model.EditTransform.Inverse;

          var oldInstance = _world.GetInstance(new ExportId(instance.Id));
          var newInstance =
            oldInstance with
            {
              Transformation =
                editTransformationInverse *
                transformation.Value
            };
          _world.Replace(oldInstance, newInstance);
        }

        // The whole world tree and a fresh materials snapshot are handed to the viewport, together
        // with the session's world context.
        state.SetWorld(new FlatWorldHandle(new ExportedWorld
        {
          Geometry = _world.RootInstance,
          Materials = _materials.CreateSnapshot()
        }, _currentRenderingStateProvider.CurrentState.Session.WorldContext));
      }
    }

    /// <summary>
    /// Connector entry that saves the given data and transformation onto _editedInstance, not onto
    /// an instance passed in.
    /// </summary>
    void ISketchupCustomObjectToolConnector.SaveData(CustomObject data, dmat4 transformation)
    {
      _logger.LogInformation("Save Data");
      Save(_editedInstance, data, transformation);
    }

    /// <summary>
    /// A new edit tool is created, initialized and selected only when none exists; the instance is
    /// selected in every case.
    /// </summary>
    void ISketchupCustomObjectToolConnector.EnterTool(IComponentInstance instance)
    {
      var model = instance.Model;

      if (_currentEditTool == null)
      {
        _currentEditTool = _editCustomToolFactory();
        var data = _customObjectSerializer.Read(instance.Definition);
        _currentEditTool.Initialize(instance, data);

        model.SelectTool(_currentEditTool);
      }

      model.Selection.Set(instance);
    }
  }
}
