/*
 * Keeps the open Revit documents as RevitDocument wrappers and tracks the active one, turning
 * Revit application events into ICadDocuments events. Load picks up non-linked documents already
 * open; afterwards save-as and view activation add unknown documents, and a successful close
 * removes them. DocumentOpening and DocumentClosing are raised directly via InvokeAndCatch, while
 * the other events go through the synchronized event queue. While IsSuppressingEvents is set,
 * every Revit handler returns at once, so the list is not updated during that time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Async;
using Eltador.Cad.Documents;

namespace Eltador.Revit.Plugin.Documents
{
  public class RevitDocuments : ICadDocuments
  {
    private readonly List<RevitDocument> _documents = new List<RevitDocument>();
    /// <summary>
    /// Wrappers seen in DocumentClosing, keyed by Revit's DocumentId; the closed handler reads only
    /// the id from its event, so it finds the wrapper here.
    /// </summary>
    private readonly Dictionary<int, RevitDocument> _closingDocuments = new Dictionary<int, RevitDocument>();
    private readonly Autodesk.Revit.UI.UIApplication _uiApplication;
    private readonly ISynchronizedEventQueue _eventQueue;
    private readonly ILogger _logger;

    public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpening;
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
    public event EventHandler<DocumentClosedEventArgs> DocumentClosing;
    public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
    public event EventHandler<DocumentRenamedEventArgs> DocumentRenamed;
    public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged;

    public bool IsSuppressingEvents { get; set; }

    public ICadDocument ActiveDocument { get; private set; }

    public RevitDocuments(Autodesk.Revit.UI.UIApplication uiApplication, ISynchronizedEventQueue eventQueue, ILogger logger)
    {
      _uiApplication = uiApplication;
      _eventQueue = eventQueue;
      _logger = logger;

      uiApplication.Application.DocumentClosing += OnDocumentClosing;
      uiApplication.Application.DocumentClosed += (sender, args) => OnDocumentClosed(args);
      uiApplication.Application.DocumentSavedAs += (sender, args) => OnDocumentSavedAs(args);
      uiApplication.ViewActivated += (sender, args) => OnViewActivated(args);
    }

    public void Load()
    {
      foreach (var document in _uiApplication.Application.Documents
        .Cast<Autodesk.Revit.DB.Document>()
        .Where(d => !d.IsLinked))
      {
        FindOrAdd(document);
      }

      var activeUIDocument = _uiApplication.ActiveUIDocument;
      if (activeUIDocument != null)
      {
        SetActiveDocument(Get(activeUIDocument.Document));
      }
    }

    private void OnDocumentClosing(object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e)
    {
      if (IsSuppressingEvents) { return; }

      var document = Get(e.Document);
      if (document == null) { return; }

      _closingDocuments[e.DocumentId] = document;
    }

    private void OnDocumentClosed(Autodesk.Revit.DB.Events.DocumentClosedEventArgs e)
    {
      if (IsSuppressingEvents) { return; }

      // An unsuccessful close only drops the pending entry; the wrapper stays in the list and no
      // event is raised.
      if (e.Status != Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded)
      {
        _closingDocuments.Remove(e.DocumentId);
        return;
      }

      if (!_closingDocuments.TryGetValue(e.DocumentId, out RevitDocument document))
      {
        return;
      }

      // The wrapper leaves the list before any event, so DocumentClosing handlers no longer find
      // it in GetAllDocuments; DocumentClosing fires only after Revit has closed the document, and
      // the active document is cleared last.
      _closingDocuments.Remove(e.DocumentId);
      _documents.Remove(document);

      var args = new DocumentClosedEventArgs { Document = document };

      DocumentClosing.InvokeAndCatch(this, args, _logger);
      _eventQueue.Invoke(DocumentClosed, this, args);

      if (ActiveDocument == document)
      {
        SetActiveDocument(null);
      }
    }

    public RevitDocument Get(Autodesk.Revit.DB.Document document)
    {
      // SingleOrDefault expects at most one wrapper per Document, which FindOrAdd maintains; null
      // means the document is not tracked.
      return _documents.SingleOrDefault(x => x.Document.Equals(document));
    }

    private void OnDocumentSavedAs(Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs e)
    {
      if (IsSuppressingEvents) { return; }

      if (e.Status != Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded)
      {
        return;
      }

      // An unknown document is added first, raising the opening events, before its Name and
      // Filepath are refreshed.
      var document = FindOrAdd(e.Document);
      document.UpdateProperties();

      _eventQueue.Invoke(DocumentRenamed, this, new DocumentRenamedEventArgs { Document = document });
    }

    private void OnViewActivated(Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
    {
      if (IsSuppressingEvents) { return; }

      if (e.Status != Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded)
      {
        return;
      }

      var document = FindOrAdd(e.Document);
      SetActiveDocument(document);
    }

    private void SetActiveDocument(ICadDocument document)
    {
      // Reference comparison: activating another view of the active document changes nothing,
      // while switching to a view of document B sets B and queues one ActiveDocumentChanged.
      if (ActiveDocument == document)
      {
        return;
      }

      ActiveDocument = document;
      _eventQueue.Invoke(ActiveDocumentChanged, this, new ActiveDocumentChangedEventArgs { ActiveDocument = document });
    }


    private RevitDocument FindOrAdd(Autodesk.Revit.DB.Document document)
    {
      var ret = Get(document);
      if (ret == null)
      {
        ret = new RevitDocument(document);
        _documents.Add(ret);

        var args = new DocumentOpenedEventArgs { Document = ret };
        DocumentOpening.InvokeAndCatch(this, args, _logger);
        _eventQueue.Invoke(DocumentOpened, this, args);
      }

      return ret;
    }

    public ICadDocument[] GetAllDocuments()
    {
      // Returns a copy, so callers may keep it while documents open or close.
      return _documents.ToArray<ICadDocument>();
    }
  }
}
