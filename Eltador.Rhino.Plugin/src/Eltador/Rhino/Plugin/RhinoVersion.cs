namespace Eltador.Rhino.Plugin
{
  using System;

  using global::Rhino;

  /// <summary>
  /// The running Rhino's version and the features that depend on it.
  /// </summary>
  public class RhinoVersion
  {
    public RhinoVersion()
      : this(RhinoApp.Version)
    {
    }

    public RhinoVersion(Version version)
    {
      Version = version;
    }

    public Version Version { get; }

    /// <summary>
    /// RhinoDoc.TextureMappingEvent exists from Rhino 7 on.
    /// </summary>
    public bool SupportsTextureMappingEvent => Version.Major >= 7;
  }
}
