/*
 * Entry point of a standalone error handler: it wires the collaborators together, reads an error
 * from the command line and passes it to an Orchestrator, whose result becomes the exit code.
 * RunContext holds the shared objects so that a Session can be built later through CreateSession.
 * StringTable loads an embedded resource once, through ResourceDecoder, and reads length-prefixed
 * UTF-16 strings from it by byte offset. ResourceDecoder skips a header, then DES-decrypts and/or
 * inflates the remaining bytes depending on a flag byte, reusing static buffers under a lock.
 */
using Eltador.RendererApi;
using System;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using System.Reflection;

namespace App.Tracing
{
    using System.Globalization;
    using System.IO.Compression;
    using System.Security.Cryptography;

    public class Program
    {
        // Methods
        [STAThread]
        public static int Main(string[] args)
        {
            // Every RunContext field is filled before the orchestrator is created, because
            // CreateSession reads them whenever a session is needed.
            Program.RunContext context = new Program.RunContext();
            ChannelHost channelHost = new ChannelHost();
            context.Channel = new BinaryVersionInfo(channelHost);
            EventSink eventSink = new EventSink();
            context.Store = new TraceScopeWriter();
            Coordinator coordinator = new Coordinator(context.Channel, eventSink, context.Store);
            Presenter presenter = new Presenter();
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            context.FeedbackView = new FeedbackView(presenter, dispatcher);
            context.Tracker = new SessionTracker(context.Store);
            context.Loader = new CachedPageInfo(eventSink, context.Store);
            // Load runs before LicenseMonitor is built on the same loader.
            context.Loader.Load();
            context.Monitor = new LicenseMonitor(context.Loader);
            context.License = new LicenseStub();
            context.Notifier = new Notifier(eventSink, SharedContext.Instance);
            // The orchestrator gets a factory rather than a Session, so the session is only built
            // when it is asked for.
            Orchestrator orchestrator = new Orchestrator(context.FeedbackView, context.Tracker, new Func<Session>(context.CreateSession), presenter, coordinator, dispatcher) { WaitForFeedback = true };
            // At least three arguments are required: fewer throw IndexOutOfRangeException, and
            // non-numeric values throw FormatException. The integers are cast to the enums without
            // a range check.
            ErrorStateType errorState = (ErrorStateType) int.Parse(args[0]);
            ErrorCategory category = (ErrorCategory) int.Parse(args[1]);
            string headline = args[2];
            // The exit code is 0 when HandleError returns false and 1 when it returns true.
            if (!orchestrator.HandleError(errorState, category, headline, null))
            {
                return 0;
            }
            return 1;
        }

        // Nested Types
        private sealed class RunContext
        {
            // Fields
            public CachedPageInfo Loader;
            public LicenseStub License;
            public TraceScopeWriter Store;
            public FeedbackView FeedbackView;
            public SessionTracker Tracker;
            public BinaryVersionInfo Channel;
            public LicenseMonitor Monitor;
            public Notifier Notifier;

            // Methods
            internal Session CreateSession() =>
                new Session(
                    this.Loader, 
                    this.License, 
                    this.Store, 
                    this.FeedbackView, this.Tracker, 
                    this.Channel, 
                    this.Monitor, 
                    null, new Rule[] { this.Notifier }, 
                    new TimerSource(), 
                    new HostBridge());
        }
    }

    internal class StringTable
    {
        // Fields
        internal static readonly byte[] StringData;

        // Methods
        static StringTable()
        {
            if (StringTable.StringData == null)
            {
                // The manifest resource name is kept Base64-encoded and turned back into UTF-8
                // text before the lookup.
                string resourceName = "RW5zY2FwZS5TdGFuZGFsb25lLkVycm9ySGFuZGxlciQ=";
                byte[] nameBytes = Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                StringTable.StringData = ResourceDecoder.DecodeResource(97L, resourceStream);
            }
        }

        /// <summary>
        /// index is a byte offset into StringData, not an ordinal. With the top bit clear, one
        /// prefix byte holds lengths 0 to 127. With bit 7 set and bit 6 clear, two bytes hold 14
        /// bits. With both set, four bytes hold 30 bits. The length counts bytes, so n UTF-16
        /// characters take 2n.
        /// </summary>
        internal static string ReadString(int index)
        {
            int length = 0;
            if ((StringTable.StringData[index] & 0x80) == 0)
            {
                length = StringTable.StringData[index];
                index += 1;
            }
            else if ((StringTable.StringData[index] & 0x40) == 0)
            {
                // Masking with -129 clears bit 7: for bytes 0x81 0x04 the length is (0x01 << 8) |
                // 0x04 = 260.
                length = ((StringTable.StringData[index] & -129) << 8) | StringTable.StringData[index + 1];
                index += 2;
            }
            else
            {
                // Masking with -193 clears bits 7 and 6 before the four bytes are combined
                // big-endian.
                length = ((StringTable.StringData[index] & -193) << 0x18) | (StringTable.StringData[index + 1] << 0x10);
                length |= StringTable.StringData[index + 2] << 8;
                length |= StringTable.StringData[index + 3];
                index += 4;
            }
            // A zero length yields an empty string without touching the text bytes.
            if (length < 1)
            {
                return string.Empty;
            }
            string text = System.Text.Encoding.Unicode.GetString(StringTable.StringData, index, length);
            // Interning lets repeated reads of the same entry share one string instance.
            return string.Intern(text);
        }
    }

    internal class ResourceDecoder
    {
        // Fields
        private static readonly object syncRoot;
        /// <summary>
        /// Both buffers are static and reused by every decode; their Position is reset to 0 before
        /// each use.
        /// </summary>
        private static readonly MemoryStream decryptBuffer;
        private static readonly MemoryStream inflateBuffer;

        // Methods
        static ResourceDecoder()
        {
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
            syncRoot = new object();
        }

        /// <summary>
        /// Returns null when the full name has no token, when the token is "null", or when any step
        /// throws. Otherwise it returns the parsed token bytes.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0)
                {
                    index = fullName.IndexOf("publickeytoken=");
                }
                if (index < 0)
                {
                    return null;
                }
                // Skips past the 15 characters of the prefix to the first hex digit.
                index += 15;
                if (fullName[index] == 'n' || fullName[index] == 'N')
                {
                    return null;
                }
                string token = fullName.Substring(index, 16);
                // The 16 hex digits parse to a long; on a little-endian machine, reversing
                // BitConverter's bytes puts them in text order, so "0123456789abcdef" gives 01 23
                // 45 67 89 AB CD EF.
                long value = long.Parse(token, NumberStyles.HexNumber);
                byte[] tokenBytes = BitConverter.GetBytes(value);
                Array.Reverse(tokenBytes);
                return tokenBytes;
            }
            catch
            {
            }
            return null;
        }

        internal static byte[] DecodeLocked(Stream stream)
        {
            // The lock serialises use of the shared static buffers.
            lock (ResourceDecoder.syncRoot)
            {
                return ResourceDecoder.DecodeStream(97L, stream);
            }
        }

        /// <summary>
        /// If the lock raises HostProtectionException, the stream is decoded again without the
        /// lock.
        /// </summary>
        internal static byte[] DecodeResource(long seed, Stream stream)
        {
            try
            {
                return ResourceDecoder.DecodeLocked(stream);
            }
            catch (System.Security.HostProtectionException)
            {
                return ResourceDecoder.DecodeStream(97L, stream);
            }
        }

        internal static byte[] DecodeStream(long seed, Stream stream)
        {
            Stream source = stream;
            MemoryStream result = null;
            // Three header bytes are discarded as skipped counts from 1 to 3; the fourth byte is
            // the flag byte.
            int skipped = 1;
            while (skipped < 4)
            {
                stream.ReadByte();
                skipped++;
            }
            ushort flags = (ushort) stream.ReadByte();
            // The flag byte is stored inverted: a stored 0xF5 becomes 0xFF0A, which sets both bit
            // 2 (decrypt) and bit 8 (inflate).
            flags = (ushort) ~flags;
            if ((flags & 2) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                // The eight IV bytes come first in the stream, then the eight key bytes.
                stream.Read(iv, 0, 8);
                des.IV = iv;
                byte[] key = new byte[8];
                stream.Read(key, 0, 8);
                bool emptyKey = true;
                foreach (byte keyByte in key)
                {
                    if (keyByte != 0)
                    {
                        emptyKey = false;
                        break;
                    }
                }
                // When all eight key bytes are zero, the key comes from the assembly's public key
                // token.
                if (emptyKey)
                {
                    key = ResourceDecoder.GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                des.Key = key;
                ResourceDecoder.decryptBuffer.Position = 0L;
                ICryptoTransform decryptor = des.CreateDecryptor();
                int blockSize = decryptor.InputBlockSize;
                byte[] outputBlock = new byte[decryptor.OutputBlockSize];
                byte[] inputBlock = new byte[decryptor.InputBlockSize];
                int position = (int) stream.Position;
                // Whole blocks are decrypted only while more than one block's worth of bytes
                // remains. The tail is left for TransformFinalBlock, which handles the padding.
                while ((position + blockSize) < stream.Length)
                {
                    stream.Read(inputBlock, 0, blockSize);
                    int written = decryptor.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
                    ResourceDecoder.decryptBuffer.Write(outputBlock, 0, written);
                    position += blockSize;
                }
                stream.Read(inputBlock, 0, (int) (stream.Length - position));
                byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int) (stream.Length - position));
                ResourceDecoder.decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
                // The decrypted buffer, rewound, becomes the input of the inflate step.
                source = ResourceDecoder.decryptBuffer;
                source.Position = 0L;
                result = ResourceDecoder.decryptBuffer;
            }
            if ((flags & 8) != 0)
            {
                ResourceDecoder.inflateBuffer.Position = 0L;
                DeflateStream inflater = new DeflateStream(source, CompressionMode.Decompress);
                // Reads go in 1000-byte chunks, and the loop stops at the first read that returns
                // fewer bytes than that.
                int chunkSize = 1000;
                byte[] chunk = new byte[chunkSize];
                int read;
                do
                {
                    read = inflater.Read(chunk, 0, chunkSize);
                    if (read > 0)
                    {
                        ResourceDecoder.inflateBuffer.Write(chunk, 0, read);
                    }
                }
                while (read >= chunkSize);
                result = ResourceDecoder.inflateBuffer;
            }
            // When neither flag is set, the undecoded bytes after the header are returned as they
            // stand.
            if (result != null)
            {
                return result.ToArray();
            }
            byte[] remaining = new byte[stream.Length - stream.Position];
            stream.Read(remaining, 0, remaining.Length);
            return remaining;
        }
    }
}
