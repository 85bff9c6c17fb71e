using System;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// Sollavex document.
    /// </summary>
    /// <param name="Id">Document id.</param>
    /// <param name="IsActive">Document active state.</param>
    /// <param name="Filepath">Full path to .vwx file.</param>
    public record Document(int Id, bool IsActive, string Filepath);

    /// <summary>
    /// Carries the complete set of currently open documents, not only the ones that changed.
    /// </summary>
    public class DocumentsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Keeps the caller's array reference; later edits to that array show through.
        /// </summary>
        public DocumentsChangedEventArgs(Document[] openDocuments)
        {
            OpenDocuments = openDocuments;
        }

        public Document[] OpenDocuments { get; }
    }
}
