/*
 * Document collection that also announces documents being opened and exposes a loading document,
 * possibly null.
 */
namespace Eltador.Rhino.Plugin.Documents
{
  using System;

  using Eltador.Cad.Documents;

  public interface IRhinoDocuments : ICadDocuments
  {
    event EventHandler<DocumentOpenedEventArgs> DocumentOpening;

    RhinoDocument? LoadingDocument { get; }
  }
}
