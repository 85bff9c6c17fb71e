using System.IO;
using System.Reflection;

namespace Eltador.IO;

public static class AssemblyExtensions
{
    /// <summary>
    /// Directory of the file the assembly was loaded from.
    /// </summary>
    public static string GetFileDir(this Assembly assembly)
    {
        return Path.GetDirectoryName(assembly.Location);
    }
}
