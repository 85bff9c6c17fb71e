/*
 * Converts exceptions to and from a wire format so they can cross a remote connection. Callers
 * register serializer and deserializer pairs per exception type. Serialize writes the actual type
 * name, the name of the nearest registered base type, the message, the stack trace, any inner
 * exception recursively, the custom payload and then the Data entries. DeserializeAsync reads them
 * back in exactly that order. The receiver needs a deserializer registered under the same type
 * name the sender chose, and only null and string Data values survive the trip.
 */
namespace Eltador.Remote
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.ExceptionServices;
    using System.Threading.Tasks;
    using Eltador;

    /// <summary>
    /// A serialization and deserialization helper for exceptions to pass them over the
    /// network.
    /// </summary>
    public class ExceptionSerializer : IExceptionSerializer
    {
        /// <summary>
        /// Serializers are keyed by Type so that FindSerializer can walk up the inheritance chain.
        /// Deserializers are keyed by full type name because the reader only has the name from the
        /// wire.
        /// </summary>
        private readonly Dictionary<Type, Serializer<Exception>> _serializers =
            new Dictionary<Type, Serializer<Exception>>();

        private readonly Dictionary<string, Deserializer<Exception>> _deserializers =
            new Dictionary<string, Deserializer<Exception>>();

        /// <summary>
        /// Register a serializer and deserializer pair for an exception type.
        /// </summary>
        public void Register<TException>(
            Serializer<TException> serializer, Deserializer<TException> deserializer)
            where TException : Exception
        {
            // Registering the same type again replaces the earlier pair. The wrapper casts the
            // Exception back to TException, which is always valid because FindSerializer only
            // picks a serializer registered for the exception's own type or one of its base types.
            _serializers[typeof(TException)] =
                (writer, target) => serializer(writer, (TException) target);
            _deserializers[typeof(TException).FullName!] =
                async (reader, exceptionMessage, innerException) => await deserializer(reader,
                    exceptionMessage, innerException);
        }
        
        public void Serialize(RemoteBinaryWriter writer, Exception ex)
        {
            var (serializer, typeRegistered) = FindSerializer(ex.GetType());
            
            // The actual type name is sent for information only and ends up in
            // Data["OriginalType"]. Only the registered name on the next line chooses the
            // deserializer.
            writer.Write(ex.GetType().FullName!);
            
            writer.Write(typeRegistered.FullName!);
            writer.WriteNullable(ex.Message);
            writer.WriteNullable(ex.StackTrace);
            // The inner exception is written before this exception's custom payload, so the reader
            // has to rebuild it first and pass it into the outer deserializer.
            if (ex.InnerException != null)
            {
                writer.Write(true);
                Serialize(writer, ex.InnerException);
            }
            else
            {
                writer.Write(false);
            }
            serializer(writer, ex);
            SerializeData(writer, ex);
        }
        
        public async Task<Exception> DeserializeAsync(RemoteBinaryReader reader)
        {
            var typeName = reader.ReadString();
            var typeRegistered = reader.ReadString();
            
            // An unregistered name throws KeyNotFoundException before any other field is read.
            var deserializer = _deserializers[typeRegistered];
            
            var message = reader.ReadNullableString();
            var stackTrace = reader.ReadNullableString();
            // Recursion mirrors Serialize, so a chain of nested inner exceptions is rebuilt from
            // the innermost one outward.
            var innerException = reader.ReadBoolean()
                ? await DeserializeAsync(reader)
                : null;
            var exception = await deserializer(reader, message, innerException);
            
            DeserializeData(reader, exception);
            
            // Runs after DeserializeData, so this entry overwrites any Data value of the same key
            // that came over the wire.
            exception.Data["OriginalType"] = typeName;
            
            // SetRemoteStackTrace attaches the sender's trace so that it appears in the rebuilt
            // exception's StackTrace.
            if (stackTrace != null)
                ExceptionDispatchInfo.SetRemoteStackTrace(exception, stackTrace);
            
            return exception;
        }

        /// <summary>
        /// Walks from the exception's own type up through its base types and stops at the first one
        /// with a serializer. For example, if only Exception is registered, an
        /// InvalidOperationException passes through SystemException to Exception and is sent as
        /// "System.Exception". The walk ends with ArgumentException once no base type is left.
        /// </summary>
        private (Serializer<Exception> serializer, Type typeRegistered) FindSerializer(Type type)
        {
            while (type != null)
            {
                if (_serializers.TryGetValue(type, out var serializer))
                    return (serializer, type);

                type = type.BaseType;
            }

            throw new ArgumentException(
                "Did not find a serializer for this exception type.", nameof(type));
        }
        
        private void SerializeData(BinaryWriter writer, Exception ex)
        {
            foreach (DictionaryEntry kvp in ex.Data)
            {
                SerializeDynamic(writer, kvp.Key);
                SerializeDynamic(writer, kvp.Value);
            }

            // A lone Null tag marks the end of the key and value pairs, which is what stops the
            // loop in DeserializeData.
            SerializeDynamic(writer, null);
        }

        private void DeserializeData(BinaryReader reader, Exception ex)
        {
            // Reads a key, stops at the Null end marker, and otherwise reads the value that
            // follows and stores it under that key.
            for (object? key = DeserializeDynamic(reader); key != null; key = DeserializeDynamic(reader))
            {
                var value = DeserializeDynamic(reader);
                ex.Data[key] = value;
            }
        }

        private void SerializeDynamic(BinaryWriter writer, object? o)
        {
            switch (o)
            {
                case null:
                    writer.Write((byte) SimpleDataTypes.Null);
                    return;
                case string s:
                    writer.Write((byte) SimpleDataTypes.String);
                    writer.Write(s);
                    return;
                // Non-string values keep only their type name and lose their content. They come
                // back as UnknownData placeholders.
                default:
                    writer.Write((byte) SimpleDataTypes.Other);
                    writer.Write(o.GetType().FullName!);
                    return;
            }

        }

        private object? DeserializeDynamic(BinaryReader reader)
        {
            var type = (SimpleDataTypes) reader.ReadByte();
            switch (type)
            {
                case SimpleDataTypes.Null:
                    return null;
                case SimpleDataTypes.String:
                    return reader.ReadString();
                case SimpleDataTypes.Other:
                    return new UnknownData(reader.ReadString());
                // Any tag byte outside the enum stops deserialization with ArgumentException.
                default:
                    throw new ArgumentException($"Invalid data type: {type}");
            }
        }
        
        /// <summary>
        /// Placeholder for a Data value that could not be sent. It only prints the name of the
        /// original type.
        /// </summary>
        public class UnknownData
        {
            private readonly string _originalType;

            public UnknownData(string originalType) => _originalType = originalType;

            public override string ToString() => $"Unknown data of type {_originalType}";
        }
        
        /// <summary>
        /// The implicit byte values (Null 0, Other 1, String 2) are written to the wire, so
        /// reordering the members breaks compatibility with the peer.
        /// </summary>
        private enum SimpleDataTypes : byte { Null, Other, String }

        /// <summary>
        /// Handed to the object-reference surrogate as StreamingContext.Context while an exception
        /// is written: the context that gives ids, and what keeps a referenced object alive.
        /// </summary>
        public class SerializationContext
        {
            public IRemoteContext Context { get; init; }
            public Action<object> KeepAlive { get; init; }
        }

        /// <summary>
        /// Handed to the object-reference surrogate while an exception is read back.
        /// </summary>
        public class DeserializationContext
        {
            public IRemoteContext Context { get; init; }
        }

        /// <summary>
        /// Deserializers get the message and the already rebuilt inner exception, and read only the
        /// custom payload that their paired Serializer wrote.
        /// </summary>
        public delegate Task<TException> Deserializer<TException>(
            RemoteBinaryReader reader, string? exceptionMessage, Exception? innerException)
            where TException : Exception;

        public delegate void Serializer<TException>(
            RemoteBinaryWriter writer, TException target) where TException : Exception;
    }
}
