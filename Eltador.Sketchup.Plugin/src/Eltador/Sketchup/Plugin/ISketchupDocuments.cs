using Eltador.Cad.Documents;
using System;


namespace Eltador.Sketchup.Plugin;

/// <summary>
/// The ISketchupDocuments defines interface for central documents manager
/// </summary>
public interface ISketchupDocuments : ICadDocuments
{
    /// <summary>
    /// Called when a document is opening.
    /// </summary>
    event EventHandler<DocumentOpenedEventArgs> DocumentOpening;
}
