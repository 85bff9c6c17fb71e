#nullable disable
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using ILiveViewport = Eltador.Cad.RenderingSync.ILiveViewport;

namespace Eltador.Cad.RenderingSync
{
    /// <summary>
    /// Determines the context for the viewport
    /// whether the document or view context is important.
    /// </summary>
    public sealed class ViewportContext
    {
        /// <summary>
        /// View is null for a document-only context and must be checked before use.
        /// </summary>
        public ICadDocument Document { get; }
        public ICadView View { get; }

        /// <summary>
        /// Private, so contexts only come from the two factories below.
        /// </summary>
        private ViewportContext(ICadDocument document, ICadView view)
        {
            Document = document;
            View = view;
        }

        /// <summary>
        /// Determines the document context for the viewport.
        /// </summary>
        public static ViewportContext CreateFromDocument(ICadDocument document)
        {
            // default leaves View null, which marks the context as document-wide.
            return new(document, default);
        }
        /// <summary>
        /// Determines the viewport context to the parent document and specified view.
        /// </summary>
        public static ViewportContext CreateFromView(ICadView view)
        {
            // The document is taken from the view itself, so the two always belong together.
            return new(view.Document, view);
        }
    }
}
