/*
 * Reads a small header from a resource stream and returns its payload as a byte array, optionally
 * DES-decrypting it and then inflating it with Deflate, as chosen by flag bits in the header. Both
 * stages write into two static MemoryStreams shared by all calls, so DecodeSynchronized serializes
 * access under syncRoot. DecodeWithFallback retries without the lock if that call throws
 * HostProtectionException. When the stored key is all zero, GetPublicKeyToken supplies a key from
 * the executing assembly's name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Globalization;
using System.IO.Compression;

namespace ClippingPlanes
{
    internal class ResourceDecoder
    {
        // Used for decode synchronization
        private static readonly object syncRoot = new object();
        
        private static readonly int decryptCapacity;
        private static readonly int inflateCapacity;

        private static readonly MemoryStream decryptBuffer = null;
        private static readonly MemoryStream inflateBuffer = null;

        /// <summary>
        /// Both staging buffers start empty and grow as data is written; DecodeStream clears them
        /// with SetLength(0) before each use rather than reallocating.
        /// </summary>
        static ResourceDecoder()
        {
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
            decryptCapacity = Int32.MaxValue;
            inflateCapacity = Int32.MinValue;
        }

        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try {
                string fullName = assembly.FullName;
                //
                // Locate PublicKeyToken= text
                //
                int index = fullName.IndexOf("PublicKeyToken=");
                if(index < 0) {
                    // Try the lower-case spelling too before giving up.
                    index = fullName.IndexOf("publickeytoken=");
                    if(index < 0) {
                        return null;
                    }
                }

                //
                // Advance to token value, read 16 characters and convert to 8 byte array
                //
                index = index + 15;
                if(fullName[index] == 'n' || fullName[index] == 'N') {
                    return null;
                }

                string tokenText = fullName.Substring(index, 16);
                Int64 tokenValue = Int64.Parse(tokenText, NumberStyles.HexNumber);
                byte[] bytes = BitConverter.GetBytes(tokenValue);
                // BitConverter gives the low byte first on a little-endian machine, so reversing
                // restores text order: "0123456789abcdef" becomes 01 23 45 67 89 AB CD EF.
                Array.Reverse(bytes);
                return bytes;
            } catch { }
            return null;
        }
        
        internal static byte[] DecodeSynchronized(Stream stream)
        {
            byte[] result;
            lock(syncRoot) {
                result = DecodeStream(97L, stream);
            }
            return result;
        }

        internal static byte[] DecodeWithFallback(long tag, Stream stream)
        {
            try {
                return DecodeSynchronized(stream);
            } catch(HostProtectionException) {
                // Read unlocked if host protection prevents locking.
                return DecodeStream(97L, stream);
            }
        }
        internal static byte[] DecodeStream(long tag, Stream stream)
        {
            Stream source = stream;
            MemoryStream result = null;

            // Three header bytes are skipped unread.
            for(int headerIndex = 1; headerIndex < 4; headerIndex++) {
                stream.ReadByte();
            }

            //
            // Read serialization flags
            //
            UInt16 flags = (UInt16)stream.ReadByte();
            // Flags are stored inverted: a stored byte 0xF5 becomes 0xFF0A here, setting bits 2
            // and 8, so both decryption and inflation run. At end of stream ReadByte returns -1,
            // which inverts to 0 and selects neither step.
            flags = unchecked((ushort)~flags);

            //
            // Check and apply decryption if needed
            //
            if((flags & 2) != 0) {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                byte[] iv = new byte[8];
                // The 8-byte IV and then the 8-byte key follow the flag byte, matching DES's
                // 64-bit block and key sizes.
                stream.Read(iv, 0, 8);
                des.IV = iv;
                byte[] key = new byte[8];
                stream.Read(key, 0, 8);
                bool keyIsEmpty = true;
                foreach(byte keyByte in key) {
                    if(keyByte != 0) {
                        keyIsEmpty = false;
                    }
                }
                if(keyIsEmpty) {
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }

                des.Key = key;

                if(decryptBuffer == null) {
                    if(decryptCapacity == Int32.MaxValue) {
                        decryptBuffer.Capacity = (int)stream.Length;
                    } else {
                        decryptBuffer.Capacity = decryptCapacity;
                    }
                }

                decryptBuffer.SetLength(0);
                decryptBuffer.Position = 0;

                ICryptoTransform decryptor = des.CreateDecryptor();
                int blockSize = decryptor.InputBlockSize;
                byte[] outputBlock = new byte[decryptor.OutputBlockSize];
                byte[] inputBlock = new byte[decryptor.InputBlockSize];
                int offset = (int)stream.Position;
                int written;

                // The strict < keeps the last block for TransformFinalBlock even when the data is
                // an exact multiple of 8. For example, with ciphertext starting at offset 20 in a
                // 44-byte stream, blocks at 20 and 28 are transformed and the block at 36 is
                // finalized, which removes the padding.
                while(offset + blockSize < stream.Length) {
                    stream.Read(inputBlock, 0, blockSize);
                    written = decryptor.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
                    decryptBuffer.Write(outputBlock, 0, written);
                    offset += blockSize;
                }

                stream.Read(inputBlock, 0, (int)(stream.Length - offset));
                byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(stream.Length - offset));
                decryptBuffer.Write(finalBlock, 0, finalBlock.Length);

                source = decryptBuffer;
                // Rewinding lets the inflate step below read the decrypted bytes from the start.
                source.Position = 0;
                result = decryptBuffer;
            }

            //
            // Check and apply decompression if needed
            //
            if((flags & 8) != 0) {
                if(inflateBuffer == null) {
                    if(inflateCapacity == Int32.MinValue) {
                        inflateBuffer.Capacity = (int)source.Length * 2;
                    } else {
                        inflateBuffer.Capacity = inflateCapacity;
                    }
                }

                inflateBuffer.SetLength(0);
                inflateBuffer.Position = 0;

                // The source here is the decrypted buffer when bit 2 was set; otherwise it is the
                // original stream, positioned just after the flag byte.
                DeflateStream deflateStream = new DeflateStream(source, CompressionMode.Decompress);
                int chunkSize = 1000;
                byte[] chunk = new byte[chunkSize];
                int bytesRead;

                do {
                    bytesRead = deflateStream.Read(chunk, 0, chunkSize);
                    if(bytesRead > 0) {
                        inflateBuffer.Write(chunk, 0, bytesRead);
                    }
                }
                while(bytesRead >= chunkSize);

                result = inflateBuffer;
            }

            if(result != null) {
                return result.ToArray();
            } else {
                // With no flag set, the payload is the rest of the stream after the four header
                // bytes.
                byte[] bytes = new byte[stream.Length - stream.Position];
                stream.Read(bytes, 0, bytes.Length);
                return bytes;
            }
        }
    }
}
