// Stand-in for Microsoft.WindowsAPICodePack.Shell.ShellObject (Windows API Code Pack, not served on NuGet here):
// the file properties the GUI reads. The size comes from the file system; the video properties need the Windows
// property system, so they have no value here.
using System;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject
    {
        private ShellObject(string path)
        {
            Properties = new ShellProperties(path);
        }

        public ShellProperties Properties { get; }

        public static ShellObject FromParsingName(string parsingName)
        {
            if (!File.Exists(parsingName) && !Directory.Exists(parsingName))
            {
                throw new ArgumentException("No file or folder has this name.", nameof(parsingName));
            }
            return new ShellObject(parsingName);
        }
    }

    public class ShellProperties
    {
        internal ShellProperties(string path)
        {
            System = new SystemProperties(path);
        }

        public SystemProperties System { get; }
    }

    public class SystemProperties
    {
        internal SystemProperties(string path)
        {
            Size = new ShellProperty<ulong?>(File.Exists(path) ? (ulong)new FileInfo(path).Length : null);
        }

        public ShellProperty<ulong?> Size { get; }

        public VideoProperties Video { get; } = new VideoProperties();
    }

    public class VideoProperties
    {
        public ShellProperty<uint?> FrameWidth { get; } = new ShellProperty<uint?>(null);

        public ShellProperty<uint?> FrameHeight { get; } = new ShellProperty<uint?>(null);

        public ShellProperty<uint?> FrameRate { get; } = new ShellProperty<uint?>(null);
    }

    public class ShellProperty<T>
    {
        internal ShellProperty(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
