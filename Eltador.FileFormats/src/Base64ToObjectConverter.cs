/*
 * A Newtonsoft converter that stores a value type, or an array of value types, as one Base64
 * string of its marshalled bytes. WriteJson copies an array's memory directly or marshals a single
 * struct into a pinned buffer. ReadJson reverses these steps and first checks that the byte count
 * fits the target type. A null value and a JSON null map to each other in both directions.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace Eltador.FileFormats
{
    /// <summary>
    /// Writes a blittable struct, or an array of them, as one Base64 string of its raw bytes
    /// (for example vec3[] points, int[] indices or a quat) and reads it back.
    /// </summary>
    public class Base64ToObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // For an array the element type decides, so int[] qualifies and string[] does not.
            Type type = objectType.IsArray ? objectType.GetElementType()! : objectType;
            return type.IsValueType;
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value is null)
            {
                writer.WriteNull();
                return;
            }

            byte[] bytes;
            if (value is Array array)
            {
                // The size is the element count times the marshalled element size. For example, an
                // int[] of 4 gives 4 × 4 = 16 bytes.
                bytes = new byte[array.Length * Marshal.SizeOf(array.GetType().GetElementType()!)];
                // Pinning keeps the garbage collector from moving the array while its address is
                // read. The finally releases the pin even if the copy throws.
                GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
                try
                {
                    Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, bytes.Length);
                }
                finally
                {
                    handle.Free();
                }
            }
            else
            {
                bytes = new byte[Marshal.SizeOf(value)];
                GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                try
                {
                    // The last argument is false because the new buffer holds no earlier structure
                    // to release.
                    Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
                }
                finally
                {
                    handle.Free();
                }
            }

            writer.WriteValue(Convert.ToBase64String(bytes));
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // A token that is not a string makes this cast throw.
            byte[] bytes = Convert.FromBase64String((string)reader.Value!);

            if (objectType.IsArray)
            {
                Type elementType = objectType.GetElementType()!;
                int elementSize = Marshal.SizeOf(elementType);
                // For example, 16 bytes read as int[] give 4 elements, and 18 bytes are rejected.
                if (bytes.Length % elementSize != 0)
                {
                    throw new JsonSerializationException($"{bytes.Length} bytes are no whole number of {elementType.Name} elements.");
                }

                Array array = Array.CreateInstance(elementType, bytes.Length / elementSize);
                GCHandle arrayHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
                try
                {
                    Marshal.Copy(bytes, 0, arrayHandle.AddrOfPinnedObject(), bytes.Length);
                }
                finally
                {
                    arrayHandle.Free();
                }
                return array;
            }

            // A single value must fill exactly its marshalled size, neither more nor fewer bytes.
            if (bytes.Length != Marshal.SizeOf(objectType))
            {
                throw new JsonSerializationException($"{bytes.Length} bytes do not hold one {objectType.Name}.");
            }

            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                // The struct is built from the pinned bytes before the finally releases the pin.
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), objectType);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
