/*
 * Extension methods that define how values travel on the wire between processes. Plain values and
 * GlmSharp vectors and matrices are written field by field with no prefix. Blittable arrays are
 * written as an Int32 count, with -1 meaning null, followed by their raw memory bytes. Object
 * references and arrays are written as 64-bit ObjectIds that the reader's IRemoteContext resolves.
 * Exceptions are passed to the context's ExceptionSerializer. Every Read method consumes exactly
 * what its matching Write produced, in the same order, so the two sides must be changed together.
 */
namespace Eltador.Remote
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using GlmSharp;

    /// <summary>
    /// Extension methods to simplify some tedious tasks working with <see cref="BinaryWriter"/>s.
    /// </summary>
    public static class BinaryReaderWriterExtensions
    {
        /// <summary>
        /// Caches one typed writer delegate per runtime array type, so reflection runs only the
        /// first time a type is seen. GetOrAdd may run the factory more than once when threads
        /// race, but only one result is kept.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ArrayWriter> ArrayWriters =
            new ConcurrentDictionary<Type, ArrayWriter>();

        /// <summary>
        /// Read a <see cref="Guid"/> value.
        /// </summary>
        public static Guid ReadGuid(this BinaryReader reader) =>
            new Guid(reader.ReadBytes(16));
        /// <summary>
        /// Write a <see cref="Guid"/> value.
        /// </summary>
        public static void Write(this BinaryWriter writer, Guid guid) =>
            writer.Write(guid.ToByteArray());
        
        /// <summary>
        /// Read a nullable string.
        /// </summary>
        public static string? ReadNullableString(this BinaryReader reader) =>
            reader.ReadBoolean() ? reader.ReadString() : null;
        /// <summary>
        /// Write a nullable string.
        /// </summary>
        public static void WriteNullable(this BinaryWriter writer, string? value)
        {
            // A null string is sent as a single false flag. A non-null string is sent as true
            // followed by BinaryWriter's length-prefixed string, which ReadNullableString reads
            // back in the same order.
            if (value == null)
                writer.Write(false);
            else
            {
                writer.Write(true);
                writer.Write(value);
            }
        }

        /// <summary>
        /// Read a <see cref="ObjectId"/> value previously written using
        /// <see cref="Write(BinaryWriter,ObjectId)"/>.
        /// </summary>
        public static ObjectId ReadObjectId(this BinaryReader reader) =>
            ObjectId.WrittenByOtherProcess(reader.ReadInt64());

        /// <summary>
        /// Write a <see cref="ObjectId"/> value. The associated object must already have an
        /// <see cref="ObjectId"/> that can be retrieved with
        /// <see cref="RefCounting.GetObjectId{T}"/>.
        /// </summary>
        public static void Write(this BinaryWriter writer, ObjectId objectId) =>
            writer.Write(objectId.Value);
        
        /// <summary>
        /// Read an <see cref="AllocationHandle"/> value.
        /// </summary>
        public static AllocationHandle ReadAllocationHandle(this BinaryReader reader) =>
            new AllocationHandle(reader.ReadInt64());
        
        /// <summary>
        /// Write an <see cref="AllocationHandle"/> value.
        /// </summary>
        public static void Write(this BinaryWriter writer, AllocationHandle allocation) =>
            writer.Write(allocation.Id);

        /// <summary>
        /// Two 32-bit floats, x then y, with no prefix. The layout is 8 bytes and must match
        /// Write(vec2).
        /// </summary>
        public static vec2 ReadVec2(this BinaryReader reader) =>
            new vec2(reader.ReadSingle(), reader.ReadSingle());

        public static void Write(this BinaryWriter writer, vec2 vec)
        {
            writer.Write(vec.x);
            writer.Write(vec.y);
        }

        /// <summary>
        /// Three doubles in x, y, z order, 24 bytes in all, matching Write(dvec3).
        /// </summary>
        public static dvec3 ReadDvec3(this BinaryReader reader) =>
            new dvec3(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());

        public static void Write(this BinaryWriter writer, dvec3 vec)
        {
            writer.Write(vec.x);
            writer.Write(vec.y);
            writer.Write(vec.z);
        }

        /// <summary>
        /// Four doubles in x, y, z, w order, 32 bytes in all, matching Write(dvec4).
        /// </summary>
        public static dvec4 ReadDvec4(this BinaryReader reader) =>
            new dvec4(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());

        public static void Write(this BinaryWriter writer, dvec4 vec)
        {
            writer.Write(vec.x);
            writer.Write(vec.y);
            writer.Write(vec.z);
            writer.Write(vec.w);
        }

        /// <summary>
        /// Reads 16 doubles (128 bytes) in the order of dmat4's integer indexer, which is the same
        /// order Write(dmat4) uses, so the matrix round-trips element for element.
        /// </summary>
        public static dmat4 ReadDmat4(this BinaryReader reader)
        {
            dmat4 mat = default;
            
            for (int i = 0; i < 16; i++)
                mat[i] = reader.ReadDouble();
            
            return mat;
        }
        
        public static void Write(this BinaryWriter writer, dmat4 mat)
        {
            for (int i = 0; i < 16; i++)
                writer.Write(mat[i]);
        }

        /// <summary>
        /// Reads the format that WriteBlittable produces: an Int32 count, then count times
        /// SizeOf&lt;T&gt; bytes copied straight into the array's memory. For example, an int[] of
        /// 3 arrives as a count of 3 followed by 12 bytes. Both ends must share T's memory layout
        /// and byte order. A count of -1 yields null.
        /// </summary>
        public static T[] ReadBlittable<T>(this BinaryReader reader) where T : struct
        {
            int count = reader.ReadInt32();

            if (count == -1)
                return null;
            
            // Runs before the array is allocated. Negative counts, byte totals above int.MaxValue,
            // and counts larger than the bytes left in a seekable stream are rejected instead of
            // allocating a huge array.
            CheckElementCount(reader, count, Unsafe.SizeOf<T>());
            
            var result = new T[count];

            if (count > 0)
            {
                var byteCount = count * Unsafe.SizeOf<T>();
                var bytes = reader.ReadBytes(byteCount);
                // ReadBytes returns fewer bytes at the end of the stream instead of throwing. This
                // check turns a short read into EndOfStreamException, which matters for streams
                // that cannot seek, where CheckElementCount cannot detect truncation.
                if (bytes.Length != byteCount)
                    throw new EndOfStreamException();
                Unsafe.CopyBlock(
                    ref Unsafe.As<T, byte>(ref result[0]),
                    ref bytes[0],
                    (uint) bytes.Length);
            }

            return result;
        }

        /// <summary>
        /// Fills a caller-supplied array instead of allocating one. The count on the wire must
        /// equal the array's length, so a null marker of -1 also ends in ArgumentException.
        /// </summary>
        public static void ReadBlittable<T>(this BinaryReader reader, T[] array)
            where T : struct
        {
            int count = reader.ReadInt32();

            if (count != array.Length)
                throw new ArgumentException("Provided array has wrong length.");
            
            if (count > 0)
            {
                var bytes = reader.ReadBytes(count * Unsafe.SizeOf<T>());
                Unsafe.CopyBlock(
                    ref Unsafe.As<T, byte>(ref array[0]),
                    ref bytes[0],
                    (uint) bytes.Length);
            }
        }

        /// <summary>
        /// Inverse of ReadBlittable. A null array is written as -1 with no bytes after it.
        /// Otherwise the array's memory is copied into a temporary byte buffer and written after
        /// the length.
        /// </summary>
        public static void WriteBlittable<T>(this BinaryWriter writer, T[]? data) where T : struct
        {
            if (data == null)
            {
                writer.Write(-1);
                return;
            }
            
            writer.Write(data.Length);
            
            if (data.Length > 0)
            {
                var bytes = new byte[data.Length * Unsafe.SizeOf<T>()];
                Unsafe.CopyBlock(
                    ref bytes[0], 
                    ref Unsafe.As<T, byte>(ref data[0]), 
                    (uint) bytes.Length);
                writer.Write(bytes);
            }
        }
        
        /// <summary>
        /// Lets a caller pass an array whose element type is known only at run time. For example,
        /// an int[] is routed to the cached WriteUntypedArray&lt;int&gt; delegate, which produces
        /// the same bytes as WriteBlittable&lt;int&gt;.
        /// </summary>
        public static void WriteBlittable(this BinaryWriter writer, Array? data)
        {
            if (data == null)
                writer.Write(-1);
            else
                GetOrCreateArrayWriter(data.GetType())(writer, data);
        }
        
        /// <remarks>
        /// Does not support immutable arrays.
        /// </remarks>
        public static T[]? ReadArrayInBackground<T>(this RemoteBinaryReader reader) where T : struct
        {
            var arrayId = reader.ReadObjectId();
            // A length follows the id only when the id is remote here. That is the case exactly
            // when the writer saw it as local and appended the length in
            // WriteArrayForReadingInBackground, because ReadObjectId negates the value.
            var arrayLength = arrayId.IsRemote ? reader.ReadInt32() : -1;
            var (result, task) = reader.Context.GetArrayInBackground<T>(arrayId, arrayLength);
            // The optional task is queued on the reader so that WaitForBackgroundTasksAsync can
            // await it later, rather than blocking this read.
            if (task != null)
                reader.AddBackgroundTask(task);
            return result;
        }

        /// <remarks>
        /// Does not support immutable arrays.
        /// </remarks>
        public static void WriteArrayForReadingInBackground<T>(
            this RemoteBinaryWriter writer, T[]? array)
        {
            var arrayId = writer.Context.GetObjectId(array);
            writer.Write(arrayId);
            // ObjectId.Null has a value of 0 and is not local, so a null array writes only its id
            // and never touches Length.
            if (arrayId.IsLocal)
                writer.Write(array.Length);
        }

        /// <summary>
        /// Only the id is on the wire here. The context resolves the array asynchronously, unlike
        /// the background variant, which also carries a length.
        /// </summary>
        public static async Task<T[]?> ReadArrayAsync<T>(this RemoteBinaryReader reader) where T : struct
        {
            var arrayId = reader.ReadObjectId();
            return await reader.Context.GetArrayAsync<T>(arrayId).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Read an object reference that can be null, or objects that are only
        /// registered with <see cref="IRemoteContext.RegisterNpcObject{T}"/>.
        /// </summary>
        public static async Task<T?> ReadReferenceAsync<T>(this RemoteBinaryReader reader) where T : class
        {
            var objId = reader.ReadObjectId();
            return await reader.Context.GetObjectAsync<T>(objId).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Read an object reference that is guaranteed to have been created in-process with
        /// <see cref="IRemoteContext.CreateLocalObjectId{T}"/>, i.e. not as result of a remote call,
        /// and will thus be available immediately. Null values are allowed.
        /// </summary>
        public static T? ReadLocalReference<T>(this RemoteBinaryReader reader) where T : class
        {
            var objId = reader.ReadObjectId();
            // A null id returns null without asking the context, so only non-null ids need a
            // registered local object.
            return objId.IsNull ? null : reader.Context.GetLocalObject<T>(objId);
        }

        /// <summary>
        /// Write an object reference. The object must be null, registered with
        /// <see cref="IRemoteContext.RegisterNpcObject{T}"/>, or must have an <see cref="ObjectId"/>
        /// that can be retrieved with <see cref="RefCounting.GetObjectId{T}"/>.
        /// 
        /// If the object is not null, <see cref="RemoteBinaryWriter.KeepAlive"/> must be set or this
        /// method will throw.
        /// </summary>
        public static void WriteReference<T>(this RemoteBinaryWriter writer, T? obj) where T : class
        {
            var objId = writer.Context.GetObjectId(obj);
            writer.Write(objId);
            // The KeepAlive callback runs after the id is written, once for each non-null object,
            // so the object stays reachable while its id is in flight.
            if (obj != null)
                writer.KeepAlive(obj);
        }

        /// <summary>
        /// Read an array of object references.
        /// </summary>
        public static async Task<T?[]> ReadReferencesAsync<T>(this RemoteBinaryReader reader) where T : class
        {
            var count = reader.ReadInt32();
            // Each reference occupies at least one Int64 id on the wire, so sizing by sizeof(long)
            // rejects counts that exceed the remaining stream before the result array is
            // allocated.
            CheckElementCount(reader, count, sizeof(long));
            var result = new T?[count];
            // References are awaited one at a time because each read consumes the next id from the
            // shared stream. Starting them in parallel would interleave reads.
            for (int i = 0; i < count; i++)
                result[i] = await ReadReferenceAsync<T>(reader).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Write an array of object references.
        /// </summary>
        /// <seealso cref="WriteReference{T}"/>
        public static void WriteReferences<T>(this RemoteBinaryWriter writer, T?[] objects) where T : class
        {
            // Writes a count, then one id per element. Null elements become null ids, and every
            // non-null element is passed to KeepAlive through WriteReference.
            writer.Write(objects.Length);
            foreach (var o in objects)
                writer.WriteReference(o);
        }

        public static async Task<Exception> ReadExceptionAsync(this RemoteBinaryReader reader)
        {
            // The exception format belongs entirely to the context's ExceptionSerializer. This
            // method and the Write overload below only route to it.
            return await reader.Context.ExceptionSerializer.DeserializeAsync(reader);
        }
        
        public static void Write(this RemoteBinaryWriter writer, Exception exception)
        {
            writer.Context.ExceptionSerializer.Serialize(writer, exception);
        }

        private static ArrayWriter GetOrCreateArrayWriter(Type arrayType)
        {
            // Finds the private generic WriteUntypedArray, closes it over the array's element
            // type, and turns it into an ArrayWriter delegate. An element type that breaks the
            // struct constraint makes MakeGenericMethod throw.
            return ArrayWriters.GetOrAdd(
                arrayType, type => 
                    (ArrayWriter) typeof(BinaryReaderWriterExtensions)
                    .GetMethod(nameof(WriteUntypedArray), BindingFlags.Static | BindingFlags.NonPublic)
                    !.MakeGenericMethod(type.GetElementType()!)
                    .CreateDelegate(typeof(ArrayWriter)));
        }
        
        /// <summary>
        /// Bridges the untyped Array to the typed WriteBlittable by casting back to T[].
        /// </summary>
        private static void WriteUntypedArray<T>(BinaryWriter writer, Array array) where T : struct =>
            writer.WriteBlittable<T>((T[]) array);

        private static void CheckElementCount(BinaryReader reader, int count, int elementSize)
        {
            if (count < 0)
                throw new InvalidDataException($"Invalid element count: {count}.");

            // The multiplication is done in long to avoid int overflow. For example, a count of
            // 1,000,000,000 with 4-byte elements gives 4,000,000,000 bytes, which is rejected here
            // rather than wrapping to a negative int.
            var byteCount = (long) count * elementSize;
            if (byteCount > int.MaxValue)
                throw new InvalidDataException($"Element count too large: {count}.");

            var stream = reader.BaseStream;
            // This check works only on seekable streams. Other streams rely on the short-read
            // check after ReadBytes.
            if (stream.CanSeek && byteCount > stream.Length - stream.Position)
                throw new EndOfStreamException();
        }

        private delegate void ArrayWriter(BinaryWriter writer, Array array);
    }
}
