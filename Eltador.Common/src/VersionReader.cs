/*
 * Reports version strings: the product version comes from the assembly's informational version
 * attribute, and the renderer version from the first line of version.txt in the renderer binaries
 * directory.
 */
using Eltador.IO;
using System;
using System.IO;
using System.Reflection;
namespace Eltador;

public class VersionReader : IVersionReader
{
    internal const string VersionPlaceholder = "__Build.BuildNumber__";
    private const string VersionSchema = "x.y.z-local+buildId";
    private readonly IApplicationDirectories _applicationDirectories;
    public VersionReader(IApplicationDirectories applicationDirectories)
    {
        _applicationDirectories = applicationDirectories;
    }
    public string ReadProductVersion()
    {
        string text = ((AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(typeof(VersionReader).Assembly, typeof(AssemblyInformationalVersionAttribute))).InformationalVersion;
        // If the attribute still holds the placeholder text and no local version is found, the
        // fixed schema string is returned instead.
        if (text == "__Build.BuildNumber__" && !TryGetLocalDebugBuildProductVersion(ref text))
        {
            return "x.y.z-local+buildId";
        }
        return text;
    }
    public string ReadRendererVersion()
    {
        try
        {
            using (StreamReader streamReader = new StreamReader(Path.Combine(_applicationDirectories.PathToRendererBinaries, "version.txt")))
            {
                // Only the first line is returned; an empty file yields null.
                return streamReader.ReadLine();
            }
        }
        catch
        {
            // Any failure, such as a missing file or directory, gives this text instead of
            // throwing.
            return "Version unknown";
        }
    }
    private bool TryGetLocalDebugBuildProductVersion(ref string version)
    {
        return false;
    }
}
