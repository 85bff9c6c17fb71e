/*
 * Clears Rhino's preview picture cache by deleting every subdirectory of the cache folder for the
 * running Rhino major version; files directly in that folder are left in place. The folder
 * location depends on the version, and unknown versions throw NotSupportedException.
 */
namespace Eltador.Rhino.Plugin.Commands;

using System;
using System.IO;
using System.Threading.Tasks;
using FileSystem;
using global::Rhino;
using global::Rhino.Commands;

public class EltadorDeletePreviewPicturesCommand : EltadorCommonCommand
{
    private readonly IFileSystemProvider _fileSystemProvider;

    public EltadorDeletePreviewPicturesCommand(IFileSystemProvider fileSystemProvider)
    {
        _fileSystemProvider = fileSystemProvider;
    }

    protected override Task RunCoreAsync(RhinoDoc doc, RunMode mode)
    {
        string cacheDirectory = GetPreviewCacheDirectory();
        string[] cacheSubDirectories = _fileSystemProvider.GetDirectories(cacheDirectory);
        foreach (string path in cacheSubDirectories)
        {
            _fileSystemProvider.DeleteDirectoryIfExists(path);
        }

        // All the work is synchronous, so a completed task is returned.
        return Task.FromResult(0);
    }

    private string GetPreviewCacheDirectory()
    {
        switch (RhinoApp.Version.Major)
        {
            // Versions 6 and 7 use a folder prefixed with "V" under the temp path, e.g. V7.
            case 6 or 7:
                {
                    string temporaryDirectory = TempPath.GetTempPath();
                    return Path.Combine(temporaryDirectory, "McNeel", "Rhinoceros", $"V{RhinoApp.Version.Major}", "Preview$Cache$");
                }
            case 8:
                {
                    // DoNotVerify returns the path even if the folder does not exist.
                    string localAppData = Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData,
                        Environment.SpecialFolderOption.DoNotVerify);
                    // Version 8 uses "8.0" under local application data.
                    return Path.Combine(localAppData, "McNeel", "Rhinoceros", $"{RhinoApp.Version.Major}.0", "Preview$Cache$");
                }
            default:
                throw new NotSupportedException($"Unknown preview cache location for Rhino {RhinoApp.Version.Major}");
        }
    }

    public override string EnglishName => "EltadorDeletePreviewPicturesCommand";
}
