/*
 * Imports the native document list and the document-change callback, and converts each native
 * Document entry into a Models.Document.
 */
using System.Runtime.InteropServices;
using ScriptApi = Eltador.Sollavex.Plugin.Api.Marshaling.NativeScriptApi;
using Eltador.Marshaling;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeDocumentApi
{
    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(DocumentApi)}_{nameof(GetAllDocuments)}")]
    public static extern BoxedValue<UnmanagedSpan<Document>> GetAllDocuments();

    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(DocumentApi)}_{nameof(SetCallback)}")]
    public static extern void SetCallback(DocumentEventCallback callback);
    
    /// <summary>
    /// The sequential layout matches the native record: an int id, a Bool flag, then a UTF-16 path
    /// span.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct Document
    {
        public readonly int Id;
        public readonly Bool IsActive;
        public readonly UnmanagedSpan<char> Filepath;

        public Document(int id, Bool isActive, UnmanagedSpan<char> filepath)
        {
            Id = id;
            IsActive = isActive;
            Filepath = filepath;
        }

        /// <summary>
        /// GetString copies the path characters into a managed string, so the model does not point
        /// into native memory. A Size above int.MaxValue throws OverflowException from the checked
        /// cast.
        /// </summary>
        public Models.Document Unmarshal() => new(Id, IsActive, Filepath.GetString());
    }

    public delegate void DocumentEventCallback(in UnmanagedSpan<Document> openDocuments);
}
