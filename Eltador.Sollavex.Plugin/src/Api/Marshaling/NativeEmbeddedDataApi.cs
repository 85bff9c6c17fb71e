/*
 * P/Invoke bindings for data embedded in objects in the native library, plus readonly mirror
 * structs for the records exchanged across that boundary. Reads come back as BoxedValue spans of
 * entries or raw bytes. Writes pass an identifier or a full entry by reference, with the payload
 * as a byte span. Each mirror struct's Unmarshal copies its spans into managed strings and builds
 * the matching Models type, nesting from the entry down to its identifier and metadata.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeEmbeddedDataApi
{
    /// <summary>
    /// Returns a BoxedValue over the entry span rather than a managed array; each element is
    /// converted through DataObjectEntry.Unmarshal.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "EmbeddedDataApi_GetAllEntries")]
    public static extern BoxedValue<UnmanagedSpan<DataObjectEntry>> GetAllEntries(EltadorDataTagTypes tagType);

    /// <summary>
    /// Local and shared payloads come back as byte spans, not char spans, so the text encoding is
    /// decided on the managed side, unlike Scope, which is a char span.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "EmbeddedDataApi_GetLocal")]
    public static extern BoxedValue<UnmanagedSpan<byte>> GetLocal(in Guid objectId);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "EmbeddedDataApi_GetShared")]
    public static extern BoxedValue<UnmanagedSpan<byte>> GetShared(in Guid objectId);

    /// <summary>
    /// CreateLocal takes only the identifier, whereas CreateShared and ModifyShared take a whole
    /// DataObjectEntry, so the native side also receives the timestamp, the deleted flag and the
    /// object id.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "EmbeddedDataApi_CreateLocal")]
    public static extern void CreateLocal(in DataObjectIdentifier dataObjectIdentifier, in UnmanagedSpan<byte> data);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "EmbeddedDataApi_CreateShared")]
    public static extern void CreateShared(in DataObjectEntry dataObjectEntry, in UnmanagedSpan<byte> data);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "EmbeddedDataApi_ModifyShared")]
    public static extern void ModifyShared(in DataObjectEntry dataObjectEntry, in UnmanagedSpan<byte> data);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "EmbeddedDataApi_Delete")]
    public static extern void Delete(in Guid objectId);

    /// <summary>
    /// Native-layout counterpart of Models.DataObjectIdentifier, in which Scope is a char span
    /// rather than a managed string.
    /// </summary>
    public readonly struct DataObjectIdentifier
    {
        public readonly Guid Id;
        public readonly UnmanagedSpan<char> Scope;
        public readonly EltadorDataTagTypes TagType;

        public DataObjectIdentifier(Guid id, UnmanagedSpan<char> scope, EltadorDataTagTypes tagType)
        {
            Id = id;
            Scope = scope;
            TagType = tagType;
        }

        /// <summary>
        /// Copies Scope into a managed string and turns null into empty, so the model never holds a
        /// null scope. A null GetString result becomes "", while a non-empty scope passes through
        /// unchanged.
        /// </summary>
        public Models.DataObjectIdentifier Unmarshal()
        {
            var scope = Scope.GetString();
            return new Models.DataObjectIdentifier(Id, string.IsNullOrEmpty(scope) ? string.Empty : scope, TagType);
        }
    }

    /// <summary>
    /// Native mirror of object metadata; the flags are marshaling Bools, and Timestamp stays a raw
    /// long that goes to the model as it is.
    /// </summary>
    public readonly struct DataObjectMetadata
    {
        public readonly Eltador.Marshaling.Bool IsDeleted;
        public readonly long Timestamp;
        public readonly Eltador.Marshaling.Bool IsShared;
        public readonly Guid ObjectId;

        /// <summary>
        /// This constructor always sets IsShared to false, so every instance built through it
        /// reports IsShared as false; only instances filled by native code can carry true.
        /// </summary>
        public DataObjectMetadata(bool isDeleted, long timestamp, Guid objectId)
        {
            IsDeleted = isDeleted;
            Timestamp = timestamp;
            IsShared = false;
            ObjectId = objectId;
        }

        /// <summary>
        /// The model constructor takes Timestamp first and IsDeleted second, which differs from the
        /// field order, so keep this argument order when editing.
        /// </summary>
        public Models.DataObjectMetadata Unmarshal()
        {
            return new Models.DataObjectMetadata(Timestamp, IsDeleted, IsShared, ObjectId);
        }
    }

    /// <summary>
    /// Pairs an identifier with its metadata; this is the struct that CreateShared and ModifyShared
    /// send by reference.
    /// </summary>
    public readonly struct DataObjectEntry
    {
        public readonly DataObjectIdentifier Id;
        public readonly DataObjectMetadata Metadata;

        public DataObjectEntry(DataObjectIdentifier id, DataObjectMetadata metadata)
        {
            Id = id;
            Metadata = metadata;
        }

        /// <summary>
        /// Unmarshals both halves independently, so the null-to-empty scope rule of
        /// DataObjectIdentifier.Unmarshal applies here as well.
        /// </summary>
        public Models.DataObjectEntry Unmarshal()
        {
            return new Models.DataObjectEntry(Id.Unmarshal(), Metadata.Unmarshal());
        }
    }
}
