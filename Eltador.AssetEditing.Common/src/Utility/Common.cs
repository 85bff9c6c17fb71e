/*
 * Reads a stream that starts with a four-byte header, whose last byte holds inverted flag bits,
 * and returns its payload as a byte array after optional DES decryption and optional Deflate
 * decompression. Decryption runs first and writes into a shared static memory stream, which then
 * feeds the decompressor that writes into a second shared static stream. Whichever stage ran last
 * supplies the result. When the key stored in the stream is all zero, the executing assembly's
 * public key token is used as the key. The one-argument entry point takes a lock so that calls
 * through it do not use the two static streams at the same time.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace Eltador.AssetEditing.Common.Utility
{
    /// <summary>
    /// Decrypts and uncompresses embedded data streams.
    /// </summary>
    internal class Common
    {
        /// <summary>
        /// Max size passed for the decrypt stream buffer.
        /// </summary>
        private const long FileSizeMaxBytes = 97;

        /// <summary>
        /// Flag bit marking encrypted data.
        /// </summary>
        private const int Flags_Crypt = 2;

        /// <summary>
        /// Flag bit marking compressed data.
        /// </summary>
        private const int Flags_Compress = 8;

        /// <summary>
        /// Object used to as a thread synchronizing lock
        /// </summary>
        private static readonly object sm_sync;

        /// <summary>
        /// Stream used for decompressing
        /// </summary>
        private static readonly MemoryStream sm_compStream = null;

        /// <summary>
        /// Stream used for decrypting
        /// </summary>
        private static readonly MemoryStream sm_cryptStream = null;

        /// <summary>
        /// Initial capacity, in bytes, of the stream used for decrypting,
        /// or Int32.MaxValue to use the length of the data stream.
        /// </summary>
        private static readonly int sm_initCaptyStream = System.Int32.MaxValue;

        /// <summary>
        /// Initial capacity, in bytes, of the stream used for uncompressing,
        /// or Int32.MinValue to use twice the length of the source stream.
        /// </summary>
        private static readonly int sm_largeDiv = System.Int32.MinValue;

        /// <summary>
        /// Runs once, before any member of the class is used, so both shared streams and the lock
        /// object exist for every call; readonly static fields can only be assigned here or at
        /// their declarations.
        /// </summary>
        static Common()
        {
            sm_compStream = new MemoryStream();
            sm_cryptStream = new MemoryStream();
            sm_sync = new object();
        }

        /// <summary>
        /// Gets the string name of the given assembly without the version, culture or token.
        /// </summary>
        /// <param name="thisAssembly">the Assembly object</param>
        /// <returns>the short assembly name</returns>
        private static string GetShortAssemblyName(Assembly thisAssembly)
        {
            string name = thisAssembly.FullName;

            // Keeps only the text before the first comma, so "Name, Version=..., Culture=..."
            // becomes "Name"; a name without a comma is returned unchanged.
            int index = name.IndexOf(',');
            if (index >= 0)
            {
                name = name.Substring(0, index);
            }
            return name;
        }

        /// <summary>
        /// Returns the public key token of the given assembly
        /// </summary>
        /// <param name="thisAssembly">the calling assembly</param>
        /// <returns>a byte array of the public key token</returns>
        private static byte[] GetAssemblyPublicKey(Assembly thisAssembly)
        {
            try
            {
                string fullName = thisAssembly.FullName;
                // Tries the usual casing first, then all lower case; any other casing yields null.
                int index = fullName.IndexOf("PublicKeyToken=");

                if (index < 0)
                {
                    index = fullName.IndexOf("publickeytoken=");
                }

                if (index < 0)
                {
                    return null;
                }
                // Steps past the 15 characters of "PublicKeyToken=" so that index points at the
                // token value.
                index += 15;

                // An assembly without a strong name shows "PublicKeyToken=null", so a leading n
                // means there is no token.
                if (fullName[index] == 'n' || fullName[index] == 'N')
                {
                    return null;
                }         // returns "null" if not present

                // Takes the 16 hex digits of an eight-byte token; a shorter remainder throws and
                // is caught below.
                string token = fullName.Substring(index, 16);

                long tokenLong = long.Parse(token, System.Globalization.NumberStyles.HexNumber);

                // On a little-endian machine the low byte comes first, so the reverse restores
                // text order: a token of 0123456789abcdef gives the bytes 01 23 45 67 89 ab cd ef.
                byte[] bytes = BitConverter.GetBytes(tokenLong);
                Array.Reverse(bytes);
                return bytes;
            }
            catch
            {
            }
            // Any index or parse failure above ends here, so callers get null instead of an
            // exception.
            return null;
        }


        /// <summary>
        /// Uncompress and decrypt database file.
        /// </summary>
        /// <param name="dataStream">Decrypt database file</param>
        /// <returns>A byte array containing the uncompressed and decrypted database</returns>
        internal static byte[] DecryptAndUncompressDatabase(Stream dataStream)
        {
            byte[] bytes;
            // Serializes calls made through this overload, since every call reuses the same two
            // static streams.
            lock (sm_sync)
            {
                bytes = DecryptAndUncompressDatabase(FileSizeMaxBytes, dataStream);
            }

            return bytes;
        }

        /// <summary>
        /// Wrapper for DecryptAndUncompressDatabase that catches potential
        /// exception due to the user running in a hosted environment that
        /// doesn't allow memory stats (see KB 922223).
        /// </summary>
        /// <param name="cbDecrypt">Max size for decrypt stream buffer</param>
        /// <param name="dataStream">The encrypted data stream</param>
        /// <returns>A byte array containing the uncompressed and decrypted database</returns>
        internal static byte[] TryDecryptAndUncompressDatabase(long cbDecrypt, Stream dataStream)
        {
            try
            {
                return DecryptAndUncompressDatabase(dataStream);
            }
            catch (System.Security.HostProtectionException)
            {
                // If the host refuses the locked call, the work is retried directly through the
                // sized overload without taking the lock.
                return DecryptAndUncompressDatabase(FileSizeMaxBytes, dataStream);
            }
        }

        /// <summary>
        /// Uncompress and decrypt database file.
        /// </summary>
        /// <param name="cbDecrypt">Max size for decrypt stream buffer</param>
        /// <param name="dataStream">The encrypted data stream</param>
        /// <returns>A byte array containing the uncompressed and decrypted database</returns>
        internal static byte[] DecryptAndUncompressDatabase(Int64 cbDecrypt, Stream dataStream)
        {
            // s is the stream the next stage reads from, and m is the memory stream holding the
            // latest stage's output; m stays null when neither flag is set.
            Stream s = dataStream;
            MemoryStream m = null;

            // Skip the first three header bytes
            for (int i = 1; i < 4; i++)
            {
                dataStream.ReadByte();
            }

            // The next byte contains the encryption and compression flags
            ushort crypflag = (ushort)dataStream.ReadByte();
            // A set bit in the file means the feature is off. For example, a flag byte of 0xF5
            // inverts to 0xFF0A, where both bit 2 and bit 8 are set, so the payload is decrypted
            // and then decompressed. If the stream is already at its end, ReadByte returns -1,
            // which inverts to 0 and so sets neither flag.
            crypflag = (ushort)~crypflag;
            if ((crypflag & Flags_Crypt) != 0)
            {
                // Decrypt the file
                DESCryptoServiceProvider crypto = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                // The IV and the key are eight bytes each, the DES block and key sizes, and they
                // follow the flags byte, so the ciphertext starts at byte 20.
                int cbRead = dataStream.Read(iv, 0, 8);
                crypto.IV = iv;
                byte[] key = new byte[8];
                cbRead = dataStream.Read(key, 0, 8);

                // An all-zero key means that the public key token of this assembly is the key.
                bool AllZeroKey = true;
                // Any non-zero byte means the key read from the stream is used as is.
                foreach (byte b in key)
                {
                    if (b > 0)
                    {
                        AllZeroKey = false; break;
                    }
                }

                if (AllZeroKey)
                {
                    key = GetAssemblyPublicKey(Assembly.GetExecutingAssembly());
                }

                crypto.Key = key;


                if (sm_cryptStream == null)
                {
                    if (sm_initCaptyStream == System.Int32.MaxValue)
                    {
                        sm_cryptStream.Capacity = (int)dataStream.Length;
                    }
                    else
                    {
                        sm_cryptStream.Capacity = (int)sm_initCaptyStream;
                    }
                }

                // Each call writes its output from the start of the shared stream.
                sm_cryptStream.Position = 0;
                // decrypt

                ICryptoTransform decryptor = crypto.CreateDecryptor();
                int decryptInputBlockSize = decryptor.InputBlockSize;
                int decryptOutputBlockSize = decryptor.OutputBlockSize;
                byte[] inputBuffer = new byte[decryptInputBlockSize];
                byte[] outputBuffer = new byte[decryptOutputBlockSize];

                int startPosition = (int)dataStream.Position;
                int outputLength;

                // Full blocks are fed here while more than one block remains, which leaves one to
                // eight bytes for the final call. For example, with the ciphertext at 20 and a
                // length of 44, the loop handles the blocks at 20 and 28 and stops at 36, because
                // 44 < 44 is false.
                while (startPosition + decryptInputBlockSize < dataStream.Length)
                {
                    // read block
                    int cbReadSize = dataStream.Read(inputBuffer, 0, decryptInputBlockSize);

                    outputLength = decryptor.TransformBlock(inputBuffer, 0, decryptInputBlockSize, outputBuffer, 0);
                    // Only the returned length is written, because the decryptor may hold back a
                    // block and output fewer bytes than it consumed.
                    sm_cryptStream.Write(outputBuffer, 0, outputLength);
                    startPosition += decryptInputBlockSize;
                }
                // read last block
                dataStream.Read(inputBuffer, 0, (int)(dataStream.Length - startPosition));
                // The final call processes the remaining bytes and strips the padding, so the
                // decrypted output can be shorter than the ciphertext.
                byte[] deprecryptEnd = decryptor.TransformFinalBlock(inputBuffer, 0, (int)(dataStream.Length - startPosition));
                sm_cryptStream.Write(deprecryptEnd, 0, deprecryptEnd.Length);

                s = sm_cryptStream;
                // Rewinds the stream so the decompressor reads the decrypted bytes from their
                // start.
                s.Position = 0;
                m = sm_cryptStream; // MemoryStream containing decrypted data
            }

            if ((crypflag & Flags_Compress) != 0)
            {
                if (sm_compStream == null)
                {
                    if (sm_largeDiv == System.Int32.MinValue)
                    {
                        sm_compStream.Capacity = (int)s.Length * 2;
                    }
                    else
                    {
                        sm_compStream.Capacity = sm_largeDiv;
                    }
                }

                // Each call writes its decompressed output from the start of the shared stream.
                sm_compStream.Position = 0;
                // Uncompress the file
                DeflateStream x = new DeflateStream(s, CompressionMode.Decompress);

                const int sizePack = 1000;
                int cbRead = 0;
                byte[] aPackBuffer = new byte[sizePack];

                // Reads in 1000-byte chunks and stops at the first read that returns fewer bytes,
                // treating a short read as the end of the data.
                do
                {
                    cbRead = x.Read(aPackBuffer, 0, sizePack);
                    if (cbRead > 0)
                    {
                        sm_compStream.Write(aPackBuffer, 0, cbRead);
                    }
                } while (cbRead >= sizePack);

                // Decompression was the last stage, so its stream replaces the decryption stream
                // as the result.
                m = sm_compStream;
            }

            if (m != null)
            {
                // ToArray copies the stream's contents whatever its current position.
                return m.ToArray();
            }
            else
            {   // Other way of reading (not compressed or encrypted)
                // When neither flag is set, the payload is everything after the four header bytes,
                // copied in a single read.
                byte[] bytes = new byte[dataStream.Length - dataStream.Position];
                int cbRead = dataStream.Read(bytes, 0, bytes.Length);
                return bytes;
            }
        }
    }
}
