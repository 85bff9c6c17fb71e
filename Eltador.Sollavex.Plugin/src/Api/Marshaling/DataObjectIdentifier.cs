/*
 * Interop identifier for a data object, with Scope marshaled as a pointer to a UTF-16 string.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct DataObjectIdentifier
    {
        public readonly Guid Id;
        [MarshalAs(UnmanagedType.LPWStr)]
        public readonly string Scope;
        public readonly EltadorDataTagTypes TagType;

        public DataObjectIdentifier(Guid id, string scope, EltadorDataTagTypes tagType)
        {
            Id = id;
            Scope = scope;
            TagType = tagType;
        }

        /// <summary>
        /// A null Scope, as a null native string pointer marshals to, becomes an empty string in
        /// the model.
        /// </summary>
        public Models.DataObjectIdentifier Unmarshal() =>
            new(Id, Scope ?? string.Empty, TagType);
    }
}
