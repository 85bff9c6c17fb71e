using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;

namespace Eltador.Cad.Views;

public interface ICadViews
{
    /// <summary>
    /// Event to indicate that the plugin shall open the view panel in the CAD application.
    /// </summary>
    event EventHandler<OpenViewPanelRequestedEventArgs>? OpenViewPanelRequested;

    /// <summary>
    /// Gets whether the CAD application allows for a view to be created in a given document with a given projection state.
    /// </summary>
    Task<bool> CanCreateViewAsync(ICadDocument document, ProjectionState projectionState);

    /// <summary>
    /// Sends the command to the CAD application to create a view, which will eventually lead to an event call on <see cref="ViewAdded"/>.
    /// </summary>
    /// <remarks>
    /// This call can throw an <see cref="InvalidOperationException"/> in the case that creating the view is not supported in the given document.
    /// </remarks>
    Task CreateViewAsync(ViewportSnapshot viewportSnapshot, string viewName);

    /// <summary>
    /// Views are listed per document.
    /// </summary>
    Task<ICadView[]> GetAllViewsAsync(ICadDocument document);

    /// <summary>
    /// Validation takes only the name, without a document.
    /// </summary>
    Task<ViewNameValidationResult> ValidateViewNameAsync(string name);

    event EventHandler<ViewAddedEventArgs>? ViewAdded;

    event EventHandler<ViewRemovedEventArgs>? ViewRemoved;

    event EventHandler<ViewChangedEventArgs>? ViewChanged;
}
