using Eltador.Cad.Documents;

namespace Eltador.Cad.CustomObjects;

/// <summary>
/// An API interface for the CAD's Custom Objects.
/// </summary>
public interface ICadCustomObjects
{
    /// <summary>
    /// Raised when a CAD command has been performed by the user, that requests
    /// Eltador to initiate the custom object dialog, and place a new object in the scene.
    /// </summary>
    /// <remarks>The handler may ignore the request.</remarks>
    event EventHandler<AsyncEventArgs> OpenCustomObjectsDialogRequested;

    /// <summary>
    /// Raised when the selected object in a 3D view within the CAD has changed.
    /// </summary>
    event EventHandler<SelectedObjectChangedEventArgs> SelectedObjectChanged;

    /// <summary>
    /// Raised when the host asks to save a native object as an external document. Handlers receive
    /// the request through the event args.
    /// </summary>
    event EventHandler<SaveNativeObjectAsExternalDocumentRequestEventArgs> SaveNativeObjectAsExternalDocumentRequested;

    /// <summary>
    /// Initiates the CAD's specific operations necessary to place a new native CAD object,
    /// that uses the given <paramref name="data"/>.
    /// </summary>
    Task PlaceNewObjectAsync(CustomObject data);

    /// <summary>
    /// Sets the preview of the selected object using the given <paramref name="data"/>.
    /// </summary>
    Task SetPreviewOfSelectedObjectAsync(CustomObject data);

    /// <summary>
    /// Writes the current state of the currently selected CAD object onto the given <paramref name="data"/> object.
    /// </summary>
    Task WriteSelectedObjectAsync(CustomObject data);

    /// <summary>
    /// Initiates enter into the 3D modelling tool in the CAD, for modifying the shape of the currently
    /// selected object.
    /// </summary>
    Task EnterEditToolAsync();

    /// <summary>
    /// Requests the CAD to store an instance of the native object with the given
    /// <paramref name="nativeObjectId"/>, in the given <paramref name="document"/> as the target.
    /// </summary>
    Task SaveNativeObjectAsExternalDocumentAsync(ICadDocument document, string nativeObjectId, string filepath);
}
