/*
 * Describes the running Archicad host: its brand, a semantic version read from the host API, and a
 * display version string built for each operating system. On Windows it also captures the main
 * window handle and takes the display version from the current process's file metadata. On macOS
 * it formats the API's version numbers instead, and the window handle stays zero. On any other
 * system HostVersion stays null.
 */
using System;
using Eltador.Cad;
using System.Diagnostics;
using Eltador.Logging;
using Eltador.Threading;
using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin
{
  public sealed class ArchicadEnvironment : CadEnvironment
  {
    #region constants

    #endregion constants

    #region fields

    private readonly nint _hostWindowHandle;

    #endregion fields

    #region properties

    public override HostCad HostCad => HostCad.Archicad;

    public override string HostBrandName => Constants.Archicad.BrandName;

    public string HostVersion { get; }

    public override CadVersion SemanticHostVersion { get; }

    #endregion properties

    #region constructor/destructors

    #endregion constructor/destructors

    #region methods

    public ArchicadEnvironment(ICadDispatcher dispatcher, ILogger logger, IHostApi hostApi) : base(dispatcher, logger) 
    {
      hostApi.ACWAPI_GetVersion(out var mainVersion, out var releaseVersion, out var buildNum);
      SemanticHostVersion = new ArchicadVersion(mainVersion, releaseVersion, buildNum);
      if (OperatingSystem.IsWindows())
      {
        _hostWindowHandle = hostApi.ACWAPI_GetMainWindow();
        Process currentProcess = Process.GetCurrentProcess();
        // MainModule may be null, in which case the string is only the brand followed by a
        // trailing space.
        HostVersion = HostBrandName + " " + currentProcess.MainModule?.FileVersionInfo.ProductVersion;
      }
      else if (OperatingSystem.IsMacOS())
      {
        hostApi.ACWAPI_GetVersion(out var gsMajor, out var gsMinor, out var build);
        HostVersion = $"{HostBrandName} {gsMajor}.{gsMinor} ({build})";
      }
    }

    public override nint GetHostWindowHandle()
    {
      return _hostWindowHandle;
    }
    #endregion methods
  }
}
