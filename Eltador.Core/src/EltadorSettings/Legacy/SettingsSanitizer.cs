/*
 * Makes sure each of four file-backed options (custom icon, skybox, loading screen, UI overlay)
 * has file bytes when it is enabled. If an enabled option has no cached bytes, SanitizeFile reads
 * its named file. If there is no name or the read fails, the option is switched off. The ref
 * parameters write straight into the passed SettingsData fields.
 */
using System;
using System.IO;
using Eltador.FileSystem;

namespace Eltador.EltadorSettings.Legacy
{
  /// <summary>
  /// Sanitizer is corret settings according to environment and settings.
  /// </summary>
  public class SettingsSanitizer : ISettingsSanitizer
  {
    private readonly IFileSystemProvider _fileSystemProvider;

    public SettingsSanitizer(IFileSystemProvider fileSystemProvider)
    {
      _fileSystemProvider = fileSystemProvider;
    }

    /// <summary>
    ///   Sanitizes the data.
    /// </summary>
    /// <param name="data">The data to sanitize.</param>
    public void Sanitize(SettingsData data)
    {
      SanitizeFile(ref data.CustomIconEnabled, ref data.CustomIconFile, ref data.CustomIconFileContent);
      SanitizeFile(ref data.SkyboxFromFile, ref data.SkyboxFile, ref data.SkyboxFileContent);
      SanitizeFile(ref data.CustomLoadingScreenEnabled, ref data.CustomLoadingScreenFile,
                   ref data.CustomLoadingScreenFileContent);
      SanitizeFile(ref data.CustomUiOverlayEnabled, ref data.CustomUiOverlayFile, ref data.CustomUiOverlayFileContent);
    }

    private void SanitizeFile(ref bool isEnabled, ref string file, ref byte[] fileCache)
    {
      if (isEnabled)
      {
        // Bytes that are already cached are kept, so the file is not read again even if it changed
        // on disk.
        if (fileCache == null && !string.IsNullOrEmpty(file))
        {
          try
          {
            fileCache = _fileSystemProvider.ReadAllBytes(file);
          }
          catch (IOException)
          {
          }
          catch (UnauthorizedAccessException)
          {
          }
        }

        // This covers an empty path, an IOException and access denial. Any other exception from
        // the read propagates.
        if (fileCache == null)
        {
          isEnabled = false;
        }
      }
    }
  }
}
