/*
 * Tracks SketchUp's active model as the single SketchupDocument exposed to the rest of the plugin.
 * As an application observer it hands each activated, new or opened model to SetActiveDocument. It
 * adds itself as a model observer to new and opened models and to the model that is active at
 * construction. GetAllDocuments reports zero or one document, the active one, and the model
 * transaction callbacks do nothing.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using GlmSharp;
using System;
using ISketchup = Eltador.Sketchup.SketchupApi.Sketchup.ISketchup;
using IModelObserver = Eltador.Sketchup.SketchupApi.Sketchup.IModelObserver;
using IAppObserver = Eltador.Sketchup.SketchupApi.Sketchup.IAppObserver;
using IModel = Eltador.Sketchup.SketchupApi.Sketchup.IModel;
using Eltador.Localization;

namespace Eltador.Sketchup.Plugin
{
  public partial class SketchupDocuments : ISketchupDocuments, IAppObserver, IModelObserver
  {
    private readonly ISketchup _sketchup;
    private readonly ILogger _logger;
    private readonly ICadDispatcher _cadDispatcher;
    private SketchupDocument _activeDocument;

    public SketchupDocuments(
      ISketchup sketchup, 
      ILogger logger,
      ICadDispatcher cadDispatcher)
    {
      _sketchup = sketchup;
      _logger = logger;
      _cadDispatcher = cadDispatcher;
      _sketchup.AddObserver(this);
      // The model active at start raises no open event, so it is set and observed here by hand.
      SetActiveDocument(_sketchup.ActiveModel);
      _sketchup.ActiveModel.AddObserver(this);
    }

    public ICadDocument ActiveDocument => _activeDocument;

    public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

    public ICadDocument[] GetAllDocuments()
    {
      return _activeDocument != null
        ? new ICadDocument[] { _activeDocument }
        : new ICadDocument[0];
    }
    #region Active document handling
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpening;
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
    public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
    public event EventHandler<DocumentRenamedEventArgs> DocumentRenamed;
    public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged;

    /// <summary>
    /// Activation only switches the active document; unlike new and opened models, no model
    /// observer is added here.
    /// </summary>
    public void OnActivateModel(IModel model)
    {
      _logger.LogDebug($"ActivateModel: {model.Path}");
      SetActiveDocument(model);
    }

    public void OnNewModel(IModel model)
    {
      _logger.LogDebug($"NewModel: {model.Path}");
      SetActiveDocument(model);
      model.AddObserver(this);
    }

    public void OnOpenModel(IModel model)
    {
      _logger.LogDebug($"OpenModel: {model.Path}");
      SetActiveDocument(model);
      model.AddObserver(this);
    }

    public void OnActivePathChanged(IModel model)
    {
    }

    public void OnPreSaveModel(IModel model)
    {
      _logger.LogDebug($"PreSaveModel: {model.Path}");
    }
    #endregion
    public void OnTransactionAbort(IModel model)
    {
    }

    public void OnTransactionCommit(IModel model)
    {
    }

    public void OnTransactionEmpty(IModel model)
    {
    }

    public void OnTransactionRedo(IModel model)
    {
    }

    public void OnTransactionStart(IModel model)
    {
    }

    public void OnTransactionUndo(IModel model)
    {
    }
  }
}
