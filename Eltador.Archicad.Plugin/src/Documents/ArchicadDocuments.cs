/*
 * Tracks the single project Archicad has open as the active document and turns host project
 * notifications into document events. Open, close and save notifications from the project observer
 * replace, clear or refresh the active ArchicadDocument. Opening and changing events are raised
 * synchronously on the notifying thread. Closed, opened, changed and renamed events are handed to
 * the synchronized event queue.
 */
using Eltador.Archicad.ArchicadApi;
using static Eltador.Archicad.ArchicadApi.HostApi;
using Eltador.Async;
using Eltador.Cad.Documents;

namespace Eltador.Archicad.Plugin.Documents;

public class ArchicadDocuments : IArchicadDocuments
{
    private readonly IHostApi _hostApi;
    private readonly ISynchronizedEventQueue _eventQueue;
    private ArchicadDocument _activeDocument;

    public ArchicadDocuments(
        IHostApi hostApi,
        IArchicadProjectObserver projectObserver,
        ISynchronizedEventQueue eventQueue)
    {
        _hostApi = hostApi;
        _eventQueue = eventQueue;
        projectObserver.ProjectEventTriggered += OnProjectEventTriggered;

        // No handlers can be attached to this instance's events during construction, so this call
        // only picks up a project that is already open in the host.
        if(HasActiveDocument())
        {
            OnDocumentOpen();
        }
    }

    private void OnProjectEventTriggered(object sender, ProjectEventArgs e)
    {
        // Notification ids other than open, close and save are ignored.
        switch(e.NotifId)
        {
            case API_NotifyEventID.APINotifyEvent_Open:
                OnDocumentOpen();
                break;
            case API_NotifyEventID.APINotifyEvent_Close:
                OnDocumentClose();
                break;
            case API_NotifyEventID.APINotifyEvent_Save:
                OnDocumentSave();
                break;
        }
    }

    public ICadDocument ActiveDocument => _activeDocument;
    public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanging;
    public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;
    
    public ICadDocument[] GetAllDocuments()
    {
        // The collection holds at most one document, so the returned array has zero or one
        // element.
        return _activeDocument == null ? [] : [_activeDocument];
    }

    public event EventHandler<DocumentOpenedEventArgs> DocumentOpening;
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
    public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
    public event EventHandler<DocumentRenamedEventArgs> DocumentRenamed;
    public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged;

    /// <summary>
    /// The new document replaces the field before any event fires, so handlers reading
    /// ActiveDocument already see it. The previous document, if there is one, is closed first and
    /// then reported as closed through the queue, ahead of the opened and changed events.
    /// </summary>
    private void OnDocumentOpen()
    {
        var oldDocument = _activeDocument;
        var newDocument = new ArchicadDocument();
        newDocument.Update(GetActiveDocumentFilename());
        _activeDocument = newDocument;

        oldDocument?.Close();

        DocumentOpening?.Invoke(this, new DocumentOpenedEventArgs {Document = newDocument});
        ActiveDocumentChanging?.Invoke(this, new ActiveDocumentChangedEventArgs {ActiveDocument = newDocument});

        if(oldDocument != null)
        {
            _eventQueue.Invoke(DocumentClosed, this, new DocumentClosedEventArgs {Document = oldDocument});
        }

        _eventQueue.Invoke(DocumentOpened, this, new DocumentOpenedEventArgs {Document = newDocument});
        _eventQueue.Invoke(ActiveDocumentChanged, this, new ActiveDocumentChangedEventArgs {ActiveDocument = newDocument});
    }

    /// <summary>
    /// Events are raised only when a document was active. The camera view is unpinned and the sight
    /// observer cleared even when there was no document.
    /// </summary>
    private void OnDocumentClose()
    {
        var oldDocument = _activeDocument;

        if(oldDocument != null)
        {
            oldDocument.Close();
            _activeDocument = null;

            ActiveDocumentChanging?.Invoke(this, new ActiveDocumentChangedEventArgs {ActiveDocument = null});
            _eventQueue.Invoke(DocumentClosed, this, new DocumentClosedEventArgs {Document = oldDocument});
            _eventQueue.Invoke(ActiveDocumentChanged, this, new ActiveDocumentChangedEventArgs {ActiveDocument = null});
        }

        // Unpin any camera view possibly being set by Eltador...
        _hostApi.ACWAPI_UnpinSight();

        // ... and remove the observer that sets the camera in the active document.
        _hostApi.ACWAPI_RegisterSightObserver_Safe(null);
    }

    /// <summary>
    /// Refreshes the path from the host and queues DocumentRenamed only when Filepath differs
    /// afterwards. For example, saving a previously untitled project changes the filename from null
    /// to the chosen path, while re-saving under the same path raises nothing.
    /// </summary>
    private void OnDocumentSave()
    {
        var oldFilepath = _activeDocument.Filepath;

        _activeDocument.Update(GetActiveDocumentFilename());

        if(_activeDocument.Filepath != oldFilepath)
        {
            _eventQueue.Invoke(DocumentRenamed, this, new DocumentRenamedEventArgs {Document = _activeDocument});
        }
    }

    /// <summary>
    /// Returns null for an untitled project or for a blank path, so documents for unsaved projects
    /// get a null filename.
    /// </summary>
    private string GetActiveDocumentFilename()
    {
        var projectParams = _hostApi.ACWAPI_Environment_Project();

        var filepath = projectParams.ProjectPath;

        if(string.IsNullOrWhiteSpace(filepath) || projectParams.IsUntitled)
            return null;

        return filepath;
    }

    /// <summary>
    /// Only checks for a non-null path, so an untitled project with a path still counts as active
    /// and gets a document whose filename is null.
    /// </summary>
    private bool HasActiveDocument()
    {
        return _hostApi.ACWAPI_Environment_Project().ProjectPath != null;
    }
}
