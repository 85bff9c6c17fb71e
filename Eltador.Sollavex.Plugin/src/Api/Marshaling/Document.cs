/*
 * Describes an open document for interop: an id, a one-byte active flag and the file path
 * marshaled as a COM BSTR string.
 */
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct Document
    {
        public readonly int Id;
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool IsActive;

        [MarshalAs(UnmanagedType.BStr)]
        public readonly string Filepath;

        public Document(int id, bool isActive, string filepath)
        {
            Id = id;
            IsActive = isActive;
            Filepath = filepath;
        }
    }
}
