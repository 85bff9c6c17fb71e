/*
 * Extension checks that treat a document as usable only when it is open and accessible, and
 * optionally also supports embedded data.
 */
using JetBrains.Annotations;

namespace Eltador
{
    public static class ICadDocumentsExtensions
    {
        /// <summary>
        /// The &amp;&amp; short-circuits, so SupportsEmbeddedData is read only for valid documents.
        /// </summary>
        public static bool IsValidAndSupportsEmbeddedData([NotNull] this Eltador.Cad.Documents.ICadDocument document) =>
            IsValid(document) && document.SupportsEmbeddedData;

        public static bool IsValid([NotNull] this Eltador.Cad.Documents.ICadDocument document)
        {
            return !document.IsClosed && document.IsAccessible;
        }
    }
}
