/*
 * Keeps an ordered set of typed data blocks (int, short, float and GlmSharp vector arrays) and
 * turns them into one contiguous binary buffer, optionally AES-encrypted, with views that record
 * where each block lies. Blocks come in through the Append overloads, which copy the input,
 * compute bounds and assign a fresh Guid, or through the stream constructor, which decodes an
 * existing buffer against its views. A list keeps block order, which fixes the offsets CreateViews
 * reports, and a Guid dictionary gives direct lookup. AddBlock and RemoveBlock keep the two
 * collections in step. The nested Serializer writes and reads the byte layout, and both sides
 * count offsets from the first byte after the encryption preamble.
 */
using System.Buffers;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Eltador.FileFormats.AssetFormat.Serialization;

/// <summary>
/// Creates and assembles data buffers and their views for assets.
/// </summary>
public class BufferBuilder
{
    /// <summary>
    /// Insertion order here alone determines each block's byte offset, both in the serialized
    /// output and in CreateViews.
    /// </summary>
    private readonly List<Block> _blocks;
    /// <summary>
    /// Must always hold exactly the blocks in _blocks, keyed by Id.
    /// </summary>
    private readonly Dictionary<Guid, Block> _blocksLookup;
    /// <summary>
    /// Written as the first int of the serialized buffer, and read back from that int when loading.
    /// </summary>
    private readonly BufferEncryption _encryption;

    public Guid[] DataIds => this._blocks.Select(b => b.Id).ToArray();

    public int DataCount => this._blocks.Count;

    /// <summary>
    /// Constructor for creating a buffer builder from a serialized asset buffer.
    /// </summary>
    /// <param name="stream">The serialized input stream.</param>
    /// <param name="views">Mappings between data blocks.</param>
    public BufferBuilder(Stream stream, IEnumerable<AssetBufferView> views)
    {
        // Blocks come back in the same order as views, each with a newly generated Id, so Guids
        // are not stable across loads.
        this._blocks = Serializer.Deserialize(stream, views.ToArray(), out this._encryption).ToList();
        this._blocksLookup = this._blocks.ToDictionary(b => b.Id);
    }

    /// <summary>
    /// Constructor for creating a buffer builder.
    /// </summary>
    /// <param name="bufferEncryption">The encryption mode of the serialized buffer data.</param>
    public BufferBuilder(BufferEncryption bufferEncryption)
    {
        this._blocks = new List<Block>();
        this._blocksLookup = new Dictionary<Guid, Block>();
        this._encryption = bufferEncryption;
    }

    /// <summary>
    /// Appends a 2d vector buffer view element.
    /// </summary>
    /// <param name="data">The data to append.</param>
    /// <returns>A unique identifier for the appended buffer.</returns>
    public Guid Append(GlmSharp.vec2[] data) => AppendVectorBlock(data, BufferContentType.Vec2_Float);

    /// <summary>
    /// Appends a 3d vector buffer view element.
    /// </summary>
    /// <param name="data">The data to append.</param>
    /// <returns>A unique identifier for the appended buffer.</returns>
    public Guid Append(GlmSharp.vec3[] data) => AppendVectorBlock(data, BufferContentType.Vec3_Float);

    /// <summary>
    /// Appends a 4d vector buffer view element.
    /// </summary>
    /// <param name="data">The data to append.</param>
    /// <returns>A unique identifier for the appended buffer.</returns>
    public Guid Append(GlmSharp.vec4[] data) => AppendVectorBlock(data, BufferContentType.Vec4_Float);

    /// <summary>
    /// T is constrained to IReadOnlyList&lt;float&gt; so GetBounds can compute per-component
    /// bounds.
    /// </summary>
    private Guid AppendVectorBlock<T>(T[] data, BufferContentType bufferContentType)
        where T : IReadOnlyList<float>
    {
        // An empty array throws here, because bounds use the first element and Min/Max.
        var bounds = GetBounds(data);
        // CreateViews overrides BufferIndex and Offset, so the zeros set here never reach its
        // callers. Length is in bytes, and ToArray copies the input, so later changes to the
        // caller's array do not affect the block.
        var block = new Block
        {
            BufferView = new AssetBufferView
                { BufferIndex = 0, Offset = 0, ElementCount = data.Length, Length = data.Length * Marshal.SizeOf<T>(), Type = bufferContentType, Max = bounds.Max, Min = bounds.Min },
            Id = Guid.NewGuid(),
            Data = data.ToArray()
        };

        return AddBlock(block);
    }
    
    /// <summary>
    /// Appends a int buffer view element.
    /// </summary>
    /// <param name="data">The data to append.</param>
    /// <returns>A unique identifier for the appended buffer.</returns>
    public Guid Append(int[] data)
    {
        // Example: five ints give Length 5 * 4 = 20, and Min and Max are one-element arrays.
        var bounds = GetBounds(data);
        var block = new Block
        {
            BufferView = new AssetBufferView
            {
                BufferIndex = 0, Offset = 0, ElementCount = data.Length, Length = data.Length * Marshal.SizeOf<int>(), Type = BufferContentType.Int,
                Max = bounds.Max,
                Min = bounds.Min
            },
            Id = Guid.NewGuid(),
            Data = data.ToArray()
        };

        return AddBlock(block);
    }
    
    /// <summary>
    /// Appends a short buffer view element.
    /// </summary>
    /// <param name="data">The data to append.</param>
    /// <returns>A unique identifier for the appended buffer.</returns>
    public Guid Append(short[] data)
    {
        var bounds = GetBounds(data);
        var block = new Block
        {
            BufferView = new AssetBufferView
            {
                BufferIndex = 0, Offset = 0, ElementCount = data.Length, Length = data.Length * Marshal.SizeOf<short>(), Type = BufferContentType.Short,
                Max = bounds.Max,
                Min = bounds.Min
            },
            Id = Guid.NewGuid(),
            Data = data.ToArray()
        };

        return AddBlock(block);
    }
    
    /// <summary>
    /// Appends a float buffer view element.
    /// </summary>
    /// <param name="data">The data to append.</param>
    /// <returns>A unique identifier for the appended buffer.</returns>
    public Guid Append(float[] data)
    {
        var bounds = GetBounds(data);
        var block = new Block
        {
            BufferView = new AssetBufferView
            {
                BufferIndex = 0, Offset = 0, ElementCount = data.Length, Length = data.Length * Marshal.SizeOf<float>(), Type = BufferContentType.Float,
                Max = bounds.Max,
                Min = bounds.Min
            },
            Id = Guid.NewGuid(),
            Data = data.ToArray()
        };

        return AddBlock(block);
    }
    
    /// <summary>
    /// Appends a generic buffer view element.
    /// </summary>
    /// <param name="data">The data to append.</param>
    /// <returns>A unique identifier for the appended buffer.</returns>
    public Guid Append(Array data) => data switch
    {
        float[] d => Append(d),
        GlmSharp.vec2[] d => Append(d),
        GlmSharp.vec3[] d => Append(d),
        GlmSharp.vec4[] d => Append(d),
        int[] d => Append(d),
        short[] d => Append(d),
        _ => throw new ArgumentException("Unsupported array type", nameof(data))
    };

    private Guid AddBlock(Block block)
    {
        // Both collections are updated together, and the returned Id is the caller's only handle
        // for Guid-based access.
        this._blocks.Add(block);
        this._blocksLookup[block.Id] = block;
        
        return block.Id;
    }

    /// <summary>
    /// Gets the data identified by the given unique identifier.
    /// </summary>
    /// <param name="data">The unique identifier.</param>
    /// <typeparam name="T">The type of the fetched object.</typeparam>
    /// <returns>The fetched object.</returns>
    public T[] GetData<T>(Guid data) => (T[])GetData(data);
    
    /// <summary>
    /// Gets the data identified by the given unique identifier.
    /// </summary>
    /// <param name="data">The unique identifier.</param>
    /// <returns>The fetched object.</returns>
    public Array GetData(Guid data) => this._blocksLookup[data].Data;

    /// <summary>
    /// Gets the data identified by the given buffer view.
    /// </summary>
    /// <param name="bufferView">The buffer view specifier.</param>
    /// <typeparam name="T">The type of the fetched object.</typeparam>
    /// <returns>The fetched object.</returns>
    public T[] GetData<T>(AssetBufferView bufferView) => (T[])GetData(bufferView);
    
    /// <summary>
    /// Gets the data identified by the given buffer view.
    /// </summary>
    /// <param name="bufferView">The buffer view specifier.</param>
    /// <returns>The fetched object.</returns>
    public Array GetData(AssetBufferView bufferView) => GetBlock(bufferView).Data;

    /// <summary>
    /// Deletes the data identified by the given unique identifier.
    /// </summary>
    /// <param name="data">The unique identifier.</param>
    public void Delete(Guid data)
    {
        // An unknown Guid throws KeyNotFoundException from the dictionary indexer before anything
        // is removed.
        RemoveBlock(this._blocksLookup[data]);
    }

    /// <summary>
    /// List.Remove uses Block.Equals, which requires the same view, Id and Data array reference, so
    /// it removes exactly the block that was found.
    /// </summary>
    private void RemoveBlock(Block block)
    {
        this._blocks.Remove(block);
        this._blocksLookup.Remove(block.Id);
    }

    /// <summary>
    /// Removing a block shifts the offsets of every later block, so views obtained earlier from
    /// CreateViews stop matching.
    /// </summary>
    public void Delete(AssetBufferView assetBufferView)
    {
        RemoveBlock(GetBlock(assetBufferView));
    }

    /// <summary>
    /// Serializes the buffer to the given stream.
    /// </summary>
    /// <param name="stream">The output stream.</param>
    public void Serialize(Stream stream)
    {
        Serializer.Serialize(this, stream);
    }

    /// <summary>
    /// Creates buffer views for every data block contained in this buffer.
    /// </summary>
    /// <param name="assetBufferIndex">The index of the target buffer.</param>
    /// <returns>An enumerable list of asset buffer views.</returns>
    public IEnumerable<AssetBufferView> CreateViews(int assetBufferIndex)
    {
        // Running byte offset, held in a long so a large total does not wrap.
        var sizeIndex = 0L;

        foreach (var b in this._blocks)
        {
            // Copies the stored view and replaces only the index and offset. Example: blocks of 20
            // and 48 bytes get offsets 0 and 20, and a third block would start at 68.
            yield return b.BufferView with { BufferIndex = assetBufferIndex, Offset = sizeIndex };

            // Adding after the yield makes each offset the sum of the sizes of all earlier blocks.
            sizeIndex += Serializer.BlockSize(b);
        }
    }

    private Block GetBlock(AssetBufferView assetBufferView)
    {
        // Equals the block's position in _blocks, because CreateViews enumerates in list order.
        var blockIndex = 0;

        // Views are generated with the requested BufferIndex, and a match needs == to hold for the
        // whole view. The break ends the scan once offsets pass the target, since offsets only
        // grow.
        foreach (var v in CreateViews(assetBufferView.BufferIndex))
            if (v.Offset > assetBufferView.Offset) break;
            else if (v == assetBufferView)
                return this._blocks[blockIndex];
            else
                blockIndex++;

        // Reached when no generated view equals the argument, for example a view that was taken
        // before a Delete.
        throw new KeyNotFoundException("No such view in this buffer.");
    }

    /// <summary>
    /// Gets the bounding values of the given array.
    /// </summary>
    /// <param name="data">The input data.</param>
    /// <typeparam name="T">Type of the input data.</typeparam>
    /// <returns>A tuple of the bounding values.</returns>
    /// <exception cref="ArgumentException">Thrown for unsupported data types.</exception>
    public static (double[] Min, double[] Max) GetBounds<T>(T[] data)
    {
        // Each scalar branch returns one-element double arrays. An empty input throws
        // InvalidOperationException from Min.
        if (typeof(T) == typeof(int))
            return ([data.Cast<int>().Min()], [data.Cast<int>().Max()]);
        if (typeof(T) == typeof(short))
            return ([data.Cast<short>().Min()], [data.Cast<short>().Max()]);
        if (typeof(T) == typeof(float))
            return ([data.Cast<float>().Min()], [data.Cast<float>().Max()]);
        if (typeof(IReadOnlyList<float>).IsAssignableFrom(typeof(T)))
        {
            var floatList = data.Cast<IReadOnlyList<float>>();
            // The component count comes from the first element. Example: vec2 values (1,5) and
            // (3,2) give Min [1,2] and Max [3,5].
            var range = Enumerable.Range(0, floatList.First().Count);
            var min = range.Select(i => (double)floatList.Select(v => v[i]).Min()).ToArray();
            var max = range.Select(i => (double)floatList.Select(v => v[i]).Max()).ToArray();
            return (min, max);
        }

        // Reached for any other element type, such as double[].
        throw new ArgumentException("Unsupported data type", nameof(data));
    }
    
    /// <summary>
    /// Equality and hashing are written by hand in record style and compare Data by reference.
    /// </summary>
    private struct Block : IEquatable<Block>
    {
        public AssetBufferView BufferView;
        public Guid Id;
        
        public Array Data;

        /// <summary>
        /// Produces record-style text, and Data prints only its array type name.
        /// </summary>
        public override readonly string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Block");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        private readonly bool PrintMembers(StringBuilder builder)
        {
            builder.Append("BufferView = ");
            builder.Append(this.BufferView);
            builder.Append(", Id = ");
            builder.Append(this.Id.ToString());
            builder.Append(", Data = ");
            builder.Append(this.Data);
            return true;
        }

        public static bool operator !=(Block left, Block right)
        {
            return !(left == right);
        }

        public static bool operator ==(Block left, Block right)
        {
            return left.Equals(right);
        }

        public override readonly int GetHashCode()
        {
            // Combines the three field hashes with a fixed multiplier, consistent with Equals.
            return (((EqualityComparer<AssetBufferView>.Default.GetHashCode(this.BufferView) * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(this.Id)) * -1521134295) + EqualityComparer<Array>.Default.GetHashCode(this.Data));
        }

        public override readonly bool Equals(object? obj)
        {
            return obj is Block block && Equals(block);
        }

        public readonly bool Equals(Block other)
        {
            // EqualityComparer<Array>.Default compares arrays by reference, so blocks with equal
            // contents in different arrays are unequal.
            return EqualityComparer<AssetBufferView>.Default.Equals(this.BufferView, other.BufferView) && EqualityComparer<Guid>.Default.Equals(this.Id, other.Id) && EqualityComparer<Array>.Default.Equals(this.Data, other.Data);
        }
    }

    /// <summary>
    /// Layout: a four-byte encryption mode, then for Aes128 a 16-byte IV in clear, then the block
    /// bytes back to back, encrypted in that case.
    /// </summary>
    private static class Serializer
    {
        private const int AesInitVectorLength = 16;
        
        public static void Serialize(BufferBuilder bufferBuilder, Stream stream)
        {
            CryptoStream? aesStream = null;
            var bw = new BinaryWriter(stream, Encoding.Default, leaveOpen: true);
            // The mode is written unencrypted so a reader can decide whether to decrypt before
            // reading anything else.
            bw.Write((int) bufferBuilder._encryption);

            if (bufferBuilder._encryption == BufferEncryption.Aes128)
            {
                var aes = Aes.Create();
                // A fresh IV is generated per serialization and stored in clear right after the
                // mode, so Deserialize can rebuild the decryptor.
                aes.GenerateIV();
                aes.Key = AesKey;
            
                bw.Write(aes.IV);
                
                // Reassigning bw makes the loop below write through the encryptor.
                aesStream = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write);
                bw = new BinaryWriter(aesStream);
            }

            foreach (var b in bufferBuilder._blocks)
            {
                var arr = b.Data;
                var contentType = b.BufferView.Type;

                // Buffer.BlockCopy accepts only arrays of primitives, so vector arrays are first
                // flattened to floats in each vector's enumeration order.
                if (contentType is BufferContentType.Vec2_Float or BufferContentType.Vec3_Float or BufferContentType.Vec4_Float)
                    arr = arr.Cast<IEnumerable<float>>().SelectMany(v => v).ToArray();
                
                // The struct size times the count equals the flattened float bytes: three vec3
                // values give 36 bytes either way.
                var data = new byte[BlockSize(b)];
                Buffer.BlockCopy(arr, 0, data, 0, data.Length);

                bw.Write(data);
            }
            
            // Writes the final padded AES block, without which the trailing partial block would
            // never reach the stream.
            aesStream?.FlushFinalBlock();
        }

        public static Block[] Deserialize(Stream streamWithPreamble, IReadOnlyCollection<AssetBufferView> views, out BufferEncryption bufferEncryption)
        {
            var br = new BinaryReader(streamWithPreamble, Encoding.Default, leaveOpen: true);
            bufferEncryption = (BufferEncryption) br.ReadInt32();

            if (bufferEncryption == BufferEncryption.Aes128)
            {
                var aes = Aes.Create();
                // The IV must be read from the plain stream before wrapping it, because decryption
                // starts at the first block byte.
                aes.IV = br.ReadBytes(AesInitVectorLength);
                aes.Key = AesKey;
            
                var aesStream = new CryptoStream(streamWithPreamble, aes.CreateDecryptor(), CryptoStreamMode.Read);

                br = new BinaryReader(aesStream, Encoding.Default, leaveOpen: true);
            }

            // Results are indexed by the caller's view order, while reading follows offset order.
            var blocks = new Block[views.Count];
            var sizeIndex = 0;
            // Sorting by offset lets the stream be read strictly forward, which a CryptoStream
            // requires.
            foreach (var (v, i) in views.Select((v, i) => (v, i)).OrderBy(t => t.v.Offset))
            {
                // Gap bytes between the previous view's end and this view's offset are read and
                // discarded; nothing is skipped when diff is zero or negative.
                var diff = v.Offset - sizeIndex;
                if (diff > 0)
                    sizeIndex += br.ReadBytes((int)diff).Length;
                
                // ReadBytes returns fewer bytes at end of stream, and BlockCopy then copies only
                // those, leaving the rest of the array zero.
                var arrBytes = br.ReadBytes((int) v.Length);
                sizeIndex += arrBytes.Length;

                if (v.Type == BufferContentType.Int)
                {
                    var arr = new int[v.ElementCount];
                    Buffer.BlockCopy(arrBytes, 0, arr, 0, arrBytes.Length);

                    blocks[i] = new Block {BufferView = v, Data = arr, Id = Guid.NewGuid()};
                    continue;
                }

                if (v.Type == BufferContentType.Short)
                {
                    var arr = new short[v.ElementCount];
                    Buffer.BlockCopy(arrBytes, 0, arr, 0, arrBytes.Length);

                    blocks[i] = new Block {BufferView = v, Data = arr, Id = Guid.NewGuid()};
                    continue;
                }

                // All float-based types share one path, and any other content type throws
                // NotImplementedException.
                var componentCount = v.Type switch
                {
                    BufferContentType.Float => 1,
                    BufferContentType.Vec2_Float => 2,
                    BufferContentType.Vec3_Float => 3,
                    BufferContentType.Vec4_Float => 4,
                    _ => throw new NotImplementedException()
                };
                    
                // Example: a Vec3_Float view with ElementCount 4 needs 12 floats, matching a
                // Length of 48 bytes.
                var arrFloat = new float[v.ElementCount * componentCount];
                Buffer.BlockCopy(arrBytes, 0, arrFloat, 0, arrBytes.Length);

                // Vector types are rebuilt from the flat floats, so Data again holds vector arrays
                // as Append stores them.
                blocks[i] = new Block
                {
                    BufferView = v,
                    Data = v.Type switch
                    {
                        BufferContentType.Float => arrFloat,
                        BufferContentType.Vec2_Float => VectorArrayConverter.CreateVectors<GlmSharp.vec2>(arrFloat),
                        BufferContentType.Vec3_Float => VectorArrayConverter.CreateVectors<GlmSharp.vec3>(arrFloat),
                        BufferContentType.Vec4_Float => VectorArrayConverter.CreateVectors<GlmSharp.vec4>(arrFloat),
                        _ => throw new NotImplementedException()
                    },
                    Id = Guid.NewGuid()
                };
            }
            
            return blocks;
        }

        /// <summary>
        /// Element size is taken from the runtime type of element 0, so an empty Data array throws.
        /// Example: 5 shorts give 2 * 5 = 10 bytes.
        /// </summary>
        public static int BlockSize(Block block) => Marshal.SizeOf(block.Data.GetValue(0)!) * block.Data.Length;

        /// <summary>
        /// Serialize and Deserialize both use this key, so encrypted output only reads back through
        /// this class.
        /// </summary>
        private static readonly byte[] AesKey = [0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00];
    }
}
