/*
 * Interop metadata of a data object, with its bools marshaled as single bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct DataObjectMetadata
    {
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool IsDeleted;
        public readonly long Timestamp;
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool IsShared;
        public readonly Guid ObjectId;

        /// <summary>
        /// IsShared is not a parameter; this constructor always sets it to false.
        /// </summary>
        public DataObjectMetadata(bool isDeleted, long timestamp, Guid objectId)
        {
            IsDeleted = isDeleted;
            Timestamp = timestamp;
            IsShared = false;
            ObjectId = objectId;
        }

        /// <summary>
        /// Arguments follow the model constructor's order, with Timestamp before IsDeleted, which
        /// differs from the field order here.
        /// </summary>
        public Models.DataObjectMetadata Unmarshal() => new(
            Timestamp,
            IsDeleted,
            IsShared,
            ObjectId);
    }
}
